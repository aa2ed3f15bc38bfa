/*
 * Lists the trustees assigned to one audit role. After the version check, it builds a SELECT of
 * TrusteeSid and TrusteeType filtered on RoleId and binds roleId through Input. The rows are
 * streamed straight to the caller, with no membership permission check and no out parameters.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleAssignmentList : GatewayStoredProcedure<AuditRoleAssignmentList, AuditRoleAssignmentList.Input, AuditRoleAssignmentList.Output, AuditRoleAssignmentList.Variables>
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

            public Input(int roleId)
            {
                this.RoleId = roleId;
            }
        }

        /// <summary>
        /// Describes the rows sent, TrusteeSid then TrusteeType, in the same order as the SELECT
        /// list and numbered 1 and 2.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditRoleAssignment), 1)]
            public byte[] TrusteeSid;
            [ColumnMapping(typeof(AuditRoleAssignment), 2)]
            public int TrusteeType;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int roleId)
        {
            CheckVersion(clientVersion);

            string sql = Build(
                "SELECT", List(AuditRoleAssignment.TrusteeSid, AuditRoleAssignment.TrusteeType),
                "FROM", typeof(AuditRoleAssignment),
                "WHERE", AuditRoleAssignment.RoleId, "=", Variables.RoleId);

            using (SqlCommand cmd = CreateCommand(sql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(roleId)));
                // ExecuteAndSend returns the result set directly to the client. A role with no
                // assignments yields an empty result set rather than an error.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
