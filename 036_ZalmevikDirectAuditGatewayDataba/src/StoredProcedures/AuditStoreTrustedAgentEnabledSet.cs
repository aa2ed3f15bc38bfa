namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data.SqlClient;
    using System.Data;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// Update <see cref="AuditStore"/> trusted agent enabled.
    /// </summary>
    public class AuditStoreTrustedAgentEnabledSet : GatewayStoredProcedure<AuditStoreTrustedAgentEnabledSet, AuditStoreTrustedAgentEnabledSet.Input, AuditStoreTrustedAgentEnabledSet.Output, AuditStoreTrustedAgentEnabledSet.Variables>
    {
        /// <summary>
        /// Audit store stored procedure.
        /// </summary>
        /// <enum cref="AuditStoreTrustedAgentEnabledSet.Variables"/>
        /// <param name="clientVersion">The client version. <seealso cref="GatewayStoredProcedure{T,i,o}.CheckVersion"/></param>
        /// <param name="auditStoreId">An audit store id. <seealso cref="Variables.AuditStoreId"/></param>
        /// <param name="enabled">The trusted agent enabled flag. <seealso cref="Variables.Enabled"/></param>
        /// <param name="count">The updated audit store count. <seealso cref="Variables.Count"/></param>
        /// <returns>On success, the updated audit store count is 1. Otherwise, the updated audit store count is 0.</returns>
        /// <remarks>This stored procedure must be executed in trusted connection.</remarks>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, bool enabled, out int count)
        {
            // The client version is checked before anything else, so an incompatible client is
            // rejected before any permission lookup.
            CheckVersion(clientVersion);

            // permission check, required ManageAuditedMachine, otherwise ManageAuditStoreAuditedMachine
            if (!CanManageAuditedMachine && !CanManageAuditStoreAuditedMachine(auditStoreId))
            {
                // The global ManageAuditedMachine right or the per-store right for this audit
                // store is enough; the per-store check runs only when the global right is missing.
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedAgentEnabledSet stored procedure.");
            }

            // initialize out parameter
            count = 0;

            // Variables
            var commandText = Build(
                "UPDATE", typeof(AuditStore),
                "SET", AuditStore.TrustedAgentEnabled, "=", Variables.Enabled,
                "WHERE", AuditStore.Id, "=", Variables.AuditStoreId,
                "SET", Variables.Count, "=@@ROWCOUNT"
             );

            // Execute
            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, enabled)));
                // The command goes through the pipe, so any output it produces is sent back to the
                // caller as well as filling the output variable.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Count is 0 when no audit store has this id, and the flag update then has no
                // effect.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // Only an update to a store with an active database changes the installation
            // timestamp; a store that has none is skipped.
            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }

        /// <summary>
        /// Input mapping for set audit store trusted agent enabled.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Mapped to <see cref="AuditStoreTrustedAgentEnabledSet.Variables.AuditStoreId"/>
            /// </summary>
            [InputMapping((int)AuditStoreTrustedAgentEnabledSet.Variables.AuditStoreId)]
            public int AuditStoreId;

            /// <summary>
            /// Mapped to <see cref="AuditStoreTrustedAgentEnabledSet.Variables.Enabled"/>
            /// </summary>
            [InputMapping((int)AuditStoreTrustedAgentEnabledSet.Variables.Enabled)]
            public bool Enabled;
            
            /// <summary>
            /// Set audit store trusted agent enabled.
            /// </summary>
            /// <param name="auditStoreId">An audit store id. Mapped to <see cref="AuditStoreTrustedAgentEnabledSet.Variables.AuditStoreId"/></param>
            /// <param name="enabled">The trusted agent enabled flag. Mapped to <see cref="AuditStoreTrustedAgentEnabledSet.Variables.Enabled"/></param>
            public Input(int auditStoreId, bool enabled)
            {
                AuditStoreId = auditStoreId;
                Enabled = enabled;
            }
        }

        /// <summary>
        /// Output mapping for set audit store trusted agent enabled.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The updated audit store count. Can be 0 or 1. Mapped to <see cref="AuditStoreTrustedAgentEnabledSet.Variables.Count"/>
            /// </summary>
            [OutputMapping((int)AuditStoreTrustedAgentEnabledSet.Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables mapping for set audit store trusted agent enabled.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// An audit store id which is mapped to <see cref="AuditStoreTrustedAgentEnabledSet.Input.AuditStoreId"/>
            /// </summary>
            [Variable(Direction.Input)]
            AuditStoreId,

            /// <summary>
            /// The trusted agent enabled flag which is mapped to <see cref="AuditStoreTrustedAgentEnabledSet.Input.Enabled"/>
            /// </summary>
            [Variable(Direction.Input)]
            Enabled,
            
            /// <summary>
            /// The update audit store count. Mapped to <see cref="AuditStoreTrustedAgentEnabledSet.Output"/>
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }
    }
}
