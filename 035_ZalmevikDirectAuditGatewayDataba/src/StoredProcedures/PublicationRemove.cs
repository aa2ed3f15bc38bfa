/*
 * Deletes the publication rows whose location equals the given value, after checking the client
 * version and the manage-publication right, and reports how many rows were removed.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class PublicationRemove : GatewayStoredProcedure<PublicationRemove, PublicationRemove.Input, PublicationRemove.Output, PublicationRemove.Variables>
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

            // Add and Remove share the CanManagePublication check, while PublicationUpdate uses
            // CanUpdatePublication.
            if (!CanManagePublication)
            {
                RaiseUnauthorizedException("You have no permission to execute PublicationRemove stored procedure.");
            }

            // Count takes the @@ROWCOUNT of the DELETE, so a location with no matching row gives 0
            // rather than an error.
            String sqlQueryText = Build(
                "DELETE FROM", typeof(Publication),
                "WHERE", Publication.Location, "=", Variables.Location,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sqlQueryText))
            {
                // Unlike PublicationAdd, the Location parameter is added without
                // DefineReferenceTableColumn.
                command.Parameters.AddRange(Parameters(
                    new Input(location)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // count is set to 0 before the ref call because a ref argument must be definitely
                // assigned. If the batch throws, this line is not reached.
                count = 0;

                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }
}
