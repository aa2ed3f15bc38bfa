namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    /// <summary>
    /// Update <see cref="AuditStore"/> active database.
    /// </summary>
    public class AuditStoreActiveDatabaseSet : GatewayStoredProcedure<AuditStoreActiveDatabaseSet, AuditStoreActiveDatabaseSet.Input, AuditStoreActiveDatabaseSet.Output, AuditStoreActiveDatabaseSet.Variables>
    {
        /// <summary>
        /// Audit store stored procedure.
        /// </summary>
        /// <enum cref="AuditStoreActiveDatabaseSet.Variables"/>
        /// <param name="clientVersion">The client version. <seealso cref="GatewayStoredProcedure{T,i,o}.CheckVersion"/></param>
        /// <param name="auditStoreId">An audit store id. <seealso cref="Variables.AuditStoreId"/></param>
        /// <param name="activeDatabaseId">An audit store database id. <seealso cref="Variables.ActiveDatabaseId"/></param>
        /// <param name="count">The updated audit store count. <seealso cref="Variables.Count"/></param>
        /// <returns>On success, the updated audit store count is 1. Otherwise, the updated audit store count is 0.</returns>
        /// <remarks>This stored procedure must be executed in trusted connection.</remarks>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, int activeDatabaseId, out int count)
        {
            CheckVersion(clientVersion);

            // permission check, required ManageAuditStore
            if (!CanManageAuditStore(auditStoreId))
            {
                // Unlike the other procedures there is no global right here; only the per-store
                // ManageAuditStore right is accepted.
                RaiseUnauthorizedException("You have no permission to execute AuditStoreActiveDatabaseSet stored procedure.");
            }
            
            using (var connection = new SqlConnection("context connection=true"))
            {
                var transaction = default(SqlTransaction);
                try
                {
                    connection.Open();
                    // An explicit transaction keeps the active database update and its history row
                    // together; if either fails, both roll back.
                    transaction = connection.BeginTransaction();

                    // initialize out parameter
                    count = 0;

                    // Variables
                    var commandText = Build(
                        "UPDATE", typeof(AuditStore), "SET", AuditStore.ActiveDatabaseId, "=", Variables.ActiveDatabaseId,
                        "WHERE", AuditStore.Id, "=", Variables.AuditStoreId,
                        "AND EXISTS (SELECT 1 FROM", typeof(AuditStoreDatabase), "WHERE", AuditStoreDatabase.Id, "=", Variables.ActiveDatabaseId,
                        "AND", AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId, ")",
                        "SET", Variables.Count, "=@@ROWCOUNT");

                    // Execute
                    using (var command = CreateCommand(connection, commandText))
                    {
                        // Commands on a connection with an open local transaction must be enlisted
                        // explicitly, or ExecuteNonQuery throws.
                        command.Transaction = transaction;
                        command.Parameters.AddRange(Parameters(new Input(auditStoreId, activeDatabaseId)));
                        command.ExecuteNonQuery();
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }

                    // History is written only when a store row was updated, so an unknown store id
                    // leaves no history row.
                    if (count > 0)
                    {
                        // The history row copies the store id and guid from the database row,
                        // stamped with UTC time.
                        commandText = Build(
                            "INSERT INTO ", typeof(AuditStoreActiveDatabaseHistory), "(",
                            List(new object[] { AuditStoreActiveDatabaseHistory.AuditStoreId, AuditStoreActiveDatabaseHistory.Guid, AuditStoreActiveDatabaseHistory.ActiveTime}),
                            ")", "SELECT", List(new object[] { AuditStoreDatabase.AuditStoreId, AuditStoreDatabase.Guid, "getutcdate()" }), "FROM", typeof(AuditStoreDatabase),
                            "WHERE", AuditStoreDatabase.Id, "=", Variables.ActiveDatabaseId);

                        using (var command = CreateCommand(connection, commandText))
                        {
                            command.Transaction = transaction;
                            // The same parameters are bound again because each command needs its
                            // own collection; only ActiveDatabaseId is used by this statement.
                            command.Parameters.AddRange(Parameters(new Input(auditStoreId, activeDatabaseId)));
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch
                {
                    // Rollback is attempted in a nested try so that a rollback failure, or a
                    // transaction that was never begun, does not hide the original exception.
                    try
                    {
                        transaction.Rollback();
                    }
                    catch { }
                    // Rethrows the original exception with its stack trace.
                    throw;
                }
            }

            // The installation timestamp changes only after a successful commit that updated a
            // row.
            if (count > 0)
            {
                SetInstallationLastUpdate();
            }
        }

        /// <summary>
        /// Input mapping for set audit store active database id.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Mapped to <see cref="AuditStoreActiveDatabaseSet.Variables.AuditStoreId"/>
            /// </summary>
            [InputMapping((int)AuditStoreActiveDatabaseSet.Variables.AuditStoreId)]
            public int AuditStoreId;

            /// <summary>
            /// Mapped to <see cref="AuditStoreActiveDatabaseSet.Variables.ActiveDatabaseId"/>
            /// </summary>
            [InputMapping((int)AuditStoreActiveDatabaseSet.Variables.ActiveDatabaseId)]
            public int ActiveDatabaseId;
            
            /// <summary>
            /// Set audit store active database.
            /// </summary>
            /// <param name="auditStoreId">An audit store id. Mapped to <see cref="AuditStoreActiveDatabaseSet.Variables.AuditStoreId"/></param>
            /// <param name="activeDatabaseId">An audit store database id. Mapped to <see cref="AuditStoreActiveDatabaseSet.Variables.ActiveDatabaseId"/></param>
            public Input(int auditStoreId, int activeDatabaseId)
            {
                AuditStoreId = auditStoreId;
                ActiveDatabaseId = activeDatabaseId;
            }
        }

        /// <summary>
        /// Output mapping for set audit store active database id.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The updated audit store count. Can be 0 or 1. Mapped to <see cref="AuditStoreActiveDatabaseSet.Variables.Count"/>
            /// </summary>
            [OutputMapping((int)AuditStoreActiveDatabaseSet.Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables mapping for set audit store active database id.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// An audit store id which is mapped to <see cref="AuditStoreActiveDatabaseSet.Input.AuditStoreId"/>
            /// </summary>
            [Variable(Direction.Input)]
            AuditStoreId,

            /// <summary>
            /// An audit store database id which is mapped to <see cref="AuditStoreActiveDatabaseSet.Input.ActiveDatabaseId"/>
            /// </summary>
            [Variable(Direction.Input)]
            ActiveDatabaseId,
            
            /// <summary>
            /// The updated audit store count. Mapped to <see cref="AuditStoreActiveDatabaseSet.Output.Count"/>
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }
    }
}
