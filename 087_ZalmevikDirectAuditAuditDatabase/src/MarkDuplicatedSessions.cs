/*
 * Records pairs of an agent session id and a collector (Cps) session id in DuplicatedSession,
 * marks each collector session whose head-record flag matches its agent session as duplicated, and
 * moves its user fields, status, details, reviewers and audit trail events onto the agent session.
 * The pair inserts and the pair deletes for the excluded ids run first. Every later step shares
 * one transaction on the context connection: marking, collecting mismatched pairs, the copy batch,
 * optional header hashing, pair cleanup, batched thumbprint writes and removal of the mismatched
 * pairs. The collector ids of mismatched pairs come back comma-separated in the out parameter. Any
 * failure rolls the transaction back and rethrows.
 */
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
    /// MarkDuplicatedSessions
    /// </summary>
    public class MarkDuplicatedSessions : AuditDatabaseStoredProcedure<
      MarkDuplicatedSessions, MarkDuplicatedSessions.Input, MarkDuplicatedSessions.Output, MarkDuplicatedSessions.Variables>
    {
        /// <summary>
        /// The parameters to use with the Stored Procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// SessionIds
            /// </summary>
            [InputMapping(0)]
            public string SessionIds;

            /// <summary>
            /// ExcludeSessionIds
            /// </summary>
            [InputMapping(1)]
            public string ExcludeSessionIds;

            /// <summary>
            /// Initializes a new instance of the Input structure
            /// </summary>
            /// <param name="sessionIds">The sessionIds parameter</param>
            /// <param name="excludeSessionIds">The excludeSessionIds parameter</param>
            public Input(string sessionIds, string excludeSessionIds)
            {
                this.SessionIds = sessionIds;
                this.ExcludeSessionIds = excludeSessionIds;
            }
        }

        /// <summary>
        /// The OUT parameters to use with the Stored Procedure
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// NewExcludeSessionIds
            /// </summary>
            [OutputMapping(2, SqlDbType.NVarChar, -1)]
            public string NewExcludeSessionIds;
        }

        /// <summary>
        /// The enumerated variables to use with the Stored Procedure
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// SessionIds
            /// </summary>
            [Variable(Direction.Input)]
            SessionIds,

            /// <summary>
            /// ExcludeSessionIds
            /// </summary>
            [Variable(Direction.Input)]
            ExcludeSessionIds,

            /// <summary>
            /// NewExcludeSessionIds
            /// </summary>
            [Variable(Direction.Output)]
            NewExcludeSessionIds,
        }

        /// <summary>
        /// Deletes the duplicated session records of the given ActivityCollector session ids.
        /// </summary>
        /// <param name="excludedSessionIds">The comma separated ActivityCollector session ids whose records are deleted.</param>
        /// <param name="connection">The database connection</param>
        /// <param name="transcation">The database transcation</param>
        private static void DeleteSessionIds(string excludedSessionIds, SqlConnection connection = null, SqlTransaction transcation = null)
        {
            // Splits on commas and drops empty entries, so "a,,b" yields two ids. A null or empty
            // string yields null, and the method then does nothing.
            String[] excludedIds = !string.IsNullOrEmpty(excludedSessionIds) ? excludedSessionIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
            if (excludedIds != null && excludedIds.Length > 0)
            {
                // The command starts with empty text and gets its real text only after every id
                // has been bound to a parameter. Its transaction is null when the caller passes
                // none.
                using (SqlCommand command = CreateCommand(connection, String.Empty))
                {
                    command.Transaction = transcation;

                    List<string> sessionIdValues = new List<string>();
                    for (int i = 0; i < excludedIds.Length; i++)
                    {
                        // Each id gets its own numbered parameter, so the values are bound and not
                        // spliced into the SQL. For example, two ids produce " @SessionId0 ,
                        // @SessionId1 " inside the IN list.
                        sessionIdValues.Add(string.Format(" @SessionId{0} ", i));
                        // An entry that is not in Guid format makes the Guid constructor throw, so
                        // no delete runs for any of the ids.
                        Guid sessionId = new Guid(excludedIds[i]);
                        command.Parameters.Add(new SqlParameter(string.Format("@SessionId{0}", i), sessionId));
                    }

                    if (sessionIdValues.Count > 0)
                    {
                        command.CommandText = string.Format(
                                "DELETE FROM [DuplicatedSession] WHERE [DuplicatedSession].[CpsSessionId] IN ( {0} )",
                                String.Join(",", sessionIdValues.ToArray()));
                        // ExecuteAndSend runs the statement and sends its results and messages to
                        // the caller's pipe.
                        SqlContext.Pipe.ExecuteAndSend(command);
                    }
                }
            }
        }

        /// <summary>
        /// The stored procedure will mark the AgentManager session is same as ActivityCollector session.
        /// </summary>
        /// <param name="sessionIds">The duplicated SeessionIds.</param>
        private static void InsertSessionIds(string sessionIds)
        {
            // Each comma-separated entry is expected to be an "agentId:cpsId" pair. Empty entries
            // are dropped, and null or empty input inserts nothing.
            String[] excludedIds = !string.IsNullOrEmpty(sessionIds) ? sessionIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
            if (excludedIds != null && excludedIds.Length > 0)
            {
                using (SqlCommand command = CreateCommand(String.Empty))
                {
                    List<string> sessionIdValues = new List<string>();
                    for (int i = 0; i < excludedIds.Length; i++)
                    {
                        // Entries that do not split into exactly two parts are skipped. The index
                        // i still advances, so parameter numbers can have gaps (valid entries 0
                        // and 2 give @AgentSessionId0 and @AgentSessionId2). The names stay
                        // unique, which is all the SQL needs.
                        string[] sessionIds2 = excludedIds[i].Split(':');
                        if (sessionIds2.Length == 2)
                        {
                            // One VALUES row per pair, with the agent id first and the collector
                            // id second, lets a single INSERT add every pair.
                            sessionIdValues.Add(string.Format("( @AgentSessionId{0} , @CpsSessionId{0} )", i));
                            Guid agentSessionId = new Guid(sessionIds2[0]);
                            Guid cpsSessionId = new Guid(sessionIds2[1]);
                            command.Parameters.Add(new SqlParameter(string.Format("@AgentSessionId{0}", i), agentSessionId));
                            command.Parameters.Add(new SqlParameter(string.Format("@CpsSessionId{0}", i), cpsSessionId));
                        }
                    }

                    // When no entry was a valid pair, no INSERT is sent.
                    if (sessionIdValues.Count > 0)
                    {
                        command.CommandText = string.Format(
                                "INSERT INTO [DuplicatedSession] ( [AgentSessionId], [CpsSessionId] ) VALUES {0}",
                                String.Join(",", sessionIdValues.ToArray()));
                        SqlContext.Pipe.ExecuteAndSend(command);
                    }
                }
            }
        }

        /// <summary>
        /// Marks sessions as duplicated in order to filter them out later in queries.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string sessionIds, string excludedSessionIds, out string newExcludedSessionIds)
        {
            // The version check runs before any table is changed.
            CheckVersion(clientVersion);

            // The pairs have to be in DuplicatedSession before the joins below can use them. These
            // inserts and the deletes that follow are issued before the transaction below is
            // begun.
            InsertSessionIds(sessionIds);
            
            // Removes the pairs whose collector id is listed in excludedSessionIds, so those
            // collector sessions drop out of every join below.
            DeleteSessionIds(excludedSessionIds);

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                // Every command from here on sets its Transaction to this one, so the remaining
                // steps commit or roll back together.
                using (SqlTransaction transcation = connection.BeginTransaction())
                {
                    try
                    {
                        // Mark the ActivityCollector's session as duplicated when its head record state matches the Agent's session
                        List<string> latestSessionIds = new List<string>();
                        // Marks a collector session as duplicated only when its IsHeadRecord
                        // equals that of its agent session. A pair whose agent session does not
                        // exist is never matched by this inner join.
                        string sqlCommand = @"UPDATE [Session]
SET [Session].[IsDuplicated] = 1
FROM [Session]
INNER JOIN [DuplicatedSession] ds ON [Session].[SessionId] = ds.[CpsSessionId] 
INNER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
WHERE [Session].[IsHeadRecord] = gs.[IsHeadRecord]";
                        using (SqlCommand command = CreateCommand(connection, sqlCommand))
                        {
                            command.Transaction = transcation;
                            SqlContext.Pipe.ExecuteAndSend(command);
                        }

                        // Collect the Collector's sessions whose IsHeadRecord differs from the Agent's session, or whose Agent's session doesn't exist.
                        sqlCommand = @"SELECT [Session].[SessionId]
FROM [Session]
INNER JOIN [DuplicatedSession] ds ON [Session].[SessionId] = ds.[CpsSessionId] 
LEFT OUTER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
WHERE ([Session].[IsHeadRecord] = 1 AND gs.[IsHeadRecord] = 0) OR ([Session].[IsHeadRecord] = 0 AND gs.[IsHeadRecord] = 1) OR (gs.[SessionId] IS NULL)";
                        // The reader collects the collector ids whose pair has a different
                        // head-record flag or a missing agent session. These sessions stay
                        // unmarked and become the out value.
                        using (SqlCommand command = CreateCommand(connection, sqlCommand))
                        {
                            command.Transaction = transcation;
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    Guid sessionId = reader.GetGuid(0);
                                    latestSessionIds.Add(sessionId.ToString());
                                }
                            }
                        }

                        // Copy properties from ActivityCollect.
                        StringBuilder sqlBuilder = new StringBuilder();
                        // The statements appended from here run together as one batch at the
                        // execute call below. Each filters on cs.IsDuplicated = 1, so only
                        // collector sessions that are marked are copied. The user-field UPDATE
                        // overwrites the agent session's fields with the collector's.
                        sqlBuilder.AppendLine(@"UPDATE [Session]
SET [Session].[UserName] = cs.[UserName], [Session].[UnixName] = cs.[UnixName], 
[Session].[DisplayName] = cs.[DisplayName], [Session].[IsAdUser] = cs.[IsAdUser],
[Session].[AdUserSid] = cs.[AdUserSid], [Session].[Tty] = cs.[Tty]
FROM [Session]
INNER JOIN [DuplicatedSession] ds ON [Session].[SessionId] = ds.[AgentSessionId]
INNER JOIN [Session] cs ON cs.[SessionId] = ds.[CpsSessionId] 
WHERE cs.[IsDuplicated] = 1 ");

                        // Copy [Status], [SessionDetail] and [SessionReviewer] from ActivityCollect.
                        sqlBuilder.AppendLine(@"INSERT INTO [Status] ([SessionId], [Auditor], [State], [Time], [Comment])
SELECT gs.[SessionId], s.[Auditor], s.[State], s.[Time], s.[Comment]
FROM [Status] s
INNER JOIN [Session] cs ON cs.[SessionId] = s.[SessionId]
INNER JOIN [DuplicatedSession] ds ON cs.[SessionId] = ds.[CpsSessionId] 
INNER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
WHERE gs.[IsHeadRecord] = 1 AND cs.[IsHeadRecord] = 1 AND cs.[IsDuplicated] = 1 ");

                        // The LEFT JOIN with gd.SessionId IS NULL copies a collector detail only
                        // when the agent session has no SessionDetail row yet.
                        sqlBuilder.AppendLine(@"INSERT INTO [SessionDetail] ([SessionId], [Comment])
SELECT gs.[SessionId], cd.[Comment]
FROM [SessionDetail] cd
INNER JOIN [Session] cs ON cs.[SessionId] = cd.[SessionId]
INNER JOIN [DuplicatedSession] ds ON cs.[SessionId] = ds.[CpsSessionId] 
INNER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId]
LEFT OUTER JOIN [SessionDetail] gd ON gd.[SessionId] = gs.[SessionId]
WHERE gs.[IsHeadRecord] = 1 AND cs.[IsHeadRecord] = 1 AND cs.[IsDuplicated] = 1 AND gd.[SessionId] IS NULL ");

                        // A reviewer is copied only when the agent session does not already have
                        // the same ReviewerSid. Unlike the Status and SessionDetail copies, this
                        // one is not limited to head records.
                        sqlBuilder.AppendLine(@"INSERT INTO [SessionReviewer] ([SessionId], [ReviewerSid], [TrusteeType])
SELECT gs.[SessionId], cr.[ReviewerSid], cr.[TrusteeType]
FROM [SessionReviewer] cr
INNER JOIN [Session] cs ON cs.[SessionId] = cr.[SessionId]
INNER JOIN [DuplicatedSession] ds ON cs.[SessionId] = ds.[CpsSessionId] 
INNER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
LEFT OUTER JOIN [SessionReviewer] gr ON gr.[SessionId] = gs.[SessionId] AND gr.[ReviewerSid] = cr.[ReviewerSid]
WHERE cs.[IsDuplicated] = 1 AND gr.[SessionId] IS NULL ");

                        // Update the [SessionId] of AuditTrailEvent after copied [Status], [SessionDetail] and [SessionReviewer].
                        sqlBuilder.AppendLine(@"UPDATE [AuditTrailEvent]
SET [AuditTrailEvent].[SessionID] = ds.[AgentSessionId]
FROM [AuditTrailEvent]
INNER JOIN [DuplicatedSession] ds ON [AuditTrailEvent].[SessionId] = ds.[CpsSessionId]
INNER JOIN [Session] cs ON cs.[SessionId] = ds.[CpsSessionId] 
WHERE cs.[IsDuplicated] = 1 ");

                        // Maps each agent session id to a hash of its header, with the user fields
                        // taken from the collector row, which are the values it holds once the
                        // batch has run. The hashes must be read before the batch, because the
                        // batch deletes the DuplicatedSession rows this query joins on.
                        Dictionary<Guid, string> signatures = new Dictionary<Guid, string>();
                        if (SqlInstance.Current.IntegrityCheckEnabled)
                        {
                            // Update hash for the latest session header.
                            sqlCommand = @"SELECT [Session].[SessionId] , 
 [Session].[Zone] , 
 [Session].[MachineName] , 
 [Session].[MachineAddress] , 
 [Session].[MachinePrincipal] , 
 [Session].[StartTime] , 
 [Session].[TimeStampOffset] , 
 cs.[UserName] , 
 cs.[UnixName] , 
 cs.[DisplayName] , 
 cs.[IsAdUser] , 
 cs.[AdUserSid] , 
 cs.[Tty] , 
 [Session].[ClientName] , 
 [Session].[ClientAddress] , 
 [Session].[SessionType] 
FROM [Session]
INNER JOIN [DuplicatedSession] ds ON [Session].[SessionId] = ds.[AgentSessionId]
INNER JOIN [Session] cs ON cs.[SessionId] = ds.[CpsSessionId] 
WHERE cs.[IsDuplicated] = 1 ";
                            using (SqlCommand command = CreateCommand(connection, sqlCommand))
                            {
                                command.Transaction = transcation;
                                using (SqlDataReader reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        Guid sessionId = reader.GetGuid(0);
                                        List<object> values = new List<object>();
                                        for (int i = 0; i < reader.FieldCount; i++)
                                        {
                                            values.Add(reader[i]);
                                        }
                                        // Hashes all sixteen selected columns in select order,
                                        // SessionId included. A session id read twice keeps only
                                        // its last hash.
                                        signatures[sessionId] = SqlInstance.Current.ComputeHash(values.ToArray());
                                    }
                                }
                            }
                        }

                        // The pair delete is appended last, so pairs are removed only after every
                        // copy statement in the batch has used them.
                        sqlBuilder.AppendLine(@"DELETE ds FROM [DuplicatedSession] ds
INNER JOIN [Session] cs ON ds.[CpsSessionId] = cs.[SessionId]
WHERE cs.[IsDuplicated] = 1 ");

                        // Runs the accumulated batch: user-field copy, Status, SessionDetail and
                        // SessionReviewer inserts, audit trail update and pair delete.
                        using (SqlCommand command = CreateCommand(connection, sqlBuilder.ToString()))
                        {
                            command.Transaction = transcation;
                            SqlContext.Pipe.ExecuteAndSend(command);
                        }

                        // Clean duplicated sessions records if Agent's sessions don't exsit.
                        sqlBuilder.AppendLine(@"DELETE ds FROM [DuplicatedSession] ds
INNER JOIN [Session] cs ON ds.[CpsSessionId] = cs.[SessionId]
LEFT OUTER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
WHERE gs.[SessionId] IS NULL ");
                        // Runs the builder's full text again, which now ends with the delete of
                        // pairs whose agent session no longer exists.
                        using (SqlCommand command = CreateCommand(connection, sqlBuilder.ToString()))
                        {
                            command.Transaction = transcation;
                            SqlContext.Pipe.ExecuteAndSend(command);
                        }

                        // Writes the hashes at most 100 per UPDATE. For example, 250 entries take
                        // three passes of 100, 100 and 50. The break stops the enumeration, and
                        // the processed ids are removed only after the foreach ends, because the
                        // dictionary cannot change while it is being enumerated.
                        while (signatures.Count > 0)
                        {
                            List<Guid> batchSessionIds = new List<Guid>();
                            List<string> ids = new List<string>();
                            StringBuilder caseStr = new StringBuilder();
                            foreach (var session in signatures)
                            {
                                // Each WHEN sets Thumbprint to that session's hash. The UPDATE
                                // also sets Signature to NULL, which puts these sessions among
                                // those the signature calculation selects with "Signature IS
                                // NULL".
                                caseStr.AppendFormat(" WHEN SessionId='{0}' THEN '{1}' ", session.Key, session.Value);
                                batchSessionIds.Add(session.Key);
                                ids.Add(string.Format("'{0}'", session.Key));

                                if (batchSessionIds.Count >= 100)
                                {
                                    break;
                                }
                            }

                            // The IN list holds exactly the ids in this batch's CASE, so every
                            // updated row has a matching WHEN.
                            sqlCommand = string.Format("UPDATE Session SET Signature = NULL, Thumbprint = CASE {0} END WHERE SessionID IN ({1})",
                                caseStr,
                                string.Join(",", ids.ToArray()));

                            using (SqlCommand command = CreateCommand(connection, sqlCommand))
                            {
                                command.Transaction = transcation;
                                SqlContext.Pipe.ExecuteAndSend(command);
                            }

                            foreach (Guid sessionId in batchSessionIds)
                            {
                                signatures.Remove(sessionId);
                            }
                        }

                        // Delete already processed excluded sessions.
                        newExcludedSessionIds = string.Join(",", latestSessionIds.ToArray());
                        // Deletes the pairs of the mismatched collector ids inside the
                        // transaction, then commits. The same comma-separated list is returned
                        // through the out parameter.
                        DeleteSessionIds(newExcludedSessionIds, connection, transcation);
                        transcation.Commit();
                    }
                    catch
                    {
                        try
                        {
                            // A failed rollback is only traced. The bare throw below then rethrows
                            // the original exception with its stack intact.
                            transcation.Rollback();
                        }
                        catch (Exception exc)
                        {
                            SqlTrace.Trace(connection, "MarkDuplicatedSessions - Failed to rollback transaction. {0}", exc.Message);
                        }

                        throw;
                    }
                }
            }
        }
    }
}
