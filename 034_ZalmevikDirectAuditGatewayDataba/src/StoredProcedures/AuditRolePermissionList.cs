/*
 * Lists the permission entries of one audit role: TrusteeSid, TrusteeType and AccessRight from
 * AuditRolePermission where RoleId matches. It has the same shape as the assignment list: version
 * check, a SELECT built from table column members, and roleId bound through Input. Rows are sent
 * directly to the caller, with no permission check and no output parameters.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRolePermissionList : GatewayStoredProcedure<AuditRolePermissionList, AuditRolePermissionList.Input, AuditRolePermissionList.Output, AuditRolePermissionList.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            RoleId,
        }

        public struct Input
        {
            [InputMapping((int)Variables.RoleId)]
            public int RoleId;

            public Input(
                    int roleId)
            {
                this.RoleId = roleId;
            }
        }

        /// <summary>
        /// The three sent columns, numbered 1 to 3 in the same order as the SELECT list.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditRolePermission), 1)]
            public byte[] TrusteeSid;
            [ColumnMapping(typeof(AuditRolePermission), 2)]
            public int TrusteeType;
            [ColumnMapping(typeof(AuditRolePermission), 3)]
            public int AccessRight;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int roleId)
        {
            CheckVersion(clientVersion);

            string sql = Build(
                "SELECT", List(AuditRolePermission.TrusteeSid, AuditRolePermission.TrusteeType, AuditRolePermission.AccessRight),
                "FROM", typeof(AuditRolePermission),
                "WHERE", AuditRolePermission.RoleId, "=", Variables.RoleId);

            using (SqlCommand cmd = CreateCommand(sql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(roleId)));
                // Rows go straight to the client. A role with no permission rows yields an empty
                // result set.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
