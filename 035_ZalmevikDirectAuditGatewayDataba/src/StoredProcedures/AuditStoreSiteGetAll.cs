/*
 * Returns every audit store site as a result set sent straight to the caller through the SQL CLR
 * pipe. It takes no parameters beyond the client version, so the command has no bound inputs and
 * no output variables. `Output` describes the columns each returned row carries.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditStoreSiteGetAll : GatewayStoredProcedure<AuditStoreSiteGetAll, AuditStoreSiteGetAll.Input, AuditStoreSiteGetAll.Output, AuditStoreSiteGetAll.Variables>
    {
        /// <summary>
        /// Each field maps to one `AuditStoreSite` column by its table index. These are the three
        /// columns selected below.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditStoreSite), (int)AuditStoreSite.AuditStoreId)]
            public int AuditStoreId;

            [ColumnMapping(typeof(AuditStoreSite), (int)AuditStoreSite.Name)]
            public string Name;

            [ColumnMapping(typeof(AuditStoreSite), (int)AuditStoreSite.Type)]
            public int Type;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);
            // Sorts by `Type` descending, then store id ascending. Rows (3, type 0), (1, type 2),
            // (2, type 2) come back as (1, 2), (2, 2), (3, 0).
            string sql = Build(
                "SELECT",
                List(AuditStoreSite.AuditStoreId, 
                     AuditStoreSite.Name,
                     AuditStoreSite.Type),
                "FROM",
                typeof(AuditStoreSite),
                "ORDER BY ",
                AuditStoreSite.Type,
                "DESC, ",
                AuditStoreSite.AuditStoreId,
                "ASC");

            using (SqlCommand command = CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        /// <summary>
        /// Empty because the generic base class requires `Input` and `Variables` types even though
        /// this procedure binds nothing.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
