/*
 * Adds one permission row for an audit role, granting a trustee, given by SID, a trustee type and
 * an access right. The stored procedure checks the client version and whether the caller may
 * change that role's permissions, and it requires the SID to resolve to a Windows account before
 * any SQL runs. It then builds a parameterized INSERT followed by a SET of the Count variable from
 * @@ROWCOUNT, runs it through the SQL CLR pipe, and reads Count back into the out parameter. The
 * Input, Output and Variables types are passed as the base class's type arguments and fix the
 * parameter positions.
 */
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
    /// <para>Stored procedure for AuditRolePermissionAdd.</para>
    /// <para>This stored procedure inserts a new row of audit role permission.</para>
    /// </summary>
    public class AuditRolePermissionAdd : GatewayStoredProcedure<AuditRolePermissionAdd, AuditRolePermissionAdd.Input, AuditRolePermissionAdd.Output, AuditRolePermissionAdd.Variables>
    {
        /// <summary>
        /// This stored procedure inserts a new row of audit role permission.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="roleId">Audit role ID.</param>
        /// <param name="trusteeSid">Windows account.</param>
        /// <param name="trusteeType">Windows account type.</param>
        /// <param name="accessRight">Access right.</param>
        /// <param name="count">The count of inserted rows.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int roleId, byte[] trusteeSid, int trusteeType, int accessRight, out int count)
        {
            CheckVersion(clientVersion);

            string columns = List(AuditRolePermission.RoleId, AuditRolePermission.TrusteeSid, AuditRolePermission.TrusteeType,
                AuditRolePermission.AccessRight);

            string values = List(Variables.RoleId, Variables.TrusteeSid, Variables.TrusteeType, Variables.AccessRight);

            if (!CanChangeAuditRolePermission(roleId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditRolePermissionAdd stored procedure.");
            }

            count = 0;
            // Name resolution runs on a fresh Input built from the same arguments, with
            // Variables.TrusteeSid as the SID source; a null or empty name ends in the
            // ArgumentException below, so no row is inserted for a SID that cannot be resolved.
            string trusteeName = ResolveTrusteeName(new Input(roleId, trusteeSid, trusteeType,
                accessRight), Variables.TrusteeSid);
            if (string.IsNullOrEmpty(trusteeName))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            // Statement order matters here: @@ROWCOUNT reflects the statement just before it, so
            // the SET must follow the INSERT directly; a successful single-row insert leaves Count
            // at 1.
            string sql = Build("INSERT INTO", typeof(AuditRolePermission),
                    "(", columns, ") VALUES (", values, ");",
                    "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                // The VALUES list names Variables members, while the parameters come from the
                // Input fields, so the order of the two lists has to match.
                command.Parameters.AddRange(Parameters(new Input(roleId, trusteeSid, trusteeType, accessRight)));

                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;

                // Count receives the value of the command's Count variable after the batch has
                // run.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Represents the input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Mapping indices 0 to 3 follow the order of roleId, trusteeSid, trusteeType and
            /// accessRight in the StoredProcedure signature after clientVersion.
            /// </summary>
            [InputMapping(0)]
            public int RoleId;
            [InputMapping(1)]
            public byte[] TrusteeSid;
            [InputMapping(2)]
            public int TrusteeType;
            [InputMapping(3)]
            public int AccessRight;

            public Input(int roleId, byte[] trusteeSid, int trusteeType, int accessRight)
            {
                this.RoleId = roleId;
                this.TrusteeSid = trusteeSid;
                this.TrusteeType = trusteeType;
                this.AccessRight = accessRight;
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
            [OutputMapping(4, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Represents the internal variables.
        /// </summary>
        public enum Variables : int
        {
            /// <summary>
            /// Members take the default values 0 to 4, which match input mapping indices 0 to 3 and
            /// output mapping index 4 of Count.
            /// </summary>
            [Variable(Direction.Input)]
            RoleId,
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Input)]
            TrusteeType,
            [Variable(Direction.Input)]
            AccessRight,
            [Variable(Direction.Output)]
            Count
        }
    }
}
