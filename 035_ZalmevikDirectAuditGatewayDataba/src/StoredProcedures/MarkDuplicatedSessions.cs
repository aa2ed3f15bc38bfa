using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// A stored procedure that marks duplicated sessions across audit store databases.  
    ///  Based on the session Guid, the duplicated sessions are marked in all active and inactive databases.
    /// </summary>
    public partial class MarkDuplicatedSessions : GatewayStoredProcedure<MarkDuplicatedSessions, MarkDuplicatedSessions.Input, MarkDuplicatedSessions.Output, MarkDuplicatedSessions.Variables>
    {
        /// <summary>
        /// The stored procedure entry point.  This method will
        /// connect to each database from the specified audit store
        /// and mark duplicated sessions from the same audit store.
        /// </summary>
        /// <param name="clientVersion">
        /// The version of the calling code to be verified against the
        /// running version.
        /// </param>
        /// <param name="auditStoreId">The database identifier of the
        /// audit store to which the uploaded sessions belong.</param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            // Rejects a caller whose version does not match before any database is touched; only
            // SQL exceptions raised after this point are routed through RaiseError.
            CheckVersion(clientVersion);
            try
            {
                // Get the database ids for the active audit store and all former ones
                // in the order the store was activated.
                List<int> auditStoreDbIds = new List<int>();
                // Ordering by activation time means later databases in the list are the newer
                // ones, so sessions are marked in the older databases before the newer ones.
                const string getActiveDatabaseHistorySql = @"SELECT db.[Id] FROM [AuditStoreActiveDatabaseHistory] ah 
INNER JOIN [AuditStoreDatabase] db ON ah.Guid = db.Guid
WHERE ah.[AuditStoreId] = @AuditStoreId ORDER BY ah.[ActiveTime] ";
                // The context connection reaches the gateway database that is running this
                // procedure, where the history and database tables live.
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, getActiveDatabaseHistorySql))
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

                // For each database, read the duplicated sessions it holds and populate the sessions map.
                // This sessions map is keyed by the database id; each value maps the agent session id
                // to the cps session id.
                Dictionary<int, Dictionary<string, string>> sessionsMap = new Dictionary<int, Dictionary<string, string>>();
                const string getAllSessionsFromDatabaseCommand = @"SELECT [DuplicatedSession].[AgentSessionId], [DuplicatedSession].[CpsSessionId] FROM [DuplicatedSession] ";
                foreach (int databaseId in auditStoreDbIds)
                {
                    var sessions = new Dictionary<string, string>();
                    // The database is added to the map before it is opened, so a database that
                    // cannot be reached still has an entry, an empty one.
                    sessionsMap.Add(databaseId, sessions);
                    // Each audit store database sits behind its own connection string; the context
                    // connection cannot reach it.
                    string auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                    // connect and read audit store tables
                    using (SqlConnection auditStoreDatabaseConnection = new SqlConnection(auditStoreDatabaseConnectionString))
                    {
                        try
                        {
                            // A database that fails to open is skipped instead of failing the run;
                            // the job will be run again, so the skipped database is handled then.
                            auditStoreDatabaseConnection.Open();
                        }
                        catch (SqlException)
                        {
                            // if a database is not accessible, skip it as the job will be retried
                            continue;
                        }

                        using (SqlCommand command = CreateCommand(auditStoreDatabaseConnection, getAllSessionsFromDatabaseCommand))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // GetGuid needs both columns to be uniqueidentifier and
                                    // non-null; any other type or a null value throws.
                                    Guid agentSessionId = reader.GetGuid(0);
                                    string agentSessionIdString = agentSessionId.ToString();
                                    Guid cpsSessionId = reader.GetGuid(1);
                                    string cpsSessionIdString = cpsSessionId.ToString();
                                    // The indexer keeps only the last CPS id if an agent session
                                    // id comes back twice from one database.
                                    sessions[agentSessionIdString] = cpsSessionIdString;
                                }
                            }
                        }
                    }
                }

                // Merges every database's sessions into one map. Where two databases hold the same
                // agent session id, the one read last wins, which is the database activated later.
                Dictionary<string, string> allSessions = new Dictionary<string, string>();
                foreach (Dictionary<string, string> auditStoreSessions in sessionsMap.Values)
                {
                    foreach (KeyValuePair<string, string> kv in auditStoreSessions)
                    {
                        allSessions[kv.Key] = kv.Value;
                    }
                }

                // For each database that belongs to the audit store, mark duplicated sessions
                // based on the session map.  Also, pass previously marked duplicated
                // sessionIds so that databases will not mark the same session twice.
                const string markDuplicatedSessionsProcName = "MarkDuplicatedSessions";
                // Grows as each database reports what it marked, so later databases are told to
                // skip sessions an earlier database already marked.
                string excludedSessionIds = string.Empty;
                foreach (int databaseId in auditStoreDbIds)
                {
                    // Every id in auditStoreDbIds has an entry because the loop above added one
                    // before opening, so this lookup cannot miss.
                    var sessions = sessionsMap[databaseId];

                    List<string> duplicatedSessionIds = new List<string>();
                    foreach (KeyValuePair<string, string> kv in allSessions)
                    {
                        // Only sessions this database does not hold itself go into the list. An
                        // unreachable database has an empty map, so it is sent every session if it
                        // can be opened now.
                        if (!sessions.ContainsKey(kv.Key))
                        {
                            // Each entry is "agentId:cpsId". The entries are joined with commas
                            // below, for example "a1:c1,a2:c2".
                            duplicatedSessionIds.Add(string.Format("{0}:{1}", kv.Key, kv.Value));
                        }
                    }

                    string auditStoreDatabaseConnection = GetAuditStoreDatabaseConnectionString(databaseId);
                    // connect and read audit store tables
                    using (SqlConnection connection = new SqlConnection(auditStoreDatabaseConnection))
                    {
                        try
                        {
                            connection.Open();
                        }
                        catch (SqlException)
                        {
                            // A database that cannot be opened is skipped here too. Its marked ids
                            // are then never added to the exclusion list.
                            continue;
                        }

                        using (SqlCommand command = CreateCommand(connection, markDuplicatedSessionsProcName, true))
                        {
                            string sessionIds = string.Join(",", duplicatedSessionIds.ToArray());
                            command.Parameters.Add(new SqlParameter("@SessionIds", sessionIds));
                            command.Parameters.Add(new SqlParameter("@ExcludedSessionIds", excludedSessionIds));
                            // Size -1 makes the output parameter nvarchar(max), so a long
                            // comma-separated list is not cut short.
                            SqlParameter parameter = new SqlParameter("@NewExcludedSessionIds", SqlDbType.NVarChar, -1)
                            {
                                Direction = ParameterDirection.Output
                            };
                            command.Parameters.Add(parameter);
                            command.ExecuteNonQuery();
                            // If the database procedure leaves the output unset it comes back as
                            // DBNull, and "as string" turns that into null.
                            string sessionIdsMarked = command.Parameters["@NewExcludedSessionIds"].Value as string;
                            if (!string.IsNullOrEmpty(sessionIdsMarked))
                            {
                                // Concatenate the string so that we can exclude all previously marked
                                // sessionIds from future iterations
                                if (!string.IsNullOrEmpty(excludedSessionIds))
                                    excludedSessionIds = excludedSessionIds + ",";
                                // The list is comma-separated with no trailing comma. For example,
                                // "x" followed by "y,z" gives "x,y,z".
                                excludedSessionIds = excludedSessionIds + sessionIdsMarked;
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is turned into a SQL error. Any other exception leaves the
                // procedure unchanged.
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
