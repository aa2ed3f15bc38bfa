/*
 * Returns the combined access-right bits a caller holds on one audit role, as a SQL CLR stored
 * procedure. After the client version check, it builds a T-SQL batch that zeroes an output
 * variable and ORs into it the AccessRight of each AuditRolePermission row for the role whose
 * TrusteeSid is in LoginToken. It then runs the batch through the pipe and reads the variable back
 * into the out parameter.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class GetAuditRolePermission : GatewayStoredProcedure<GetAuditRolePermission, GetAuditRolePermission.Input, GetAuditRolePermission.Output, GetAuditRolePermission.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            RoleId,

            [Variable(Direction.Output)]
            AccessRight,
        }

        public struct Input
        {
            [InputMapping(0)]
            public int RoleId;

            public Input(int roleId)
            {
                RoleId = roleId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 1 matches accessRight's position after roleId among the parameters that follow
            /// clientVersion.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]
            public int AccessRight;
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, 
            int roleId, 
            out int accessRight)
        {
            CheckVersion(clientVersion);

            // Set before Build because this value becomes the SET clause's starting value, so when
            // no row matches the result stays 0.
            accessRight = 0;
            var sql = Build(
                "SET", Variables.AccessRight, "=", accessRight,
                "SELECT", Variables.AccessRight, "=", Variables.AccessRight, "|", AuditRolePermission.AccessRight,
                "FROM", typeof (AuditRolePermission),
                "WHERE", AuditRolePermission.RoleId, "=", Variables.RoleId, "AND", AuditRolePermission.TrusteeSid, "IN (", LoginToken, ")");

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(roleId)));

                SqlContext.Pipe.ExecuteAndSend(command);
                // Read only after ExecuteAndSend, because the batch is what fills the variable.
                SqlHelper.GetValue(command, Variables.AccessRight, ref accessRight);
            }
        }
    }
}
