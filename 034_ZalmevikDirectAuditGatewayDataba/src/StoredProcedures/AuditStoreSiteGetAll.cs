/*
 * Returns every audit store site row, with its store id, name and type, to the caller. After the
 * client version check it builds a SELECT with no parameters and sends the results straight
 * through the SQL CLR pipe. The Output struct maps those three columns.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteGetAll : GatewayStoredProcedure<AuditStoreSiteGetAll, AuditStoreSiteGetAll.Input, AuditStoreSiteGetAll.Output, AuditStoreSiteGetAll.Variables>
    {
        public struct Output
        {
            [ColumnMapping(typeof(AuditStoreSite), AuditStoreSite.AuditStoreId)]
            public int AuditStoreId;
            [ColumnMapping(typeof(AuditStoreSite), AuditStoreSite.Name)]
            public string Name;
            [ColumnMapping(typeof(AuditStoreSite), AuditStoreSite.Type)]
            public int Type;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // Sorts by type descending, then store id ascending: rows (1, type 0), (2, type 1) and
            // (3, type 1) come back as 2, 3, 1.
            string sql = Build("SELECT", List(AuditStoreSite.AuditStoreId, AuditStoreSite.Name, AuditStoreSite.Type),
                                "FROM", typeof(AuditStoreSite), "ORDER BY ", AuditStoreSite.Type, "DESC, ", AuditStoreSite.AuditStoreId, "ASC");
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
