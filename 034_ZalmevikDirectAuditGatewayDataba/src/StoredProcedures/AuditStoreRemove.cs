/*
 * Deletes one audit store and its predefined audit role in a transaction, then clears the
 * connection pools of the store's databases. Before the delete, it lists the store's databases
 * through AuditStoreDatabaseList and builds a connection string for each, and it reads the store
 * name through AuditStoreGetByIdV3, both over the context connection. The role is matched by a
 * definition text built from that name. After the transaction, the installation's last-update mark
 * is set only if a store row was removed and the store had at least one database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Transactions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Remove an existing audit store.
    /// </summary>
    public class AuditStoreRemove : GatewayStoredProcedure<AuditStoreRemove, AuditStoreRemove.Input, AuditStoreRemove.Output, AuditStoreRemove.Variables>
    {
        /// <summary>
        /// Id at position 0 is the input and Count at position 1 is the output, matching the
        /// mapping numbers in Input and Output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            [InputMapping(0)]
            public int Id;
            public Input(int id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Remove audit store with given id.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="id">Id of audit store.</param>
        /// <param name="count" type="System.Int32">Count of removed audit stores. 1 on success and others on failure.</param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int id, out int count)
        {
            CheckVersion(clientVersion);

            // One of two rights is enough: managing the whole audit store list, or removing this
            // particular store.
            if (!CanManageAuditStoreList && !CanRemoveAuditStore(id))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreRemove stored procedure.");
            }

            // The out parameter starts at 0, so it stays 0 if no row is deleted.
            count = 0;

            // 1. Check installation has active audit store database.
            var hasActiveAuditStoreDatabase = HasActiveAuditStoreDatabase(id);

            // 2. Get connection strings
            var connectionStrings = new List<string>();
            // The databases and their connection strings are collected before the delete, while
            // the store row still exists; hasAuditStoreDatabase later decides whether the
            // installation is marked as updated.
            var databases = new List<AuditStoreDatabaseList.Output>(StoredProcedure<AuditStoreDatabaseList, AuditStoreDatabaseList.Input, AuditStoreDatabaseList.Output, AuditStoreDatabaseList.Variables>.Execute("context connection=true", new AuditStoreDatabaseList.Input(id)));
            var hasAuditStoreDatabase = databases.Count > 0;
            foreach (var database in databases)
            {
                connectionStrings.Add(GetAuditStoreDatabaseConnectionString(database.Id));
            }

            // 3. Get audit store name
            var auditStore = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery("context connection=true", new AuditStoreGetByIdV3.Input(id));
            var name = auditStore.Name;
            // For a store named Sales this gives auditstore="Sales", the definition a predefined
            // audit role must have to be deleted below.
            string auditStoreName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}=\"{1}\"", "auditstore", name);
            // 4. Execute removal in transaction
            using (var ts = new TransactionScope())
            {
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    // Both deletes run in one batch. Count takes @@ROWCOUNT from the AuditStore
                    // delete only, so it is 1 when the store existed and 0 when no row has this
                    // id, however many roles matched.
                    var sql = Build(
                             "DELETE FROM", typeof(Tables.AuditRole),
                             "WHERE", Tables.AuditRole.IsPredefined, "= 1", "AND", Tables.AuditRole.Definition, "=", "@AuditRoleDefinition",
                             "DELETE FROM", typeof(Tables.AuditStore),
                             "WHERE", Tables.AuditStore.Id, "=", Variables.Id,
                       "SET", Variables.Count, "=@@ROWCOUNT");
                    using (var command = CreateCommand(connection, sql))
                    {
                        command.Parameters.AddRange(Parameters(new Input(id)));
                        // The role definition is sent as a parameter and is not placed in the SQL
                        // text.
                        command.Parameters.AddWithValue("@AuditRoleDefinition", auditStoreName);
                        // ExecuteNonQuery runs the batch without sending result rows to the
                        // client.
                        command.ExecuteNonQuery();
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }
                    // Completing the scope lets both deletes commit together when it is disposed;
                    // if an exception occurs before this line, both are rolled back.
                    ts.Complete();
                }
            }

            // 5. Clear connection pool
            foreach (var connectionString in connectionStrings)
            {
                // Runs once for each connection string collected in step 2, after the transaction
                // has ended.
                ClearConnectionPool(connectionString);
            }

            // 6. Update install last update if needed
            if (count > 0 && hasAuditStoreDatabase)
            {
                // Requires both a deleted row and at least one database found before the delete.
                SetInstallationLastUpdate();
            }
        }
    }
}
