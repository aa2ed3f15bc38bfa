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
    /// Retrieve the last data and event sequence numbers for the specified X11 session
    /// </summary>
    public class X11SessionGetLastSequences : AuditDatabaseStoredProcedure<X11SessionGetLastSequences, X11SessionGetLastSequences.Input, X11SessionGetLastSequences.Output, X11SessionGetLastSequences.Variables>
    {
        #region StoredProcedure

        /// <summary>
        /// Executed as a CLR stored procedure
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="dataSequence">Last sequence number seen in data packets for the session</param>
        /// <param name="eventSequence">Last sequence number seen in event packets for the session</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int dataSequence, out int eventSequence)
        {
            // Checks the client version before any data is read.
            CheckVersion(clientVersion);

            // ISNULL turns an empty result into -1, so a session with no rows yet reports -1 and
            // the next expected sequence is 0. NOLOCK reads may include rows from transactions
            // that have not committed.
            string commandText = @"SELECT @DataSequence = ISNULL(MAX([X11Data].[SequenceNumber]), -1) FROM [X11Data] WITH(NOLOCK) WHERE [X11Data].[SessionId] = @SessionId 
SELECT @EventSequence = ISNULL(MAX([X11Event].[SequenceNumber]), -1) FROM [X11Event] WITH(NOLOCK) WHERE [X11Event].[SessionId] = @SessionId";

            // Data and event sequences are tracked on separate tables and are returned
            // independently.
            using (SqlCommand cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    OutputParameter("@DataSequence", SqlDbType.Int, 0),
                    OutputParameter("@EventSequence", SqlDbType.Int, 0)
                });

                // Need to use a pipe to execute the statement
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Both values are preset to -1, matching the "no rows" value from the SQL.
                dataSequence = -1;
                eventSequence = -1;

                // The output parameters are read only after ExecuteAndSend has run the statement.
                SqlHelper.GetValue(cmd, Variables.DataSequence, ref dataSequence);
                SqlHelper.GetValue(cmd, Variables.EventSequence, ref eventSequence);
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
            /// Session Id
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Initializes the Input structure
            /// </summary>
            /// <param name="sessionId">Session Id</param>
            public Input(Guid sessionId)
            {
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// Output from SP
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Last sequence number seen in data packets for the session
            /// </summary>
            [OutputMapping((int)Variables.DataSequence, SqlDbType.Int)]
            public int DataSequence;

            /// <summary>
            /// Last sequence number seen in event packets for the session
            /// </summary>
            [OutputMapping((int)Variables.EventSequence, SqlDbType.Int)]
            public int EventSequence;
        }

        /// <summary>
        /// Variables to SP
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Session Id
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,
            /// <summary>
            /// Last sequence number seen in data packets for the session
            /// </summary>
            [Variable(Direction.Output)]
            DataSequence,
            /// <summary>
            /// Last sequence number seen in event packets for the session
            /// </summary>
            [Variable(Direction.Output)]
            EventSequence
        }
        #endregion
    }
}
