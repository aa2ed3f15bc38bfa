/*
 * Replaces the whole site list of one audit store with a list taken from a serialized buffer.
 * After the version and permission checks, the buffer is deserialized into SiteEntry values and
 * one T-SQL batch is assembled. Inside a transaction the batch deletes the store's existing sites,
 * inserts each entry and sums the inserted rows into an output variable. Any error rolls back,
 * zeroes the count and rethrows. The count is then read back and, together with the store's
 * active-database check, decides whether the installation's last-update stamp is refreshed.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteSet : GatewayStoredProcedure<AuditStoreSiteSet, AuditStoreSiteSet.Input, AuditStoreSiteSet.Output, AuditStoreSiteSet.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;
            [InputMapping(1)]
            public byte[] SiteBuffer;

            public Input(int auditStoreId, byte[] siteBuffer)
            {
                this.AuditStoreId = auditStoreId;
                this.SiteBuffer = siteBuffer;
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
            SiteBuffer,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] siteBuffer, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManageAuditStoreSite(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreSiteSet stored procedure.");
            }

            SiteEntry[] sites = (SiteEntry[])DeserializeBuffer(siteBuffer);
            StringBuilder sql = new StringBuilder();
            // Count is set before the transaction, so an empty list still yields 0.
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sql.AppendLine("BEGIN TRANSACTION");
            sql.AppendLine("BEGIN TRY");
            // The DELETE's row count is not added, so Count holds inserted rows only: replacing 4
            // old sites with 2 new ones gives 2.
            sql.AppendLine(ToSql("DELETE FROM", typeof(AuditStoreSite),
                                    "WHERE", AuditStoreSite.AuditStoreId, "=", Variables.AuditStoreId));
            foreach (SiteEntry site in sites)
            {
                sql.AppendLine(ToSql("INSERT INTO", typeof(AuditStoreSite),
                                        "(", List(AuditStoreSite.AuditStoreId, AuditStoreSite.Name, AuditStoreSite.Type), ") VALUES (",
                                        List(Variables.AuditStoreId, string.Format("N'{0}'", (site.Name ?? string.Empty).Replace("'", "''")), site.Type.ToString()), ")",
                                        "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }
            sql.AppendLine("COMMIT TRANSACTION");
            sql.AppendLine("END TRY");
            sql.AppendLine("BEGIN CATCH");
            sql.AppendLine("ROLLBACK TRANSACTION");
            // Reset in the catch so that rows counted before the failing INSERT are not reported
            // after the rollback has undone them.
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sql.AppendLine("EXEC RethrowError");
            sql.AppendLine("END CATCH");
            string sqlCommand = sql.ToString();
            using (SqlCommand command = CreateCommand(sqlCommand))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, siteBuffer)));
                SqlContext.Pipe.ExecuteAndSend(command);
                count = 0;
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }

            // An empty list clears the store's sites and leaves count at 0, which is still a
            // change, so it also refreshes the stamp.
            if ((count > 0 || sites.Length == 0) && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }
    }
}
