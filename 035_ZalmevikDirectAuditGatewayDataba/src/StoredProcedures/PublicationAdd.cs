/*
 * Adds one publication row for a given location after checking the client version and the caller's
 * right to manage publications. The new row gets the current server time from GETDATE() and the
 * literal 0x as its last publisher. The number of inserted rows comes back through the count
 * output.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class PublicationAdd : GatewayStoredProcedure<PublicationAdd, PublicationAdd.Input, PublicationAdd.Output, PublicationAdd.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public String Location;

            public Input(String location)
            {
                Location = location;
            }
        }

        public struct Output
        {
            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Location,

            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, String location, out Int32 count)
        {
            CheckVersion(clientVersion);

            if (!CanManagePublication)
            {
                RaiseUnauthorizedException("You have no permission to execute PublicationAdd stored procedure.");
            }

            // Location is sent as a parameter, while GETDATE() and 0x are written into the
            // statement text. Count takes the @@ROWCOUNT of the single-row INSERT, which is 1 when
            // it succeeds.
            String sqlQueryText = Build(
                "INSERT INTO", typeof(Publication),
                "(", List(
                    Publication.Location,
                    Publication.LastPublishedTime,
                    Publication.LastPublishedBy),
                ")",
                "VALUES", "(", List(
                    Variables.Location,
                    "GETDATE()",
                    "0x"),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sqlQueryText))
            {
                // The Location parameter is also passed through DefineReferenceTableColumn with
                // Publication.Location, as PublicationUpdate does.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(
                    new Input(location)), Variables.Location, Publication.Location));

                SqlContext.Pipe.ExecuteAndSend(command);

                // A ref argument must be definitely assigned, so count gets 0 before GetValue
                // reads Count.
                count = 0;

                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }
}
