/*
 * Deletes the alert with the given id for a caller allowed to manage alerts, and returns the
 * number of rows deleted.
 */
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AlertRemove : GatewayStoredProcedure<AlertRemove, AlertRemove.Input, AlertRemove.Output, AlertRemove.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int Id;

            public Input(int id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int id, out int count)
        {
            CheckVersion(clientVersion);

            // Permission is checked before the statement is built.
            if (!CanManageAlerts)
            {
                RaiseUnauthorizedException("You have no permission to execute AlertRemove stored procedure.");
            }

            // Count comes from @@ROWCOUNT right after the DELETE, so it is 0 when no alert has
            // that id. The id reaches the server as a parameter and not in the statement text.
            string statement = Build(
                "DELETE FROM", typeof(Alert),
                "WHERE", Alert.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand cmd = CreateCommand(statement))
            {
                cmd.Parameters.AddRange(Parameters(new Input(id)));

                SqlContext.Pipe.ExecuteAndSend(cmd);

                // count needs a value before it is passed by ref; 0 is kept if GetValue leaves it
                // unchanged.
                count = 0;

                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
    }
}
