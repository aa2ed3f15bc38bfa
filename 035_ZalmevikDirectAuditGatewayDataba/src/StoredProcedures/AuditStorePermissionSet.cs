/*
 * Replaces the whole permission list of one audit store with the entries deserialized from a
 * binary buffer, in one transaction. It first checks the client version and the caller's right to
 * change the store's permissions. It then reads the store's current trustee SIDs to work out which
 * accounts drop out, and adds user accounts for the new entries. A single batch deletes every row
 * for the store and inserts one row per entry. The accounts that dropped out are removed only
 * after that batch returns.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using System.Text;

    using Common.SqlClr;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// Represents a stored procedure to change audit store permissions.
    /// </summary>
    public class AuditStorePermissionSet : GatewayStoredProcedure<AuditStorePermissionSet, AuditStorePermissionSet.Input, AuditStorePermissionSet.Output, AuditStorePermissionSet.Variables>
    {
        /// <summary>
        /// Changes audit store permissions and returns number of rows that were affected by the execution.
        /// </summary>
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] aceBuffer, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeAuditStorePermission(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStorePermissionSet stored procedure.");
            }

            // The out value starts at zero and is replaced only when the batch result is read back
            // further down.
            count = 0;
            var entries = (AceEntry[])DeserializeBuffer(aceBuffer, new string[] { "Zalmevik.DirectAudit.GatewayDatabase.AceEntry" });

            // Existing SIDs must be captured before the batch runs, because the batch deletes
            // those rows and the comparison would then have nothing to compare against.
            var existingTrusteeSids = new List<byte[]>();
            Permission.GetExistingTrusteeSids(AuditStorePermissionList.Execute("context connection=true", new AuditStorePermissionList.Input(auditStoreId)), o => existingTrusteeSids.Add(o.TrusteeSid));
            var removedAccounts = Permission.GetRemovedTrusteeSids(entries, existingTrusteeSids);

            // This runs before, and apart from, the batch transaction below.
            UserAccountsAdd.Process(entries);

            var sql = new StringBuilder();
            
            // Count sums only the insert row counts; the delete's rows are not added. For example,
            // 3 existing rows and 2 entries give a count of 2.
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sql.AppendLine("BEGIN TRANSACTION");
            sql.AppendLine("BEGIN TRY");
            // Deleting every row for the store first makes the result match the entry list
            // exactly. An empty entry list leaves the store with no permissions.
            sql.AppendLine(ToSql("DELETE FROM", typeof(Tables.AuditStorePermission), "WHERE", Tables.AuditStorePermission.AuditStoreId, "=", Variables.AuditStoreId));

            foreach (var entry in entries)
            {
                // Only AuditStoreId and Count are batch variables; each entry's SID, type and
                // right are written into the SQL text through ToSql.
                sql.AppendLine(ToSql("INSERT INTO", typeof(Tables.AuditStorePermission), "(",
                                     List(Tables.AuditStorePermission.AuditStoreId, Tables.AuditStorePermission.TrusteeSid, Tables.AuditStorePermission.TrusteeType, Tables.AuditStorePermission.AccessRight),
                                     ") VALUES (", List(Variables.AuditStoreId, entry.TrusteeSid, entry.TrusteeType.ToString(), entry.AccessRight.ToString()), ")",
                                     "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }

            sql.AppendLine("COMMIT TRANSACTION");
            sql.AppendLine("END TRY");
            // On any error the transaction is rolled back, Count is reset so no partial sum is
            // reported, and the error is raised again to the caller.
            sql.AppendLine("BEGIN CATCH");
            sql.AppendLine("ROLLBACK TRANSACTION");
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sql.AppendLine("EXEC RethrowError");
            sql.AppendLine("END CATCH");

            using (var command = CreateCommand(sql.ToString()))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, aceBuffer)));

                SqlContext.Pipe.ExecuteAndSend(command);
                // Reads back the batch's Count variable, which is declared Output in the Variables
                // enum.
                command.GetValue<int>(Variables.Count, ref count);
            }

            // An error raised by the batch propagates out of ExecuteAndSend and skips this call,
            // so accounts are removed only after a committed replacement.
            Permission.RemoveUserAccounts(removedAccounts);
        }

        /// <summary>
        /// Represents input parameters for this stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Represents Audit Store ID.
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Represents serialized ACE entries.
            /// </summary>
            [InputMapping(1)]
            public byte[] AceBuffer;

            /// <summary>
            /// Inits the Input struct with the given values.
            /// </summary>
            public Input(int auditStoreId, byte[] aceBuffer)
            {
                AuditStoreId = auditStoreId;
                AceBuffer = aceBuffer;
            }
        }
        
        /// <summary>
        /// Represents output parameters for this stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Represents the count of inserted and deleted rows.
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Represents variables used in this stored procedure.
        /// </summary>
        public enum Variables
        {
            [Common.SqlClr.Variable(Direction.Input)]
            AuditStoreId,

            [Common.SqlClr.Variable(Direction.Input)]
            AceBuffer,

            [Common.SqlClr.Variable(Direction.Output)]
            Count
        }
    }
}
