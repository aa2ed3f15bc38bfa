namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// Check whether an active database history entry exists in an audit store.
    /// </summary>
    public class AuditStoreActiveDatabaseHistoryExistsInAuditStore: GatewayStoredProcedure<AuditStoreActiveDatabaseHistoryExistsInAuditStore, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Input, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Output, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables>
    {
        /// <summary>
        /// Check whether a database with the given guid has been active in the audit store.
        /// </summary>
        /// <remarks>This stored procedure requires trusted connection.</remarks>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, Guid guid, out bool exists)
        {
            // The client version is checked before the query. Unlike the other procedures, no
            // permission is checked before the lookup.
            CheckVersion(clientVersion);

            // initialize out parameter
            exists = false;

            // Variables
            var commandText = Build(
                "IF EXISTS(SELECT", AuditStoreActiveDatabaseHistory.Id, "FROM", typeof(AuditStoreActiveDatabaseHistory),
                "WHERE", AuditStoreActiveDatabaseHistory.Guid, "=", Variables.Guid, "AND", AuditStoreActiveDatabaseHistory.AuditStoreId, "=", Variables.AuditStoreId, ")",
                "SET", Variables.Exists, "= 1 ELSE SET", Variables.Exists, "= 0");
            
            // Execute
            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, guid)));
                // The command goes through the pipe, so any output it produces is sent back to the
                // caller as well as filling the output variable.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Exists is always set by the IF/ELSE, so it is false when the guid was never
                // active for this store, including when the store does not exist.
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }

        /// <summary>
        /// Input mapping for the active database history existence check.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Mapped to <see cref="AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables.AuditStoreId"/>
            /// </summary>
            [InputMapping((int)AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables.AuditStoreId)]
            public int AuditStoreId;

            /// <summary>
            /// Mapped to <see cref="AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables.Guid"/>
            /// </summary>
            [InputMapping((int)AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables.Guid)]
            public Guid Guid;
            
            /// <summary>
            /// Check an active database history entry
            /// </summary>
            /// <param name="auditStoreId">An audit store id. Mapped to <see cref="AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables.AuditStoreId"/></param>
            /// <param name="guid">An active database guid. Mapped to <see cref="AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables.Guid"/></param>
            public Input(int auditStoreId, Guid guid)
            {
                AuditStoreId = auditStoreId;
                Guid = guid;
            }
        }

        /// <summary>
        /// Output mapping for the active database history existence check.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// An exists flag. Mapped to <see cref="AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables.Exists"/>
            /// </summary>
            [OutputMapping((int)AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables.Exists, SqlDbType.Bit)]
            public bool Exists;
        }

        /// <summary>
        /// Variables mapping for the active database history existence check.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// An audit store id. Mapped to <see cref="AuditStoreActiveDatabaseHistoryExistsInAuditStore.Input"/>
            /// </summary>
            [Variable(Direction.Input)]
            AuditStoreId,

            /// <summary>
            /// An active database guid. Mapped to <see cref="AuditStoreActiveDatabaseHistoryExistsInAuditStore.Input"/>
            /// </summary>
            [Variable(Direction.Input)]
            Guid,
            
            /// <summary>
            /// An exists flag. Mapped to <see cref="AuditStoreActiveDatabaseHistoryExistsInAuditStore.Output"/>
            /// </summary>
            [Variable(Direction.Output)]
            Exists

        }
    }
}
