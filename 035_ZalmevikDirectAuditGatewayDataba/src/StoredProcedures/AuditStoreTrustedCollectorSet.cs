/*
 * Replaces the whole trusted-collector list of an audit store with the entries in a serialized
 * buffer. After the version and permission checks it deserializes TrustedComputerEntry items. It
 * then writes one T-SQL batch that, inside a transaction, deletes the store's rows and inserts one
 * row per entry, and runs that batch with the store id and buffer as parameters. Count ends as the
 * number of rows inserted.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;
using System.Text;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedCollectorSet : GatewayStoredProcedure<AuditStoreTrustedCollectorSet, AuditStoreTrustedCollectorSet.Input, AuditStoreTrustedCollectorSet.Output, AuditStoreTrustedCollectorSet.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.AuditStoreId)]public int AuditStoreId;
            [InputMapping((int)Variables.CollectorBuffer)]public byte[] CollectorBuffer;
            public Input(int auditStoreId, byte[] collectorBuffer)
            {
                AuditStoreId = auditStoreId;
                CollectorBuffer = collectorBuffer;
            }
        }
        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]public int Count;
        }
        public enum Variables
        {
            [Variable(Direction.Input)] AuditStoreId,
            [Variable(Direction.Input)] CollectorBuffer,
            [Variable(Direction.Output)] Count,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
            int auditStoreId,
            byte[] collectorBuffer,
            out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManageCollector && !CanManageAuditStoreCollector(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedCollectorSet stored procedure.");
            }
            count = 0;
            // The buffer is deserialized against a list naming the single type it may hold, and
            // the result is cast to TrustedComputerEntry[]. An empty array gives a batch that only
            // deletes.
            TrustedComputerEntry[] collectors = (TrustedComputerEntry[])DeserializeBuffer(collectorBuffer, new string[] { "Zalmevik.DirectAudit.GatewayDatabase.TrustedComputerEntry" });

            StringBuilder sql = new StringBuilder();
            sql.AppendLine(ToSql("SET", Variables.Count,"= 0"));
            sql.AppendLine("BEGIN TRANSACTION");
            sql.AppendLine("BEGIN TRY");
            // The delete runs first so the inserts rebuild the list from nothing, and entries
            // absent from the buffer drop out.
            sql.AppendLine(ToSql("DELETE FROM", typeof(AuditStoreTrustedCollector),
                "WHERE", AuditStoreTrustedCollector.AuditStoreId, "=", Variables.AuditStoreId));

            foreach(TrustedComputerEntry item in collectors)
            {
                // Each Id is written into the batch as a literal rather than a parameter, so its
                // single quotes are doubled: an Id of O'Neil becomes 'O''Neil'. Adding @@ROWCOUNT
                // after every insert makes Count the number of inserted rows, so three entries
                // give 3.
                sql.AppendLine(ToSql("INSERT INTO", typeof(AuditStoreTrustedCollector),
                    "(", List(AuditStoreTrustedCollector.AuditStoreId, AuditStoreTrustedCollector.Id), ") VALUES (",
                    List(Variables.AuditStoreId, string.Format("'{0}'", string.Format("{0}", item.Id).Replace("'", "''"))), ")",
                    "SET", Variables.Count,"=", Variables.Count, "+@@ROWCOUNT"));
            }
            sql.AppendLine("COMMIT TRANSACTION");
            sql.AppendLine("END TRY");
            // On any error in the batch the transaction is rolled back, so the earlier list stays
            // in place. Count is reset to 0 and RethrowError is executed.
            sql.AppendLine("BEGIN CATCH");
            sql.AppendLine("ROLLBACK TRANSACTION");
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sql.AppendLine("EXEC RethrowError");
            sql.AppendLine("END CATCH");

            string s = sql.ToString();
            using(SqlCommand command = CreateCommand(s))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, collectorBuffer)));
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
            // Unlike the remove procedure, this marks the last update whenever the store has an
            // active database, even when Count is 0.
            if (HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }
    }
}
