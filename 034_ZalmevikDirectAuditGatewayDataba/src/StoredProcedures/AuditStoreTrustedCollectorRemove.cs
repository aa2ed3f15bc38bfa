/*
 * Deletes the trusted-collector row that matches an audit store and a collector id. It is guarded
 * by the version check and by either the general collector right or the store-scoped one. The
 * deleted row count comes back through count. SetInstallationLastUpdate runs only when something
 * was deleted and the store has an active audit store database.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedCollectorRemove : GatewayStoredProcedure<AuditStoreTrustedCollectorRemove, AuditStoreTrustedCollectorRemove.Input, AuditStoreTrustedCollectorRemove.Output, AuditStoreTrustedCollectorRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string id, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManageCollector && !CanManageAuditStoreCollector(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedCollectorRemove stored procedure.");
            }

            // Both conditions are needed so the same collector id under another audit store is
            // left alone, and the SET must follow the DELETE directly for @@ROWCOUNT to describe
            // it.
            string statement = Build(
                "DELETE FROM", typeof(AuditStoreTrustedCollector),
                "WHERE", AuditStoreTrustedCollector.AuditStoreId, "=", Variables.AuditStoreId,
                "AND", AuditStoreTrustedCollector.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand command = CreateCommand(statement))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, id)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // count is assigned before the ref call, which needs a definitely assigned
                // variable.
                count = 0;
                command.GetValue(Variables.Count, ref count);
            }
            // Removing an id that is not there returns 0 and skips the installation update.
            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }

        /// <summary>
        /// Indices 0 and 1 follow auditStoreId and id, and the Output index 2 follows count;
        /// clientVersion is not numbered.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;

            [InputMapping(1)]
            public string Id;

            public Input(int auditStoreId, string id)
            {
                AuditStoreId = auditStoreId;
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Count is the only output variable and the one read back into count after execution.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,

            [Variable(Direction.Input)]
            Id,

            [Variable(Direction.Output)]
            Count
        }
    }
}
