/*
 * Fills in Session.Size for a batch of sessions that have no size yet and are in state 1 or 3. It
 * reads up to maximumSessionsToProcess such sessions and groups them by type. For each group,
 * ComputeTableSize sums the Size column of that type's data tables per session into one map. A
 * session with no data rows gets 0, and a single UPDATE with a CASE expression then writes each
 * total in kilobytes with a floor of 1. The count output is the number of sessions picked, whether
 * or not any data was found for them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    // Name:     SessionSizeCalculate  
    // Purpose:  To calculate size for session  
    // Updated:  07/2013
    public class SessionSizeCalculate : AuditDatabaseStoredProcedure<SessionSizeCalculate, SessionSizeCalculate.Input, SessionSizeCalculate.Output, SessionSizeCalculate.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, short maximumSessionsToProcess, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            // @BatchSize is bound from maximumSessionsToProcess, which caps how many sessions one
            // call handles.
            var query = @"SELECT TOP(@BatchSize) SessionType, SessionId FROM Session WHERE Size IS NULL AND ( State = 1 OR State = 3 )";
            // Maps each session id to its byte total summed across every table of its type.
            var sizeMap = new Dictionary<Guid, Int64>();
            // The Guid lists drive the zero-fill loops, the quoted lists build each type's IN
            // list, and sessions collects every quoted id for the final WHERE clause.
            var windowSessions = new List<Guid>();
            var linuxSessions = new List<Guid>();
            var x11Sessions = new List<Guid>();
            var sessions = new List<string>();
            var windowSessionsQuery = new List<string>();
            var linuxSessionsQuery = new List<string>();
            var x11SessionsQuery = new List<string>();

            // Obtain the adapter SqlConnection.
            using (var connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                //session in PROCESSING needs be handled
                //state == 1 (PROCESSING), state == 3 (FAILED)
                using (var command = CreateCommand(connection, query))
                {
                    command.Parameters.Add(new SqlParameter("@BatchSize", maximumSessionsToProcess));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The enum cast is what routes the row below.
                            var type = (SessionType)reader[0];
                            var session = (Guid)reader[1];
                            if (type == SessionType.Unix)
                            {
                                linuxSessions.Add(session);
                                linuxSessionsQuery.Add(string.Format("'{0}'", session));
                            }
                            else if (type == SessionType.Windows)
                            {
                                windowSessions.Add(session);
                                windowSessionsQuery.Add(string.Format("'{0}'", session));
                            }
                            else
                            {
                                x11Sessions.Add(session);
                                x11SessionsQuery.Add(string.Format("'{0}'", session));
                            }
                            sessions.Add(string.Format("'{0}'", session));
                        }
                    }
                    // The count equals the number of rows read, because each row goes into exactly
                    // one of the three lists.
                    count = windowSessions.Count + linuxSessions.Count + x11Sessions.Count;
                }

                String sessionIds;
                //linux
                if (linuxSessions.Count > 0)
                {
                    // The ids become a literal IN list such as 'id1','id2', which all five table
                    // queries below reuse.
                    sessionIds = string.Join(",", linuxSessionsQuery.ToArray());
                    //rawdata
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM RawData GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));
                    //command
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM Command GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));
                    //snapshot
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM Snapshot GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));
                    //syscall command
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM SyscallCommand GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));
                    //syscall filemon
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM SyscallFilemon GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));

                    //set the size to 0 for the linux session without data
                    foreach (var session in linuxSessions.Where(session => !sizeMap.ContainsKey(session)))
                    {
                        // A session with no data still gets an entry, so it is updated to the 1 KB
                        // floor and no longer matches Size IS NULL on the next call.
                        sizeMap[session] = 0;
                    }
                }

                //windows
                if (windowSessions.Count > 0)
                {
                    // Windows sessions are summed from two tables, into the same map.
                    sessionIds = string.Join(",", windowSessionsQuery.ToArray());
                    //washdata
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM WashData GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));
                    //washevent
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM WashEvent GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));

                    foreach (var session in windowSessions.Where(session => !sizeMap.ContainsKey(session)))
                    {
                        sizeMap[session] = 0;
                    }
                }

                //x11
                if (x11Sessions.Count > 0)
                {
                    //x11 data
                    sessionIds = string.Join(",", x11SessionsQuery.ToArray());
                    // X11 sessions are summed from their own two tables, into the same map.
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM X11Data GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));
                    //x11 event
                    ComputeTableSize(connection, sizeMap, string.Format("SELECT SessionId, SUM(Size) FROM X11Event GROUP BY SessionId HAVING SessionId IN ({0})", sessionIds));

                    foreach (var session in x11Sessions.Where(session => !sizeMap.ContainsKey(session)))
                    {
                        sizeMap[session] = 0;
                    }
                }

                // Every session read gets a map entry, so this branch is skipped only when the
                // batch was empty.
                if (sizeMap.Count > 0)
                {
                    var sb = new StringBuilder();
                    //calculate it in KB, when it is less than 1024, set it to 1
                    foreach (var item in sizeMap)
                    {
                        // Worked values: 1024 bytes becomes 1, 1536 becomes 1.5 and rounds to 2,
                        // and 2560 becomes 2.5 and rounds to 2, because Math.Round rounds halves
                        // to even.
                        sb.AppendFormat(" WHEN SessionId='{0}' THEN {1} ", item.Key, (item.Value <= 1024) ? 1d : Math.Round(item.Value / 1024d));
                    }
                    sessionIds = string.Join(",", sessions.ToArray());
                    // Every id in the WHERE list has a WHEN branch, so the CASE never falls
                    // through to NULL.
                    query = string.Format("UPDATE Session SET size = CASE {0} END WHERE SessionID IN ({1})", sb, sessionIds);
                    using (var command = CreateCommand(connection, query))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Adds each returned per-session sum to whatever the map already holds, so calling it for
        /// several tables accumulates a total across them.
        /// </summary>
        static void ComputeTableSize(SqlConnection connection, Dictionary<Guid, Int64> sessions, string sql)
        {
            using (var command = CreateCommand(connection, sql))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var session = (Guid)reader[0];
                        // A NULL sum counts as 0 bytes.
                        var size = (reader[1] is DBNull) ? 0 : (Int64)reader[1];
                        long originalSize;
                        //update if exist
                        sessions.TryGetValue(session, out originalSize);
                        size += originalSize;
                        sessions[session] = size;
                    }
                }
            }
        }

        /// <summary>
        /// Input parameters
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// This field bounds the TOP clause of the selection query.
            /// </summary>
            [InputMapping(0)]
            public short MaximumSessionsToProcess;

            public Input(short maximumSessionsToProcess)
            {
                MaximumSessionsToProcess = maximumSessionsToProcess;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Count is mapped at position 1, after the single input at position 0.
            /// </summary>
            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Input and output variables list.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// The entries follow the procedure's parameter order: one input, then one output.
            /// </summary>
            [Variable(Direction.Input)]
            MaximumSessionsToProcess,

            [Variable(Direction.Output)]
            Count
        }
    }
}
