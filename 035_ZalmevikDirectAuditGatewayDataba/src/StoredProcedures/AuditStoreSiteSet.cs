/*
 * Replaces the whole site list of one audit store with entries deserialized from a binary buffer.
 * After the version and permission checks, a single T-SQL batch is assembled. It deletes the
 * store's existing sites and inserts one row per entry, all inside one transaction with a
 * `TRY`/`CATCH` that rolls back on error. `Count` accumulates the inserted rows and is read back
 * after execution. It then decides whether the installation's last-update mark is refreshed.
 */
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteSet : GatewayStoredProcedure<AuditStoreSiteSet, AuditStoreSiteSet.Input, AuditStoreSiteSet.Output, AuditStoreSiteSet.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId = 0,

            [Variable(Direction.Input)]
            SiteBuffer,

            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditStoreId)]
            public int AuditStoreId;

            [InputMapping((int)Variables.SiteBuffer)]
            public byte[] SiteBuffer;

            public Input(int auditStoreId, byte[] siteBuffer)
            {
                AuditStoreId = auditStoreId;
                SiteBuffer = siteBuffer;
            }
        }

        public struct Output
        {
			[OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] siteBuffer, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManageAuditStoreSite(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreSiteSet stored procedure.");
            }

            // Entries come from the serialized buffer, and their names and types are written into
            // the SQL text itself rather than bound as parameters.
            SiteEntry[] sites = (SiteEntry[])DeserializeBuffer(siteBuffer, "Zalmevik.DirectAudit.GatewayDatabase.SiteEntry");
            StringBuilder str = new StringBuilder();

            // `Count` is reset before the transaction so that the batch always reports a defined
            // value, even when there are no entries to insert.
            str.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            
            str.AppendLine("BEGIN TRANSACTION");
            str.AppendLine("BEGIN TRY");

            // Every existing site of the store is removed first, so the result is exactly the
            // supplied list and not a merge.
            str.AppendLine(ToSql(
                "DELETE FROM",
                typeof(AuditStoreSite),
                "WHERE",
                AuditStoreSite.AuditStoreId,
                "=",
                Variables.AuditStoreId));

            foreach (SiteEntry site in sites)
            {
                // Names are embedded as Unicode literals with single quotes doubled, so `site's`
                // becomes `N'site''s'`. A null name is written as an empty string. Each insert
                // adds its `@@ROWCOUNT` to `Count`, so three entries give a count of 3.
                str.AppendLine(ToSql(
                    "INSERT INTO",
                    typeof(AuditStoreSite),
                    "(",
                    List(
                        AuditStoreSite.AuditStoreId,
                        AuditStoreSite.Name,
                        AuditStoreSite.Type
                        ),
                    ") VALUES (",
                    List(
                        Variables.AuditStoreId,
                        String.Format("N'{0}'", (site.Name ?? String.Empty).Replace("'", "''")),
                        site.Type.ToString()),
                    ")",
                    "SET",
                    Variables.Count,
                    "=",
                    Variables.Count,
                    "+@@ROWCOUNT"));
            }

            str.AppendLine("COMMIT TRANSACTION");
            str.AppendLine("END TRY");
            str.AppendLine("BEGIN CATCH");
            str.AppendLine("ROLLBACK TRANSACTION");
            // On any error the delete and inserts are rolled back, and `Count` is cleared so it
            // does not report rows that were undone. `RethrowError` then passes the error on to
            // the caller.
            str.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            str.AppendLine("EXEC RethrowError");
            str.AppendLine("END CATCH");

            string sql = str.ToString();
            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, siteBuffer)));

                SqlContext.Pipe.ExecuteAndSend(command);
                // Assigned before the `ref` read because an out parameter cannot be passed by
                // reference while unassigned.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // The installation timestamp changes when at least one site was inserted or when the
            // list was replaced with an empty one.
            if ((count > 0 || sites.Length == 0) && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }
    }
}
