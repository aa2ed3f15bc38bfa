/*
 * Removes a trustee from an audit role. After the version check and the role-membership permission
 * check, it deletes rows that match both the role id and the trustee SID. It reads @@ROWCOUNT back
 * into count, then calls Permission.RemoveUserAccounts for the SID. Only RoleId and TrusteeSid are
 * used, so the trustee type plays no part in which rows are removed.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleAssignmentRemove : GatewayStoredProcedure<AuditRoleAssignmentRemove, AuditRoleAssignmentRemove.Input, AuditRoleAssignmentRemove.Output, AuditRoleAssignmentRemove.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            RoleId,
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Output)]
            Count,
        }

        /// <summary>
        /// Holds only the two values the DELETE filters on; there is no trustee type here.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.RoleId)]
            public int RoleId;
            [InputMapping((int)Variables.TrusteeSid)]
            public byte[] TrusteeSid;

            public Input(
                    int roleId,
                    byte[] trusteeSid)
            {
                this.RoleId = roleId;
                this.TrusteeSid = trusteeSid;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int roleId,
            byte[] trusteeSid,
            out int count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeAuditRoleMembership(roleId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditRoleAssignmentRemove stored procedure.");
            }

            // Count equals the number of rows deleted. A role id and SID pair that matches nothing
            // gives 0.
            string sql = Build(
                "DELETE FROM", typeof(AuditRoleAssignment),
                "WHERE", AuditRoleAssignment.RoleId, "=", Variables.RoleId,
                "AND", AuditRoleAssignment.TrusteeSid, "=", Variables.TrusteeSid, ";",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand cmd = CreateCommand(sql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(roleId, trusteeSid)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // count is assigned before the by-ref read, as an out parameter must be.
                count = default(int);
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }

            // This call sits after the using block and does not depend on count, so it runs even
            // when no row was deleted.
            Permission.RemoveUserAccounts(new[] { trusteeSid });
        }
    }
}
