/*
 * Deletes one named site from one audit store and reports how many rows went. The procedure checks
 * the client version and the caller's right to manage that store's sites. It then runs a DELETE
 * whose @@ROWCOUNT lands in an output variable and reads that variable into count. It refreshes
 * the installation's last-update stamp only when something was removed from a store that has an
 * active database.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteRemove : GatewayStoredProcedure<AuditStoreSiteRemove, AuditStoreSiteRemove.Input, AuditStoreSiteRemove.Output, AuditStoreSiteRemove.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;
            [InputMapping(1)]
            public string Name;

            public Input(int auditStoreId, string name)
            {
                this.AuditStoreId = auditStoreId;
                this.Name = name;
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
            Name,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string name, out int count)
        {
            CheckVersion(clientVersion);
            // The permission check runs before any SQL is built or executed.
            if (!CanManageAuditStoreSite(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreSiteRemove stored procedure.");
            }

            count = 0;
            // Both store id and name must match, so a site with the same name in another store is
            // left alone. @@ROWCOUNT read right after the DELETE gives the number of deleted rows,
            // 0 when the pair is absent.
            string sql = Build("DELETE FROM", typeof(AuditStoreSite),
                                "WHERE", AuditStoreSite.AuditStoreId, "=", Variables.AuditStoreId,
                                "AND", AuditStoreSite.Name, "=", Variables.Name,
                                "SET", Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, name)));
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }

            // A miss (count 0) leaves the stamp untouched, and so does a store without an active
            // database.
            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }
    }
}
