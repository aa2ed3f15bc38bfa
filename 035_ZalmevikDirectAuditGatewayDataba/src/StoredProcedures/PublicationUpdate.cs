/*
 * Records that the calling user has just published to a location. An existing publication row gets
 * the supplied time and the caller's UserSid, and a missing row is inserted with both. The
 * existence check and the UPDATE or INSERT run as one batch. The caller gets back the affected row
 * count and, when a row was written, the SID stored as last publisher.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class PublicationUpdate : GatewayStoredProcedure<PublicationUpdate, PublicationUpdate.Input, PublicationUpdate.Output, PublicationUpdate.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public String Location;

            [InputMapping(1)]
            public DateTime LastPublishedTime;

            public Input(String location, DateTime lastPublishedTime)
            {
                Location = location;
                LastPublishedTime = lastPublishedTime;
            }
        }

        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.VarBinary, 85)]
            public Byte[] LastPublishedBy;

            [OutputMapping(3, System.Data.SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Location,

            [Variable(Direction.Input)]
            LastPublishedTime,

            [Variable(Direction.Output)]
            LastPublishedBy,

            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, String location, DateTime lastPublishedTime, out Byte[] lastPublishedBy, out Int32 count)
        {
            CheckVersion(clientVersion);

            // This uses CanUpdatePublication, which is a different check from the
            // CanManagePublication test that guards adding and removing publications.
            if (!CanUpdatePublication)
            {
                RaiseUnauthorizedException("You have no permission to execute PublicationUpdate stored procedure.");
            }

            // Null is what the caller gets back when no row was affected.
            lastPublishedBy = null;
            // Location and LastPublishedTime come from the Input parameters, but UserSid is not
            // among them, so ToSql and List place it into the statement. @@ROWCOUNT after END
            // holds the count of whichever UPDATE or INSERT ran, so a new location gives 1 from
            // the INSERT.
            String sqlQueryText = Build(
                "IF EXISTS (SELECT 1 FROM", typeof(Publication), "WHERE", Publication.Location, "=", Variables.Location, ")",
                "BEGIN",
                "UPDATE", typeof(Publication),
                "SET", List(
                    ToSql(Publication.LastPublishedTime, "=", Variables.LastPublishedTime),
                    ToSql(Publication.LastPublishedBy, "=", UserSid)),
                "WHERE", Publication.Location, "=", Variables.Location,
                "END",
                "ELSE",
                "BEGIN",
                "INSERT INTO", typeof(Publication), "(",
                List(
                    Publication.Location,
                    Publication.LastPublishedTime,
                    Publication.LastPublishedBy), ")",
                "VALUES", "(",
                List(
                    Variables.Location,
                    Variables.LastPublishedTime,
                    UserSid), ")",
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");


            using (SqlCommand command = CreateCommand(sqlQueryText))
            {
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(
                    new Input(location, lastPublishedTime)), Variables.Location, Publication.Location));

                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;

                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // The output SID is taken from UserSid in C# rather than read back from the command,
            // and only when count shows that a row was written.
            if (count > 0)
            {
                lastPublishedBy = UserSid;
            }
        }
    }
}
