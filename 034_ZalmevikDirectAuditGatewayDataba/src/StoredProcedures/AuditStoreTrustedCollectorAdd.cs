/*
 * Inserts one trusted-collector row pairing an audit store with a collector id, after the version
 * check. A permission check accepts either the general collector right or the one scoped to that
 * store. The rows inserted come back through count. SetInstallationLastUpdate runs only when a row
 * was added and the store has an active audit store database.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedCollectorAdd : GatewayStoredProcedure<AuditStoreTrustedCollectorAdd, AuditStoreTrustedCollectorAdd.Input, AuditStoreTrustedCollectorAdd.Output, AuditStoreTrustedCollectorAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string id, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManageCollector && !CanManageAuditStoreCollector(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedCollectorAdd stored procedure.");
            }

            // The SET directly follows the INSERT so that @@ROWCOUNT still refers to it: one
            // successful insert gives 1.
            string statement = Build(
                "INSERT INTO", typeof(AuditStoreTrustedCollector), "(", List(AuditStoreTrustedCollector.AuditStoreId, AuditStoreTrustedCollector.Id), ")",
                "VALUES", "(", List(Variables.AuditStoreId, Variables.Id), ")",
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand command = CreateCommand(statement))
            {
                // The mapped parameters pass through SqlHelper.DefineReferenceTableColumn,
                // together with Variables.Id and the table's Id column, before they are attached.
                command.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(
                        Parameters(new Input(auditStoreId, id)), 
                        Variables.Id, AuditStoreTrustedCollector.Id));
                SqlContext.Pipe.ExecuteAndSend(command);

                // count is set before the ref call because a ref argument must be definitely
                // assigned.
                count = 0;
                command.GetValue(Variables.Count, ref count);
            }
            // If no row was inserted, the installation update is skipped.
            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }

        /// <summary>
        /// Indices 0 and 1 follow auditStoreId and id in the signature, and the Output index 2
        /// follows count; clientVersion is not numbered.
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
        /// Count is the only output variable and is read back after execution.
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
