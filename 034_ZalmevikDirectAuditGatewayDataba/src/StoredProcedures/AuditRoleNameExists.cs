/*
 * Reports whether an audit role with a given name exists. The batch sets the Exists output
 * variable to 1 or 0 using IF EXISTS over AuditRole filtered on Name. After execution, that value
 * is read back into the out bool. The only check made first is the client version check.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleNameExists : GatewayStoredProcedure<AuditRoleNameExists, AuditRoleNameExists.Input, AuditRoleNameExists.Output, AuditRoleNameExists.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Output)]
            Exists,
        }

        public struct Input
        {
            [InputMapping((int)Variables.Name)]
            public string Name;

            public Input(string name)
            {
                this.Name = name;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Mapped as SqlDbType.Bit, so the 1 or 0 set in the batch comes back as true or false.
            /// </summary>
            [OutputMapping((int)Variables.Exists, SqlDbType.Bit)]
            public bool Exists;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string name,
            out bool exists)
        {
            CheckVersion(clientVersion);

            // Exactly one SET branch runs, so Exists is always assigned by the batch. A name that
            // matches no row gives 0, read as false.
            string sql = Build(
                "IF EXISTS(SELECT", AuditRole.Name, "FROM", typeof(AuditRole), "WHERE", AuditRole.Name, "=", Variables.Name, ")",
                "SET", Variables.Exists, "=", "1",
                "ELSE",
                "SET", Variables.Exists, "=", "0");

            using (SqlCommand cmd = CreateCommand(sql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(name)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                exists = default(bool);
                SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
            }
        }
    }
}
