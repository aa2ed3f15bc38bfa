/*
 * Replaces the whole set of trusted collectors for one audit store with the entries serialized in
 * a buffer. After a permission check, it deserializes the buffer and builds one T-SQL batch. That
 * batch deletes the store's existing rows and inserts one row per entry inside a transaction. The
 * batch runs with the input values bound as parameters, and the number of inserted rows is read
 * back. Afterwards, the installation's last-update mark is refreshed if the store has an active
 * database.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure AuditStoreTrustedCollectorSet
    /// 
    /// Description: Set the collector audit store assignments to the specified audit store
    ///              Set the trusted collectors of the audit store.
    ///              *** NOTE: It deletes all trusted collectors of the audit store and inserts the collectors in the buffer. ***
    /// </summary>
    public class AuditStoreTrustedCollectorSet : GatewayStoredProcedure<AuditStoreTrustedCollectorSet, AuditStoreTrustedCollectorSet.Input, AuditStoreTrustedCollectorSet.Output, AuditStoreTrustedCollectorSet.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;
            [InputMapping(1)]
            public byte[] CollectorBuffer;

            public Input(int auditStoreId, byte[] collectorBuffer)
            {
                AuditStoreId = auditStoreId;
                CollectorBuffer = collectorBuffer;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            CollectorBuffer,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] collectorBuffer, out int count)
        {
            CheckVersion(clientVersion);
 
            // The call may continue with either the general collector-management permission or the
            // permission for this audit store's collectors.
            if (!CanManageCollector
                && !CanManageAuditStoreCollector(auditStoreId))
            {
                RaiseUnauthorizedException(
                    "You have no permission to execute AuditStoreTrustedCollectorSet stored procedure.");
            }

            // This is set before any SQL runs so that the out parameter is assigned even if a
            // later step throws.
            count = 0;

            // Deserialize the trusted collector buffer.
            TrustedComputerEntry[] entries = (TrustedComputerEntry[])DeserializeBuffer(collectorBuffer);

            // The batch resets Count and opens a transaction. The TRY/CATCH text around the delete
            // and the inserts makes them commit together or roll back together.
            var sql = new StringBuilder();
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sql.AppendLine("BEGIN TRANSACTION");
            sql.AppendLine("BEGIN TRY");

            sql.AppendLine(ToSql(
                "DELETE FROM", typeof(AuditStoreTrustedCollector),
                "WHERE", AuditStoreTrustedCollector.AuditStoreId, "=", Variables.AuditStoreId));

            // Each entry adds an INSERT followed by Count = Count + @@ROWCOUNT, so three inserted
            // entries give a Count of 3. An empty array leaves only the DELETE and a Count of 0,
            // which clears the store's trusted collectors.
            foreach (var entry in entries)
            {
                // The entry Id is not bound as a parameter. Its text form goes into a quoted
                // literal with single quotes doubled, while the store id uses the bound variable.
                sql.AppendLine(ToSql(
                    "INSERT INTO", typeof(AuditStoreTrustedCollector),
                    "(", List(AuditStoreTrustedCollector.AuditStoreId,
                               AuditStoreTrustedCollector.Id), ") VALUES (",
                               List(Variables.AuditStoreId,
                               string.Format("'{0}'", string.Format("{0}", entry.Id).Replace("'", "''"))), ")",
                   "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }

            sql.AppendLine("COMMIT TRANSACTION");
            sql.AppendLine("END TRY");
            // On failure, the transaction is rolled back, Count returns to 0 and RethrowError
            // raises the error again.
            sql.AppendLine("BEGIN CATCH");
            sql.AppendLine("ROLLBACK TRANSACTION");
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sql.AppendLine("EXEC RethrowError");
            sql.AppendLine("END CATCH");

            using (SqlCommand command = CreateCommand(sql.ToString()))
            {
                command.Parameters.AddRange(Parameters(
                    new Input(auditStoreId, collectorBuffer)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // Read the count column
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // The stored procedure modified the audit store, update the installation status
            if (HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }
    }
}
