namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using System.Text;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.AuditDatabase;
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// SessionSignatureCalculate
    /// </summary>
    public class SessionSignatureCalculate : AuditDatabaseStoredProcedure<
      SessionSignatureCalculate, SessionSignatureCalculate.Input, SessionSignatureCalculate.Output, SessionSignatureCalculate.Variables>
    {
        /// <summary>
        /// The parameters to use with the Stored Procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// MaximumSessionsToProcess
            /// </summary>
            [InputMapping(0)]
            public short MaximumSessionsToProcess;

            /// <summary>
            /// SkipRunningSessions
            /// </summary>
            [InputMapping(1)]
            public bool SkipRunningSessions;

            /// <summary>
            /// Initializes a new instance of the Input structure
            /// </summary>
            /// <param name="maximumSessionsToProcess">The maximumSessionsToProcess parameter</param>
            /// <param name="skipRunningSessions">The skipRunningSessions parameter</param>
            public Input(short maximumSessionsToProcess, bool skipRunningSessions)
            {
                this.MaximumSessionsToProcess = maximumSessionsToProcess;
                this.SkipRunningSessions = skipRunningSessions;
            }
        }

        /// <summary>
        /// The OUT parameters to use with the Stored Procedure
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Count
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The enumerated variables to use with the Stored Procedure
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// MaximumSessionsToProcess
            /// </summary>
            [Variable(Direction.Input)]
            MaximumSessionsToProcess,

            /// <summary>
            /// SkipRunningSessions
            /// </summary>
            [Variable(Direction.Input)]
            SkipRunningSessions,

            /// <summary>
            /// Count
            /// </summary>
            [Variable(Direction.Output)]
            Count,
        }

        /// <summary>
        /// Calculates the missing session signature
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, short maximumSessionsToProcess, bool skipRunningSessions, out int count)
        {
            CheckVersion(clientVersion);

            count = 0;

            // TOP is bound to the short parameter, so one call handles at most that many sessions;
            // skipping running sessions keeps only states 1, 2 and 3.
            string selectCommand = skipRunningSessions ? 
                "SELECT TOP(@BatchSize) SessionType, SessionId FROM Session WHERE Signature IS NULL AND ( State IN (1, 2, 3))" :
                "SELECT TOP(@BatchSize) SessionType, SessionId FROM Session WHERE Signature IS NULL";

            // Gets the session ids for Microsoft and non-Microsoft sessions that are missing a signature
            List<Guid> msSessionIds = new List<Guid>();
            List<Guid> nonMsSessionIds = new List<Guid>();
            List<string> sessionIds1 = new List<string>();
            List<string> msSessionIds1 = new List<string>();
            List<string> nonMsSessionIds1 = new List<string>();
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                using (SqlCommand command = CreateCommand(connection, selectCommand))
                {
                    command.Parameters.Add(new SqlParameter("@BatchSize", maximumSessionsToProcess));
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            SessionType sessionType = (SessionType)reader[0];
                            Guid sessionId = (Guid)reader[1];

                            // Only Unix sessions take the non-Microsoft tables; every other
                            // session type is hashed from the Wash tables.
                            if (sessionType == SessionType.Unix)
                            {
                                nonMsSessionIds.Add(sessionId);
                                nonMsSessionIds1.Add(string.Format("'{0}'", sessionId));
                            }
                            else
                            {
                                msSessionIds.Add(sessionId);
                                msSessionIds1.Add(string.Format("'{0}'", sessionId));
                            }

                            sessionIds1.Add(string.Format("'{0}'", sessionId));
                        }
                    }

                    // Count reports sessions selected, not sessions that received a signature.
                    count = msSessionIds.Count + nonMsSessionIds.Count;
                }

                // For each session, creates the session signature from the batch signature of the dependent tables
                Dictionary<Guid, string> sessions = new Dictionary<Guid, string>();
                string sessionSql = null;

                // Processes non-Microsoft sessions
                if (nonMsSessionIds.Count > 0)
                {
                    sessionSql = string.Join(",", nonMsSessionIds1.ToArray());
                    ComputeTableThumbprint(connection, sessions, string.Format("SELECT SessionId, Thumbprint FROM RawData WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionSql));
                    ComputeTableThumbprint(connection, sessions, string.Format("SELECT SessionId, Thumbprint FROM Command WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionSql));
                    ComputeTableThumbprint(connection, sessions, string.Format("SELECT SessionId, Thumbprint FROM SyscallCommand WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionSql));
                    ComputeTableThumbprint(connection, sessions, string.Format("SELECT SessionId, Thumbprint FROM SyscallFilemon WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionSql));
                }

                // Processes Microsoft sessions
                if (msSessionIds.Count > 0)
                {
                    sessionSql = string.Join(",", msSessionIds1.ToArray());
                    ComputeTableThumbprint(connection, sessions, string.Format("SELECT SessionId, Thumbprint FROM WashData WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionSql));
                    ComputeTableThumbprint(connection, sessions, string.Format("SELECT SessionId, Thumbprint FROM WashEvent WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionSql));
                }

                // Saves the signatures to the sessions that are missing a signature
                if (sessionIds1.Count > 0)
                {
                    sessionSql = string.Join(",", sessionIds1.ToArray());
                    // The Session row's own thumbprint is folded in last, after the detail tables,
                    // so the order of these calls shapes the final hash.
                    ComputeTableThumbprint(connection, sessions, string.Format("SELECT SessionId, Thumbprint FROM Session WHERE SessionId IN ({0}) ORDER BY SessionId", sessionSql));
                }

                if (sessions.Count > 0)
                {
                    StringBuilder caseStr = new StringBuilder();
                    foreach (var item in sessions)
                    {
                        if (item.Value != null)
                        {
                            // Sessions with no hash get no WHEN clause, and CASE without ELSE sets
                            // their Signature to NULL; with no WHEN at all, the UPDATE would not
                            // parse.
                            caseStr.AppendFormat(" WHEN SessionId='{0}' THEN '{1}' ", item.Key, item.Value.EncryptData());
                        }
                    }

                    selectCommand = string.Format("UPDATE Session SET Signature = CASE {0} END WHERE SessionID IN ({1})",
                        caseStr,
                        sessionSql
                        );

                    using (SqlCommand updateCommand = CreateCommand(connection, selectCommand))
                    {
                        updateCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Computes the session checksum from the rows in the table specified in the SQL statement.  Each time a session changes, the checksum is updated.
        /// </summary>
        /// <param name="connection">The SQL database connection</param>
        /// <param name="sessions">The dictionary with the SessionId key</param>
        /// <param name="sql">The SQL statement that specifies the table and the columns to select. The database select statement should gaurantee that the session id is in order</param>
        private static void ComputeTableThumbprint(SqlConnection connection, Dictionary<Guid, string> sessions, string sql)
        {
            Dictionary<Guid, List<string>> thumbprints = new Dictionary<Guid, List<string>>();
            using (SqlCommand command = CreateCommand(connection, sql))
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Guid.Empty marks that no row has been read yet, so the first row never
                    // triggers a merge.
                    Guid prevSessionId = Guid.Empty; // this is a little weird but correct. But in practice, the session id will not be Guid.Empty

                    while (reader.Read())
                    {
                        Guid currentSessionId = (Guid)reader[0];
                        string thumbprint = reader[1] is DBNull ? null : (string)reader[1];
                        if (thumbprint != null)
                        {
                            if (!thumbprints.ContainsKey(currentSessionId))
                            {
                                thumbprints[currentSessionId] = new List<string>();
                            }

                            thumbprints[currentSessionId].Add(thumbprint);
                        }

                        List<string> list = null;
                        Guid prevSessionIdToMerge = Guid.Empty;
                        // Rows are ordered by session, so a change of id means the previous
                        // session's list is complete and can be merged and freed.
                        if (prevSessionId != Guid.Empty && prevSessionId != currentSessionId && thumbprints.TryGetValue(prevSessionId, out list) && list != null)
                        {
                            prevSessionIdToMerge = prevSessionId;
                        }
                        else if (thumbprints.TryGetValue(currentSessionId, out list) && list != null && list.Count == 100)
                        {
                            // Merges early if there are already 100 signatures
                            prevSessionIdToMerge = currentSessionId;
                        }

                        if (prevSessionIdToMerge != Guid.Empty)
                        {
                            MergeHash(prevSessionIdToMerge, sessions, list);
                            thumbprints.Remove(prevSessionIdToMerge);
                        }

                        prevSessionId = currentSessionId;
                    }
                }
            }

            // Whatever is left after the last row, i.e. the final session and any partial chunk,
            // is merged here.
            foreach (var session in thumbprints)
            {
                MergeHash(session.Key, sessions, session.Value);
            }
        }

        /// <summary>
        /// Merges the thumbprints to create the session signature.
        /// </summary>
        /// <param name="sessionId">The session id</param>
        /// <param name="sessions">The list of current session signatures</param>
        /// <param name="thumbprints">The thumbprints of the dependent tables</param>
        private static void MergeHash(Guid sessionId, Dictionary<Guid, string> sessions, List<string> thumbprints)
        {
            // Sessions whose rows all had null thumbprints never reach here with a list, so they
            // contribute nothing.
            if (thumbprints != null && thumbprints.Count > 0)
            {
                string thumbprint = null;
                string currentThumbprint = null;
                thumbprint = thumbprints.ToArray().ComputeHash();
                if (sessions.TryGetValue(sessionId, out currentThumbprint))
                {
                    // Chaining hashes the previous value with the new chunk hash, so reordering
                    // tables or chunks would change the signature.
                    thumbprint = new string[] { currentThumbprint, thumbprint }.ComputeHash();
                }

                sessions[sessionId] = thumbprint;
            }
        }
    }
}
