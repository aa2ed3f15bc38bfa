/*
 * Computes and stores the size, in kilobytes, of a batch of sessions whose Size is still NULL and
 * whose State is 1 or 3. One query picks at most maximumSessionsToProcess such sessions and groups
 * their ids by SessionType. For each group, ComputeTableSize sums the byte sizes in that type's
 * data tables per session into one dictionary, and sessions with no data get 0. A single UPDATE
 * with a CASE over all picked ids then writes the rounded sizes. count returns the number of
 * sessions picked, whether or not any data was found for them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Text;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SessionSizeCalculate : AuditDatabaseStoredProcedure<
        SessionSizeCalculate, SessionSizeCalculate.Input, SessionSizeCalculate.Output, SessionSizeCalculate.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            MaximumSessionsToProcess,
            [Variable(Direction.Output)]
            Count,
        }

        public struct Input
        {
            [InputMapping((int)Variables.MaximumSessionsToProcess)]
            public short MaximumSessionsToProcess;

            public Input(short maximumSessionsToProcess)
            {
                MaximumSessionsToProcess = maximumSessionsToProcess;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }

        [Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, short maximumSessionsToProcess, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;

            // Get all the session ids that need their size calculated
            string sql = "SELECT TOP(@BatchSize) SessionType, SessionId FROM Session WHERE Size IS NULL AND ( State = 1 OR State = 3 )";

            // Each session is kept twice: as a Guid for the zero-fill loops and as a quoted
            // literal for the IN lists. allSessionQuery holds every id for the final UPDATE.
            List<Guid> windowsSessions = new List<Guid>();
            List<Guid> unixSessions = new List<Guid>();
            List<Guid> TCPSessions = new List<Guid>();
            List<string> allSessionQuery = new List<string>();
            List<string> unixSessionQuery = new List<string>();
            List<string> windowsSessionQuery = new List<string>();
            List<string> TCPSessionQuery = new List<string>();
            // Accumulates bytes per session across all tables of its type. Keys are unique, so
            // each session gets exactly one CASE branch.
            Dictionary<Guid, long> sessionIdToSizeMap = new Dictionary<Guid, long>();

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand sessionIdCommand = CreateCommand(connection, sql))
                {
                    // The batch size is a parameter of TOP. A value of 0 selects no rows, leaving
                    // count at 0 and running no update.
                    sessionIdCommand.Parameters.Add(new SqlParameter("@BatchSize", maximumSessionsToProcess));

                    using (var reader = sessionIdCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            SessionType sessionType = (SessionType)reader[0];
                            Guid guid = (Guid)reader[1];

                            // Any type that is neither Unix nor Windows falls into the third group
                            // and is sized from the X11 tables.
                            if (sessionType == SessionType.Unix)
                            {
                                unixSessions.Add(guid);
                                // A Guid formats as hex digits and hyphens only, so wrapping it in
                                // single quotes gives a valid SQL literal.
                                unixSessionQuery.Add(string.Format("'{0}'", guid));
                            }
                            else if (sessionType == SessionType.Windows)
                            {
                                windowsSessions.Add(guid);
                                windowsSessionQuery.Add(string.Format("'{0}'", guid));
                            }
                            else
                            {
                                TCPSessions.Add(guid);
                                TCPSessionQuery.Add(string.Format("'{0}'", guid));
                            }
                            allSessionQuery.Add(string.Format("'{0}'", guid));
                        }
                    }
                    //number of sessions to be processed
                    count = windowsSessions.Count + unixSessions.Count + TCPSessions.Count;
                }
                // Reused for each group's IN list and finally for the list of all picked sessions.
                string sessionAsString = null;

                if (unixSessions.Count > 0)
                {
                    sessionAsString = string.Join(",", unixSessionQuery.ToArray());
                    // All five tables add into the same dictionary entry. For example, 3000 bytes
                    // in RawData and 2000 in Command give 5000 for that session.
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM RawData GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM Command GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM Snapshot GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM SyscallCommand GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM SyscallFilemon GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));

                    // Sessions with no rows in any of these tables are missing from the map until
                    // they are set to 0 here. They then still get a CASE branch and end with a
                    // Size of 1.
                    foreach (var session in unixSessions)
                    {
                        if (!sessionIdToSizeMap.ContainsKey(session))
                        {
                            sessionIdToSizeMap[session] = 0;
                        }
                    }
                }

                if (windowsSessions.Count > 0)
                {
                    sessionAsString = string.Join(",", windowsSessionQuery.ToArray());
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM WashData GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM WashEvent GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));

                    foreach (var session in windowsSessions)
                    {
                        if (!sessionIdToSizeMap.ContainsKey(session))
                        {
                            sessionIdToSizeMap[session] = 0;
                        }
                    }
                }

                if (TCPSessions.Count > 0)
                {
                    sessionAsString = string.Join(",", TCPSessionQuery.ToArray());
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM X11Data GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));
                    ComputeTableSize(connection, sessionIdToSizeMap, string.Format("SELECT SessionId, SUM(Size) FROM X11Event GROUP BY SessionId HAVING SessionId IN ({0})", sessionAsString));

                    foreach (var session in TCPSessions)
                    {
                        if (!sessionIdToSizeMap.ContainsKey(session))
                        {
                            sessionIdToSizeMap[session] = 0;
                        }
                    }
                }
                // Empty only when no sessions were picked, since every picked session gets an
                // entry above.
                if (sessionIdToSizeMap.Count > 0)
                {
                    //let one kb to be minimum size or round off the size in kbytes
                    StringBuilder sessionSizes = new StringBuilder();
                    foreach (KeyValuePair<Guid, long> currentSession in sessionIdToSizeMap)
                    {
                        // Sizes up to 1024 bytes become 1. Larger ones are divided by 1024 and
                        // rounded with Math.Round, which rounds halves to even: 5000 gives 4.88,
                        // so 5; 1536 gives 1.5, so 2; 2560 gives 2.5, so 2.
                        sessionSizes.AppendFormat(" WHEN SessionId='{0}' THEN {1} ", currentSession.Key, currentSession.Value <= 1024 ? 1 : Math.Round((double)currentSession.Value / Math.Pow(2, 10)));
                    }

                    sessionAsString = String.Join(",", allSessionQuery.ToArray());
                    // The WHERE limits the UPDATE to the picked ids, and each of them has a WHEN
                    // branch, so no updated row falls through the CASE.
                    sql = string.Format("UPDATE Session SET size = CASE {0} END WHERE SessionID IN ({1})"
                           , sessionSizes, sessionAsString);
                    using (SqlCommand updateSessionCommand = CreateCommand(connection, sql))
                    {
                        // ExecuteNonQuery sends nothing to the caller; only count reports the work
                        // done.
                        updateSessionCommand.ExecuteNonQuery();
                    }

                }
            }
        }

        /// <summary>
        /// Runs one grouped SUM query and adds each returned (SessionId, total) pair into sessions,
        /// so calls for several tables accumulate per session. A NULL sum counts as 0. The second
        /// column is unboxed straight to long, so the query must return a bigint sum.
        /// </summary>
        private static void ComputeTableSize(SqlConnection connection, Dictionary<Guid, long> sessions, String sql)
        {
            using (SqlCommand tableCommand = CreateCommand(connection, sql))
            {
                using (var reader = tableCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid sessionId = (Guid)reader[0];
                        long size = (reader[1] is DBNull) ? 0 : (long)reader[1];
                        long existingSize;
                        if (sessions.TryGetValue(sessionId, out existingSize))
                        {
                            size += existingSize;
                        }
                        // Adds a new key or overwrites the existing one with the accumulated
                        // total.
                        sessions[sessionId] = size;
                    }
                }
            }
        }
    }
}
