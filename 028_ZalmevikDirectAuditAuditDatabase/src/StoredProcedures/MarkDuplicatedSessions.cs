using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Merges each duplicated cps session into its agent session, which survives, then clears the
    /// DuplicatedSession rows it has handled.
    /// </summary>
    public class MarkDuplicatedSessions : AuditDatabaseStoredProcedure<MarkDuplicatedSessions, MarkDuplicatedSessions.Input, MarkDuplicatedSessions.Output, MarkDuplicatedSessions.Variables>
    {
        /// <summary>
        /// Deletes the [DuplicatedSession] entries whose CpsSessionId is in the given list.
        /// </summary>
        /// <param name="excludedSessionIds">Comma separated list of session IDs</param>
        /// <param name="connection">Connection to use, or null for the default one</param>
        /// <param name="transcation">Transaction to use, or null</param>
        private static void DeleteSessionIds(string excludedSessionIds, SqlConnection connection = null, SqlTransaction transcation = null)
        {
            // Convert excludeSessionIds CSV to Guid array
            string[] excludedSessionIdArray = string.IsNullOrEmpty(excludedSessionIds) ?
                null : excludedSessionIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // A null or empty list, or one made only of commas, deletes nothing and sends no
            // command.
            if (excludedSessionIdArray != null && excludedSessionIdArray.Length > 0)
            {
                using (SqlCommand command = CreateCommand(connection, string.Empty))
                {
                    command.Transaction = transcation; 
                    List<string> sessionIds = new List<string>();
                    // For each sessionId string in the array, convert to Guid and create a SqlParameter
                    for (int i = 0; i < excludedSessionIdArray.Length; i++)
                    {
                        // Ids become numbered parameters, for example "a,b" becomes IN (
                        // @SessionId0 , @SessionId1 ), so no id text is placed in the SQL.
                        sessionIds.Add(string.Format(" @SessionId{0} ", i));
                        // Any item that is not a valid Guid throws here, before any delete has
                        // run.
                        Guid sessionId = new Guid(excludedSessionIdArray[i]);
                        command.Parameters.Add(new SqlParameter(string.Format("@SessionId{0}",i), sessionId));
                    }
                    if (sessionIds.Count > 0)
                    {
                        // Don't bother deleting anything if we have no sessions to exclude
                        command.CommandText = string.Format(
                                "DELETE FROM [DuplicatedSession] WHERE [DuplicatedSession].[CpsSessionId] IN ( {0} )", string.Join(",", sessionIds.ToArray()));

                        SqlContext.Pipe.ExecuteAndSend(command);
                    }
                }
            }
        }


        /// <summary>
        /// Updates the DuplicatedSession table with new SessionId pairs
        /// </summary>
        /// <param name="sessionIds">Pairs of "{agent sessionID}:{cps sessionID}" for duplicated sessions.</param>
        private static void InsertSessionIds(string sessionIds)
        {
            string[] sessionIdArray = string.IsNullOrEmpty(sessionIds) ?
                null : sessionIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (sessionIdArray != null && sessionIdArray.Length > 0)
            {
                using (SqlCommand command = CreateCommand(string.Empty))
                {
                    List<string> sessionIdsList = new List<string>();
                    for (int i = 0; i < sessionIdArray.Length; i++)
                    {
                        // Each item must be "agent:cps"; items without exactly one colon are
                        // skipped, but the index i still counts them, so parameter numbers can
                        // have gaps.
                        string[] sessionsPair = sessionIdArray[i].Split(new char[] { ':' });

                        if (sessionsPair.Length == 2)
                        {
                            sessionIdsList.Add(string.Format("( @AgentSessionId{0} , @CpsSessionId{0} )", i));

                            Guid agentSesisonId = new Guid(sessionsPair[0]);
                            Guid cpsSessionId = new Guid(sessionsPair[1]);

                            command.Parameters.Add(new SqlParameter(string.Format("@AgentSessionId{0}", i), agentSesisonId));
                            command.Parameters.Add(new SqlParameter(string.Format("@CpsSessionId{0}", i), cpsSessionId));
                        }
                    }

                    // When every item was skipped no INSERT is sent, since an empty VALUES list
                    // would not be valid SQL.
                    if (sessionIdsList.Count > 0)
                    {
                        command.CommandText = string.Format(
                                "INSERT INTO [DuplicatedSession] ( [AgentSessionId], [CpsSessionId] ) VALUES {0}", 
                                string.Join(",", sessionIdsList.ToArray()));

                        SqlContext.Pipe.ExecuteAndSend(command);
                    }
                }
            }
        }

        /// <summary>
        /// Update [Session] table and [DuplicatedSession] table:
        /// a. mark sessions as duplicated when they and their agent session are both head or both tail records.
        /// b. collect the sessions whose agent session is missing or of the other record kind.
        /// c. copy user fields, [Status], [SessionDetail], [SessionReviewer] to the surviving session
        ///    and point [AuditTrailEvent] to it.
        /// d. reset signature and thumbprint of the surviving sessions when integrity check is enabled.
        /// e. remove the handled entries from [DuplicatedSession].
        /// </summary>
        /// <param name="clientVersion">Client's version</param>
        /// <param name="sessionIds">Pairs of "{agent sessionID}:{cps sessionID}" to add</param>
        /// <param name="excludedSessionIds">Session IDs we don't need to check</param>
        /// <param name="newExcludedSessionIds">New list of session IDs we should not check next time</param>
        [Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, 
                                           string sessionIds, string excludedSessionIds,
                                           out string newExcludedSessionIds)
        {
            // The insert and the delete run before the transaction opens, so a failure later on
            // does not undo them.
            CheckVersion(clientVersion);

            // Insert the given session pairs into the [DuplicatedSession] table
            InsertSessionIds(sessionIds);

            // Delete the excluded sessions from the [DuplicatedSession] table
            DeleteSessionIds(excludedSessionIds);

            using (SqlConnection sqlConnection = new SqlConnection("context connection=true"))
            {
                sqlConnection.Open();
                // Wrap all updates in a transaction
                using (SqlTransaction sqlTransaction = sqlConnection.BeginTransaction())
                {
                    try
                    {

                        // Sessions whose duplicate mapping is out of sync; they are excluded next time
                        List<string> fixedExcludedSessionsList = new List<string>(); 

                        #region Mark Duplicated Sessions
                        {
                            // Update the Session table to mark Cps sessions as duplicated when Cps - [DuplicatedSession] - Agent session has sames types - agent, not agent
                            string commandText =
                                @"UPDATE [Session]
SET [Session].[IsDuplicated] = 1
FROM [Session]
INNER JOIN [DuplicatedSession] ds ON [Session].[SessionId] = ds.[CpsSessionId] 
INNER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
WHERE [Session].[IsHeadRecord] = gs.[IsHeadRecord]";

                            // A cps session counts as duplicated only when it and its agent
                            // session are both head records or both tail records.
                            using (SqlCommand markCommand = CreateCommand(sqlConnection, commandText))
                            {
                                markCommand.Transaction = sqlTransaction;
                                SqlContext.Pipe.ExecuteAndSend(markCommand);
                            }
                        }
                        #endregion

                        #region Update [Session] table or remove data from [Session] table and [DuplicatedSession] table
                        {
                            // Select all mapped sessions where
                            //   1. The agent session does not exist
                            //   2. The agent session is of the other record kind (head or tail)
                            //
                            string checkCommandText =
                                @"SELECT [Session].[SessionId]
FROM [Session]
INNER JOIN [DuplicatedSession] ds ON [Session].[SessionId] = ds.[CpsSessionId] 
LEFT OUTER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
WHERE ([Session].[IsHeadRecord] = 1 AND gs.[IsHeadRecord] = 0) OR ([Session].[IsHeadRecord] = 0 AND gs.[IsHeadRecord] = 1) OR (gs.[SessionId] IS NULL)";

                            // These are pairs where the agent session is missing or is the other
                            // record kind; they are returned through newExcludedSessionIds and
                            // removed from DuplicatedSession at the end.
                            using (SqlCommand checkCommand = CreateCommand(sqlConnection, checkCommandText))
                            {
                                checkCommand.Transaction = sqlTransaction;
                                using (SqlDataReader reader = checkCommand.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        Guid sessionId = reader.GetGuid(0);
                                        fixedExcludedSessionsList.Add(sessionId.ToString());
                                    }
                                }
                            }
                        }
                        #endregion

                        #region Clean duplicated data from [Session] table and [DuplicatedSession] table
                        {
                            StringBuilder sqlCommand = new StringBuilder();

                            #region Copy required fields from the duplicated session to the surviving session
                            {
                                // Statements are collected in one batch and run together with the
                                // first DELETE below, so the copies use the pairs before those
                                // rows are gone.
                                sqlCommand.AppendLine(
                                @"UPDATE [Session]
SET [Session].[UserName] = cs.[UserName], [Session].[UnixName] = cs.[UnixName], 
[Session].[DisplayName] = cs.[DisplayName], [Session].[IsAdUser] = cs.[IsAdUser],
[Session].[AdUserSid] = cs.[AdUserSid], [Session].[Tty] = cs.[Tty]
FROM [Session]
INNER JOIN [DuplicatedSession] ds ON [Session].[SessionId] = ds.[AgentSessionId]
INNER JOIN [Session] cs ON cs.[SessionId] = ds.[CpsSessionId] 
WHERE cs.[IsDuplicated] = 1 ");

                                // Copy Status to the surviving Session.
                                sqlCommand.AppendLine(
                                @"INSERT INTO [Status] ([SessionId], [Auditor], [State], [Time], [Comment])
SELECT gs.[SessionId], s.[Auditor], s.[State], s.[Time], s.[Comment]
FROM [Status] s
INNER JOIN [Session] cs ON cs.[SessionId] = s.[SessionId]
INNER JOIN [DuplicatedSession] ds ON cs.[SessionId] = ds.[CpsSessionId] 
INNER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
WHERE gs.[IsHeadRecord] = 1 AND cs.[IsHeadRecord] = 1 AND cs.[IsDuplicated] = 1 ");

                                // A detail is copied only when the surviving session has none yet,
                                // so it keeps at most one from this step.
                                sqlCommand.AppendLine(
                                @"INSERT INTO [SessionDetail] ([SessionId], [Comment])
SELECT gs.[SessionId], cd.[Comment]
FROM [SessionDetail] cd
INNER JOIN [Session] cs ON cs.[SessionId] = cd.[SessionId]
INNER JOIN [DuplicatedSession] ds ON cs.[SessionId] = ds.[CpsSessionId] 
INNER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId]
LEFT OUTER JOIN [SessionDetail] gd ON gd.[SessionId] = gs.[SessionId]
WHERE gs.[IsHeadRecord] = 1 AND cs.[IsHeadRecord] = 1 AND cs.[IsDuplicated] = 1 AND gd.[SessionId] IS NULL ");

                                // Move SessionReviewers to the surviving session, if it doesn't exist.
                                sqlCommand.AppendLine(
                                @"INSERT INTO [SessionReviewer] ([SessionId], [ReviewerSid], [TrusteeType])
SELECT gs.[SessionId], cr.[ReviewerSid], cr.[TrusteeType]
FROM [SessionReviewer] cr
INNER JOIN [Session] cs ON cs.[SessionId] = cr.[SessionId]
INNER JOIN [DuplicatedSession] ds ON cs.[SessionId] = ds.[CpsSessionId] 
INNER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
LEFT OUTER JOIN [SessionReviewer] gr ON gr.[SessionId] = gs.[SessionId] AND gr.[ReviewerSid] = cr.[ReviewerSid]
WHERE cs.[IsDuplicated] = 1 AND gr.[SessionId] IS NULL ");

                                // Update the AuditTrailEvent to point to the surviving SessionId
                                sqlCommand.AppendLine(
                                @"UPDATE [AuditTrailEvent]
SET [AuditTrailEvent].[SessionID] = ds.[AgentSessionId]
FROM [AuditTrailEvent]
INNER JOIN [DuplicatedSession] ds ON [AuditTrailEvent].[SessionId] = ds.[CpsSessionId]
INNER JOIN [Session] cs ON cs.[SessionId] = ds.[CpsSessionId] 
WHERE cs.[IsDuplicated] = 1 ");
                            }
                            #endregion

                            var updatingSessions = new Dictionary<Guid, string>();
                            #region Update signature and thumbprint since session metadata may change
                            // The hashes are read before the DuplicatedSession rows are deleted,
                            // because the SELECT finds the pairs through that table.
                            if (SqlInstance.Current.IntegrityCheckEnabled)
                            {
                                // The column order decides the hash input; the user fields come
                                // from the cps session because they are copied onto the surviving
                                // session in the same run.
                                var selectText =
                                @"SELECT [Session].[SessionId] ,  [Session].[Zone] ,  [Session].[MachineName] ,  [Session].[MachineAddress] ,  [Session].[MachinePrincipal] ,  [Session].[StartTime] ,  [Session].[TimeStampOffset] ,  cs.[UserName] ,  cs.[UnixName] ,  cs.[DisplayName] ,  cs.[IsAdUser] ,  cs.[AdUserSid] ,  cs.[Tty] ,  [Session].[ClientName] ,  [Session].[ClientAddress] ,  [Session].[SessionType] 
FROM [Session]
INNER JOIN [DuplicatedSession] ds ON [Session].[SessionId] = ds.[AgentSessionId]
INNER JOIN [Session] cs ON cs.[SessionId] = ds.[CpsSessionId] 
WHERE cs.[IsDuplicated] = 1 ";
                                using (SqlCommand selectCommand = CreateCommand(sqlConnection, selectText))
                                {
                                    selectCommand.Transaction = sqlTransaction;
                                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                                    {
                                        // Read all signing required fields and compute hash
                                        while (reader.Read())
                                        {
                                            var sessionId = reader.GetGuid(0);
                                            var metadata = new List<object>();

                                            for (var i = 0; i < reader.FieldCount; i++)
                                            {
                                                metadata.Add(reader[i]);
                                            }

                                            // If one agent session is paired with several
                                            // duplicates, the last row read wins.
                                            updatingSessions[sessionId] = SqlInstance.Current.ComputeHash(metadata.ToArray());
                                        }
                                    }
                                }
                            }
                            #endregion

                            {
                                // Delete the [DuplicatedSession] entries whose session has been marked as duplicated.
                                sqlCommand.AppendLine(
                                @"DELETE ds FROM [DuplicatedSession] ds
INNER JOIN [Session] cs ON ds.[CpsSessionId] = cs.[SessionId]
WHERE cs.[IsDuplicated] = 1 ");

                                // This runs the copy batch together with the first DELETE.
                                using (SqlCommand checkCommand = CreateCommand(sqlConnection, sqlCommand.ToString()))
                                {
                                    checkCommand.Transaction = sqlTransaction;
                                    SqlContext.Pipe.ExecuteAndSend(checkCommand);
                                }

                                // Delete the [DuplicatedSession] entries whose agent session is not stored in this database.
                                sqlCommand.AppendLine(
                                @"DELETE ds FROM [DuplicatedSession] ds
INNER JOIN [Session] cs ON ds.[CpsSessionId] = cs.[SessionId]
LEFT OUTER JOIN [Session] gs ON gs.[SessionId] = ds.[AgentSessionId] 
WHERE gs.[SessionId] IS NULL ");

                                using (SqlCommand checkCommand = CreateCommand(sqlConnection, sqlCommand.ToString()))
                                {
                                    checkCommand.Transaction = sqlTransaction;
                                    SqlContext.Pipe.ExecuteAndSend(checkCommand);
                                }
                            }

                            // The Thumbprint CASE is built in batches of at most 100 sessions, for
                            // example 250 sessions give batches of 100, 100 and 50.
                            while (updatingSessions.Count > 0)
                            {
                                // Reset thumbprint and signature when duplicated Sessions 
                                var updatedSessionIds = new List<Guid>();
                                var sessionIdStrings = new List<String>(); // String required for SQL 'in'

                                // Find top 100 SessionIds and Thumbprints where session record is updated
                                var thumbPrintBuilder = new StringBuilder();
                                foreach (var record in updatingSessions)
                                {
                                    // The ids and hashes are written into the SQL as text, not as
                                    // parameters.
                                    thumbPrintBuilder.AppendFormat(" WHEN SessionId='{0}' THEN '{1}' ", record.Key, record.Value);
                                    updatedSessionIds.Add(record.Key);
                                    sessionIdStrings.Add("'"+record.Key+"'");
                                    if (updatedSessionIds.Count >= 100)
                                        break;
                                }

                                // reset signature for these sessions
                                var updateHashAndSignature =
                                    string.Format(
                                        "UPDATE Session SET Signature = NULL, Thumbprint = CASE {0} END WHERE SessionID IN ({1})",
                                        thumbPrintBuilder,
                                        string.Join(",", sessionIdStrings.ToArray()));
                                using (var command = CreateCommand(sqlConnection, updateHashAndSignature))
                                {
                                    command.Transaction = sqlTransaction;
                                    SqlContext.Pipe.ExecuteAndSend(command);
                                }

                                // Remove the session from the list - we've updated their hash!
                                foreach (var sessionId in updatedSessionIds)
                                {
                                    updatingSessions.Remove(sessionId);
                                }
                            }

                            // Save the fixed or deleted SessionIds
                            newExcludedSessionIds = string.Join(",", fixedExcludedSessionsList.ToArray());

                            // Remove the fixed SessionIds from the [DuplicatedSession] table
                            DeleteSessionIds(newExcludedSessionIds, sqlConnection, sqlTransaction);

                            // Commit the transaction
                            sqlTransaction.Commit();
                        }
                        #endregion
                    }
                    catch
                    {
                        // A rollback that fails is only traced, so the first error is the one
                        // thrown again.
                        try
                        {
                            // rollback transaction if exception occurs
                            sqlTransaction.Rollback();
                        }
                        catch (Exception ex)
                        {
                            SqlTrace.Trace(sqlConnection, @"MarkDuplicatedSessions - Failed to rollback transaction. {0}", ex.Message);
                        }

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Input struct.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string SessionIds;

            [InputMapping(1)]
            public string ExcludeSessionIds;

            /// <summary>
            /// Constructor.
            /// </summary>
            public Input(string sessionIds, string excludeSessionIds)
            {
                SessionIds = sessionIds;
                ExcludeSessionIds = excludeSessionIds;
            }
        }

        /// <summary>
        /// Output struct.
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.NVarChar, -1)]
            public string NewExcludeSessionIds;
        }

        /// <summary>
        /// Variables enum.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionIds = 0,
            [Variable(Direction.Input)]
            ExcludeSessionIds = 1,
            [Variable(Direction.Output)]
            NewExcludeSessionIds = 2
        }
    }
}
