/*
 * Reports whether any audit role already has the given name. The batch uses IF EXISTS over the
 * AuditRole table to set an output bit to 1 or 0, and that bit is read back into the exists out
 * parameter after the pipe runs the command.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class AuditRoleNameExists : GatewayStoredProcedure<AuditRoleNameExists, AuditRoleNameExists.Input, AuditRoleNameExists.Output, AuditRoleNameExists.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string name,
            out bool exists
        )
        {
            CheckVersion(clientVersion);

            // Example: if a role with that exact name is in the table, Exists is set to 1 and
            // exists comes back true. Under the default ANSI_NULLS setting, a null name matches no
            // row in the = comparison, so Exists is 0.
            string command = Build(
                "IF EXISTS(SELECT", Tables.AuditRole.Name,
                "FROM", typeof(Tables.AuditRole),
                "WHERE", Tables.AuditRole.Name, "=", Variables.Name, ")",
                "SET", Variables.Exists, "=", "1",
                "ELSE",
                "SET", Variables.Exists, "=", "0"
            );

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(Parameters(new Input(name)));

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);

                // Starts as false so the out parameter is assigned before GetValue receives it by
                // ref.
                exists = false;
                sqlCommand.GetValue(Variables.Exists, ref exists);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public string Name;

            public Input(string name)
            {
                this.Name = name;
            }
        }

        /// <summary>
        /// Exists is mapped as SQL bit at index 1, right after the single input.
        /// </summary>
        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Exists;
        }

        public enum Variables : int
        {
            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Output)]
            Exists,
        }
    }
}
