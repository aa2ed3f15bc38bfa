namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Security.Principal;
    using System.Transactions;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// Remove an audit store, including its predefined roles, and does not remain a history.
    /// </summary>
    public class AuditStoreRemove : GatewayStoredProcedure<AuditStoreRemove, AuditStoreRemove.Input, AuditStoreRemove.Output, AuditStoreRemove.Variables>
    {
        /// <summary>
        /// Audit store stored procedure.
        /// </summary>
        /// <enum cref="AuditStoreRemove.Variables"/>
        /// <param name="clientVersion">The client version. <seealso cref="GatewayStoredProcedure{T,i,o}.CheckVersion"/></param>
        /// <param name="id">An audit store id. <seealso cref="Variables.Id"/></param>
        /// <param name="count">The amount of deleted audit stores. <seealso cref="Variables.Count"/></param>
        /// <returns>The amount of deleted audit stores can be 0 or 1. If the amount is 1, synchronizing to the remained audit store DBs is required.</returns>
        /// <remarks>This stored procedure must be executed in trusted connection.</remarks>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int id, out int count)
        {
            // The client version is checked before anything else, so a mismatched client fails
            // before any permission lookup or data access.
            CheckVersion(clientVersion);

            // permission check, required ManageAuditStoreList, otherwise RemoveAuditStore
            if (!CanManageAuditStoreList && !CanRemoveAuditStore(id))
            {
                // Either the global ManageAuditStoreList right or the per-store RemoveAuditStore
                // right is enough; the per-store check is skipped when the global right is held.
                RaiseUnauthorizedException("You have no permission to execute AuditStoreRemove stored procedure.");
            }

            // initialize out parameter
            count = 0;

            // Read before the delete, because once the audit store row is gone this lookup can no
            // longer see which database was active.
            bool hasActiveAuditStoreDatabase = HasActiveAuditStoreDatabase(id);
            
            List<string> connectionStrings = new List<string>();
            // The store's database list and connection strings are gathered before the delete,
            // while the rows they depend on still exist.
            var auditStoreDatabaseList = new List<AuditStoreDatabaseList.Output>(AuditStoreDatabaseList.Execute("context connection=true", new AuditStoreDatabaseList.Input(id)));
            // Captured now so the later update of the installation timestamp can depend on whether
            // the store ever had databases.
            var hasAuditStoreDatabase = auditStoreDatabaseList.Count > 0;

            foreach (var output in auditStoreDatabaseList)
            {
                // One connection string per audit store database, used after the commit to clear
                // its pool.
                connectionStrings.Add(GetAuditStoreDatabaseConnectionString(output.Id));
            }

            // The name is read outside the transaction, so it reflects the store before removal.
            var auditStoreOutput = AuditStoreGetByIdV3.ExecuteNonQuery("context connection=true", new AuditStoreGetByIdV3.Input(id));
            var auditStoreName = auditStoreOutput.Name;
            // The role definition is built as a quoted SQL literal with single quotes doubled, so
            // a name such as O'Brien becomes 'auditstore="O''Brien"'. When the name is null, the
            // format yields an empty value inside the quotes.
            var auditStoreDefinition = string.Format(CultureInfo.InvariantCulture, "'{0}=\"{1}\"'", "auditstore", auditStoreName == null ? null : auditStoreName.Replace("'", "''"));

            // Role removal and store removal share one transaction, so predefined roles are never
            // deleted without their store or the other way round.
            using (var transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                using (var connection = new SqlConnection("context connection=true"))
                {
                    // The context connection runs inside the caller's session, so the ambient
                    // transaction applies to it.
                    connection.Open();
                    
                    // Variables
                    var commandText = Build(
                        "DELETE FROM", typeof(AuditRole), "WHERE", AuditRole.IsPredefined, "= 1 AND", AuditRole.Definition, "=", auditStoreDefinition,
                        "DELETE FROM", typeof(AuditStore), "WHERE", AuditStore.Id, "=", Variables.Id,
                        "SET", Variables.Count, "=@@ROWCOUNT"
                    );
                    
                    // Execute
                    using (var command = CreateCommand(connection, commandText))
                    {
                        command.Parameters.AddRange(Parameters(new Input(id)));
                        // @@ROWCOUNT is read right after the second DELETE, so Count is the number
                        // of audit stores removed, 0 or 1, not the number of roles.
                        command.ExecuteNonQuery();
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }
                    // Without Complete the scope rolls back on dispose and both deletes are
                    // undone.
                    transaction.Complete();
                }
            }

            // Pools are cleared only after the commit, so a failed delete leaves them untouched.
            foreach (var cs in connectionStrings)
            {
                ClearConnectionPool(cs);
            }

            // The installation timestamp changes only when a store was actually removed and it had
            // databases; removing a store with no databases, or an id that matches nothing, leaves
            // it as it is.
            if ((count > 0) && hasAuditStoreDatabase)
            {
                SetInstallationLastUpdate();
            }
        }

        /// <summary>
        /// Input mapping for remove audit stores of one audit store.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Mapped to <see cref="AuditStoreRemove.Variables.Id"/>
            /// </summary>
            [InputMapping((int)AuditStoreRemove.Variables.Id)]
            public int Id;

            /// <summary>
            /// Remove audit stores
            /// </summary>
            /// <param name="id">An id. Mapped to <see cref="AuditStoreRemove.Variables.Id"/></param>
            public Input(int id)
            {
                this.Id = id;
            }
        }

        /// <summary>
        /// Output mapping for remove audit stores of one audit store.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The deleted database count. Can be 0 or 1. Mapped to <see cref="AuditStoreRemove.Variables.Count"/>
            /// </summary>
            [OutputMapping((int)AuditStoreRemove.Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables mapping for remove audit stores of one audit store.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// An audit store id. Mapped to <see cref="AuditStoreRemove.Input"/>
            /// </summary>
            [Variable(Direction.Input)]
            Id,

            /// <summary>
            /// The deleted audit store count. Can be 0 or 1. Mapped to <see cref="AuditStoreRemove.Output"/>
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }
    }
}
