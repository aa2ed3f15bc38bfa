/*
 * Reports as a bit output whether any alert already uses the given name, after checking the client
 * version.
 */
using System.Data.SqlClient;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AlertNameExists : GatewayStoredProcedure<AlertNameExists, AlertNameExists.Input, AlertNameExists.Output, AlertNameExists.Variables>
    {
        /// <summary>
        /// The name is the only input; its index 0 and the Exists output index 1 follow the
        /// Variables order.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string Name;

            public Input(string name)
            {
                Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Exists;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Output)]
            Exists
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string name, out bool exists)
        {
            CheckVersion(clientVersion);

            // The IF EXISTS form sets Exists to 1 or 0 on every run. Whether 'Disk' matches 'disk'
            // depends on the collation of the Name column.
            string statement = Build(
                "IF EXISTS(SELECT", Alert.Name, "FROM", typeof(Alert), "WHERE", Alert.Name, "=", Variables.Name,
                ")",
                "SET", Variables.Exists, "=", "1",
                "ELSE",
                "SET", Variables.Exists, "=", "0");

            using (SqlCommand cmd = CreateCommand(statement))
            {
                cmd.Parameters.AddRange(Parameters(new Input(name)));

                SqlContext.Pipe.ExecuteAndSend(cmd);

                // exists must be assigned before it is passed by ref; false stays if GetValue
                // leaves it unchanged.
                exists = false;

                SqlHelper.GetValue<bool>(cmd, Variables.Exists, ref exists);
            }
        }
    }
}
