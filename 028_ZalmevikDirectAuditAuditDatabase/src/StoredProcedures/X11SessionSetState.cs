namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.AuditDatabase.Tables;
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Set X11 session state
    /// </summary>
    public class X11SessionSetState : AuditDatabaseStoredProcedure<X11SessionSetState, X11SessionSetState.Input, X11SessionSetState.Output, X11SessionSetState.Variables>
    {
        #region StoredProcedure

        /// <summary>
        /// Executed as a CLR stored procedure
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="sessionIds">Session Ids to set state to</param>
        /// <param name="fromState">The state to set from</param>
        /// <param name="toState">The state to set</param>
        /// <param name="count">Number of rows updated</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, string sessionIds, short fromState, short toState, out int count)
        {
            // Checks the client version before anything else runs.
            CheckVersion(clientVersion);

            // The count is set before the early return, so an empty id list reports zero rows
            // updated.
            count = 0;

            // With no ids there is nothing to update, and the database is not touched.
            if (string.IsNullOrEmpty(sessionIds))
            {
                return;
            }

            // Empty entries such as "a,,b" or a trailing comma are dropped, but whitespace around
            // an id is kept and passed to the Guid constructor.
            string[] splits = sessionIds.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            string[] sessionIdParams = new string[splits.Length];
            for (int i = 0; i < splits.Length; ++i)
            {
                // Each id gets its own numbered parameter, @SessionId0, @SessionId1 and so on, so
                // that the IN list holds only parameter names.
                sessionIdParams[i] = string.Format("@SessionId{0}", i);
            }

            // Only rows that are still in fromState and are X11 sessions change, so a repeated
            // call updates nothing. Clearing Signature marks the row as changed since it was
            // signed.
            string commandText = string.Format(@" UPDATE [Session] WITH (ROWLOCK) SET [Session].[State] = @ToState, [Session].[Signature] = NULL WHERE [Session].[SessionId] IN ( {0} ) AND [Session].[State] = @FromState AND [Session].[SessionType] = {1}   SET @Count = @@ROWCOUNT ",
 // {0}
 string.Join(" , ", sessionIdParams),
 // {1}
 SessionType.X11.ToString("D"));

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                for (int i = 0; i < splits.Length; ++i)
                {
                    // An id that is not a valid GUID throws here, before any update runs.
                    cmd.Parameters.Add(InputParameter(sessionIdParams[i], typeof(Guid), new Guid(splits[i])));
                }

                cmd.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@FromState", typeof(SessionState), (SessionState)fromState),
                    InputParameter("@ToState", typeof(SessionState), (SessionState)toState),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                });

                // @@ROWCOUNT is captured straight after the UPDATE, so @Count holds the number of
                // matching sessions, not the number of ids supplied.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
        #endregion StoredProcedure

        #region Structs
        /// <summary>
        /// Input to SP
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session Ids
            /// </summary>
            [InputMapping((int)Variables.SessionIds)]
            public string SessionIds;

            /// <summary>
            /// From state
            /// </summary>
            [InputMapping((int)Variables.FromState)]
            public SessionState FromState;

            /// <summary>
            /// To state
            /// </summary>
            [InputMapping((int)Variables.ToState)]
            public SessionState ToState;

            /// <summary>
            /// Initializes the Input structure
            /// </summary>
            /// <param name="sessionIds">Session Ids</param>
            /// <param name="fromState">From state</param>
            /// <param name="toState">To state</param>
            public Input(string sessionIds, SessionState fromState, SessionState toState)
            {
                this.SessionIds = sessionIds;
                this.FromState = fromState;
                this.ToState = toState;
            }
        }

        /// <summary>
        /// Output from SP
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Number of rows updated
            /// </summary>
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables to SP
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Session Ids
            /// </summary>
            [Variable(Direction.Input)]
            SessionIds,

            /// <summary>
            /// From state
            /// </summary>
            [Variable(Direction.Input)]
            FromState,

            /// <summary>
            /// To State
            /// </summary>
            [Variable(Direction.Input)]
            ToState,

            /// <summary>
            /// Number of rows updated
            /// </summary>
            [Variable(Direction.Output)]
            Count,
        }
        #endregion
    }
}
