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
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Security.Principal;

    /// <summary>
    /// <para>Stored procedure for AuditRolePermissionSet.</para>
    /// <para>This stored procedure sets role permission based on a list of ACE entries.</para>
    /// </summary>
    public class AuditRolePermissionSet : GatewayStoredProcedure<AuditRolePermissionSet, AuditRolePermissionSet.Input, AuditRolePermissionSet.Output, AuditRolePermissionSet.Variables>
    {
        /// <summary>
        /// This stored procedure sets role permission based on a list of ACE entries.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="roleId">The value of role to be changed.</param>
        /// <param name="aceBuffer">Serialized ACE entries.</param>
        /// <param name="count">Count of ACE entries to be inserted in the database.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int roleId, byte[] aceBuffer, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeAuditRolePermission(roleId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditRolePermissionSet stored procedure.");
            }

            // The buffer must hold serialized AceEntry items. Each entry becomes one permission
            // row.
            AceEntry[] aces = (AceEntry[])DeserializeBuffer(aceBuffer, typeof(AceEntry).FullName);

            // Existing trustees are read before anything changes, so the comparison sees the
            // role's old permissions.
            List<byte[]> existingTrusteeSids = new List<byte[]>();
            Permission.GetExistingTrusteeSids(AuditRolePermissionList.Execute("context connection=true",
                new AuditRolePermissionList.Input(roleId)), delegate(AuditRolePermissionList.Output o)
                {
                    existingTrusteeSids.Add(o.TrusteeSid);
                });

            // Removed trustees are worked out here, because once the DELETE and INSERTs run the
            // old list can no longer be read.
            IList<byte[]> removedTrusteeSids = Permission.GetRemovedTrusteeSids(aces, existingTrusteeSids);

            // Adds user accounts to database firstly before set role permission
            UserAccountsAdd.Process(aces);

            StringBuilder command = new StringBuilder();

            // Count is initialised before the transaction starts, so it always has a value, even
            // if the batch fails.
            command.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            // Adds transaction level so it can rollback when failed
            command.AppendLine("BEGIN TRANSACTION");
            // The transaction opens before TRY, so the ROLLBACK in CATCH always has an open
            // transaction to undo.
            command.AppendLine("BEGIN TRY");

            // Clears old entries in the table
            command.AppendLine(ToSql("DELETE FROM", typeof(AuditRolePermission),
                    "WHERE", AuditRolePermission.RoleId, "=", Variables.RoleId));

            // There is one INSERT per ACE, and each adds its @@ROWCOUNT to Count. For example,
            // three ACEs give 3. An empty list leaves the role with no permissions and a Count of
            // 0.
            foreach (AceEntry ace in aces)
            {
                command.AppendLine(ToSql("INSERT INTO", typeof(AuditRolePermission),
                    "(", List(AuditRolePermission.RoleId, AuditRolePermission.TrusteeSid, AuditRolePermission.TrusteeType,
                    AuditRolePermission.AccessRight), ") VALUES (",
                    List(Variables.RoleId, ace.TrusteeSid, ace.TrusteeType.ToString(), ace.AccessRight.ToString()), ")",
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }

            // COMMIT sits inside TRY, so it is reached only if the DELETE and every INSERT
            // succeeded.
            command.AppendLine("COMMIT TRANSACTION");
            command.AppendLine("END TRY");
            command.AppendLine("BEGIN CATCH");
            command.AppendLine("ROLLBACK TRANSACTION");
            // After a rollback, Count is reset so it does not report rows that were undone.
            command.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            // The error is re-raised after the rollback, so the caller sees the failure instead of
            // a silent 0.
            command.AppendLine("EXEC RethrowError");
            command.AppendLine("END CATCH");

            string sql = command.ToString();

            using (SqlCommand sqlCommand = CreateCommand(sql))
            {
                sqlCommand.Parameters.AddRange(Parameters(new Input(roleId, aceBuffer)));

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);

                count = 0;

                SqlHelper.GetValue(sqlCommand, Variables.Count, ref count);
            }

            // Removes user accounts from database secondly 
            Permission.RemoveUserAccounts(removedTrusteeSids);
        }

        /// <summary>
        /// Represents the input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// RoleId maps to index 0 and AceBuffer to 1. Output Count continues at 2, matching the
            /// enum values.
            /// </summary>
            [InputMapping(0)]
            public int RoleId;
            [InputMapping(1)]
            public byte[] AceBuffer;

            public Input(int roleId, byte[] aceBuffer)
            {
                this.RoleId = roleId;
                this.AceBuffer = aceBuffer;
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
            AceBuffer,
            [Variable(Direction.Output)]
            Count
        }
    }
}
