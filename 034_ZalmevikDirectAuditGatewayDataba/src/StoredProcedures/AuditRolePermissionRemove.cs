namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    /// <summary>
    /// <para>Stored procedure for AuditRolePermissionRemove.</para>
    /// <para>This stored procedure delete an existing row of audit role permission.</para>
    /// </summary>
    public class AuditRolePermissionRemove : GatewayStoredProcedure<AuditRolePermissionRemove, AuditRolePermissionRemove.Input, AuditRolePermissionRemove.Output, AuditRolePermissionRemove.Variables>
    {
        /// <summary>
        /// This stored procedure delete an existing row of audit role permission.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="roleId">Audit role ID.</param>
        /// <param name="trusteeSid">Windows account.</param>
        /// <param name="count">The count of deleted rows.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int roleId, byte[] trusteeSid, out int count)
        {
            // The client version is checked before the permission check and the delete.
            CheckVersion(clientVersion);

            // Authorization is keyed on the role, so removing any trustee from that role needs the
            // same right.
            if (!CanChangeAuditRolePermission(roleId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditRolePermissionRemove stored procedure.");
            }

            // A row is removed only when both the role and the trustee SID match. TrusteeType and
            // AccessRight play no part in the match. If no row matches, Count ends as 0.
            string sql = Build("DELETE FROM", typeof(AuditRolePermission),
                "WHERE", AuditRolePermission.RoleId, "=", Variables.RoleId,
                "AND", AuditRolePermission.TrusteeSid, "=", Variables.TrusteeSid, ";",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(roleId, trusteeSid)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // Count is set to 0 before the output variable is read, so the out value starts
                // from a known default.
                count = 0;

                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Represents the input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The indices follow the parameters after clientVersion: RoleId 0, TrusteeSid 1.
            /// Output Count continues at 2, matching the enum values below.
            /// </summary>
            [InputMapping(0)]
            public int RoleId;
            [InputMapping(1)]
            public byte[] TrusteeSid;

            public Input(int roleId, byte[] trusteeSid)
            {
                this.RoleId = roleId;
                this.TrusteeSid = trusteeSid;
            }
        }

        /// <summary>
        /// Represents the return columns.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The number of rows affected.
            /// </summary>
            [OutputMapping(2, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Represents the internal variables.
        /// </summary>
        public enum Variables : int
        {
            [Variable(Direction.Input)]
            RoleId,
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Output)]
            Count
        }
    }
}
