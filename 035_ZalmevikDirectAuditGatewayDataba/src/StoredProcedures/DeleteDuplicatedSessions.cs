using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// A stored procedure that deletes duplicated sessions from the databases of an audit store.
    /// Each database is told whether it is the active database of the audit store.
    /// </summary>
    /// <remarks>
    /// Note that this stored procedure relies on the MarkDuplicatedSessions stored procedure
    /// having been run previously to mark the duplicated sessions.
    /// </remarks>
    public partial class DeleteDuplicatedSessions : GatewayStoredProcedure<DeleteDuplicatedSessions, DeleteDuplicatedSessions.Input, DeleteDuplicatedSessions.Output, DeleteDuplicatedSessions.Variables>
    {
        /// <summary>
        /// The stored procedure entry point. This method will
        /// connect to each database from the specified audit store
        /// and delete duplicated sessions.
        /// </summary>
        /// <param name="clientVersion">
        /// The version of the calling code to be verified against the
        /// running version.
        /// </param>
        /// <param name="auditStoreId">The database identifier of the
        /// audit store to which the deleting sessions belongs.</param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            // The version is checked before the try block, so a version mismatch is not routed
            // through RaiseError.
            CheckVersion(clientVersion);
            try
            {
                // Get ids of all databases that belong to the audit store (both active and former databases)
                // in the order the store was activated.
                List<int> auditStoreDbIds = new List<int>();
                // Ordered by activation time, like MarkDuplicatedSessions, so databases are
                // visited oldest first.
                const string getActiveAuditStoreDatabaseSql = @"SELECT db.[Id] FROM [AuditStoreActiveDatabaseHistory] ah 
INNER JOIN [AuditStoreDatabase] db ON ah.[Guid] = db.[Guid]
WHERE ah.[AuditStoreId] = @AuditStoreId ORDER BY ah.[ActiveTime]";
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, getActiveAuditStoreDatabaseSql))
                    {
                        command.Parameters.Add(new SqlParameter("@AuditStoreId", auditStoreId));
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                auditStoreDbIds.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }

                // Get the audit store database id for the active audit store
                int activeAuditStoreDbId = -1;
                // The active database is read in its own query because the history list does not
                // say which of its entries is active now.
                const string getActiveAuditStoreIdSql = @"SELECT [AuditStore].[ActiveDatabaseId] FROM [AuditStore]
WHERE [Id] = @AuditStoreId";
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, getActiveAuditStoreIdSql))
                    {
                        command.Parameters.Add(new SqlParameter("@AuditStoreId", auditStoreId));
                        object result = command.ExecuteScalar();
                        // When the store row is missing or ActiveDatabaseId is NULL, the result is
                        // not an int. The value stays -1, and no database is then treated as
                        // active.
                        if (result is int)
                        {
                            activeAuditStoreDbId = (int) result;
                        }
                    }
                }

                // For each database for the audit store, execute the stored procedure to delete
                // duplicated sessions, telling it whether it is the active database
                const string deleteDuplicatedSessionsCommand = @"DeleteDuplicatedSessions";
                foreach (var databaseId in auditStoreDbIds)
                {
                    // Each database procedure gets a single flag, so exactly one database at most,
                    // the one matching ActiveDatabaseId, is told it is active.
                    var isActiveDatabase = (activeAuditStoreDbId == databaseId);
                    string auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                    using(SqlConnection connection = new SqlConnection(auditStoreDatabaseConnectionString))
                    {
                        try
                        {
                            // An unreachable database is skipped. Its duplicates stay marked and
                            // are deleted on a later run.
                            connection.Open();
                        }
                        catch (SqlException)
                        {
                            // if a database is not accessible, skip it as the job may be retried later
                            continue;
                        }

                        // The final argument true runs the command as a stored procedure by name,
                        // not as a SQL text batch.
                        using (SqlCommand command = CreateCommand(connection, deleteDuplicatedSessionsCommand, true))
                        {
                            command.Parameters.Add(new SqlParameter("@IsActive", isActiveDatabase));
                            // This depends on MarkDuplicatedSessions having already marked rows in
                            // this database; with nothing marked there is nothing to delete.
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }

        public struct Input
        {
            [InputMapping((int) Variables.AuditStoreId)]
            public int AuditStoreId;

            public Input(int auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId = 0,
        }
        public struct Output { }
    }
}
