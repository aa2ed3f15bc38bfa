/*
 * Turns the trusted-collector flag of one audit store on or off and returns the number of affected
 * rows. The caller needs either the general right to manage collectors or the collector right for
 * this store. A single UPDATE batch sets the flag and records its row count in an output variable.
 * When a row changed and the store has an active database, the installation's last-update mark is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Set audit store trusted collector enabled/disabled.
    /// </summary>
    public class AuditStoreTrustedCollectorEnabledSet : GatewayStoredProcedure<AuditStoreTrustedCollectorEnabledSet, AuditStoreTrustedCollectorEnabledSet.Input, AuditStoreTrustedCollectorEnabledSet.Output, AuditStoreTrustedCollectorEnabledSet.Variables>
    {
        /// <summary>
        /// AuditStoreId, Enabled and Count sit at positions 0, 1 and 2, the numbers used by the
        /// mappings below.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            Enabled,
            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;
            [InputMapping(1)]
            public bool Enabled;
            public Input(int auditStoreId, bool enabled)
            {
                AuditStoreId = auditStoreId;
                Enabled = enabled;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Set audit store trusted collector enabled/disabled.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="auditStoreId">Id of audit store.</param>
        /// <param name="enabled" type="System.Boolean">True to set enabled, false to set disabled.</param>
        /// <param name="count" type="System.Int32">1 on success and others on failure.</param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, bool enabled, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageCollector && !CanManageAuditStoreCollector(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedCollectorEnabledSet stored procedure.");
            }

            // Assigned before the SQL runs, so count has a value before the batch executes.
            count = 0;

            // @@ROWCOUNT is read directly after the UPDATE, giving 1 for an existing store id and
            // 0 for an unknown one, even when the flag already had the requested value.
            var sql = Build(
                "UPDATE", typeof(Tables.AuditStore),
                "SET", Tables.AuditStore.TrustedCollectorEnabled, "=", Variables.Enabled,
                "WHERE", Tables.AuditStore.Id, "=", Variables.AuditStoreId,
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, enabled)));
                // The batch runs through the SQL CLR pipe, and the Count output parameter is read
                // afterwards.
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // Update install last update if needed
            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                // Because && short-circuits, the active-database lookup is skipped when no row was
                // updated, and the installation is touched only for stores with an active
                // database.
                SetInstallationLastUpdate();
            }
        }
    }
}
