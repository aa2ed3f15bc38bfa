namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class does <see cref="WindowsSession.GetLastSequences(Guid, out int, out int)"/>.
    /// </summary>
    public class WindowsSessionGetLastSequences : AuditDatabaseStoredProcedure<WindowsSessionGetLastSequences, WindowsSessionGetLastSequences.Input, WindowsSessionGetLastSequences.Output, WindowsSessionGetLastSequences.Variables>
    {
        /// <summary>
        /// This procedure gets last sequence numbers for the Data and Event for the session specified by identifier.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="dataLastSequence">Session data last sequence number</param>
        /// <param name="eventLastSequence">Session event last sequence number</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out Int32 dataLastSequence, out Int32 eventLastSequence)
        {
            CheckVersion(clientVersion);

            // The data sequence is taken only among rows that share the session's highest
            // TimeStamp, not across all rows. For example, rows (TimeStamp 5, Seq 9) and
            // (TimeStamp 7, Seq 2) give 2. With no rows, @TimeStamp is 0 and the data result is 0
            // unless rows with TimeStamp 0 exist.
            const string commandText =
"DECLARE @TimeStamp BigInt\r\n" +
"SELECT @TimeStamp = ISNULL(MAX(  [WashData].[TimeStamp]  ), 0) FROM [WashData] " +
" WHERE [WashData].[SessionId] = @SessionId \r\n" +
"SELECT  @DataLastSequence = ISNULL(MAX(  [WashData].[SequenceNumber]  ), 0)" +
" FROM [WashData]" +
" WHERE [WashData].[SessionId] = @SessionId" +
" AND [WashData].[Timestamp] = @TimeStamp\r\n" +
"SELECT  @EventLastSequence  = ISNULL(MAX(  [WashEvent].[SequenceNumber]  ), 0) " +
" FROM  [WashEvent] " +
" WHERE  [WashEvent].[SessionId]  =  @SessionId ";

            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new SqlParameter[]
                                                {
                                                    InputParameter("@SessionId", typeof(Guid), sessionId),
                                                    OutputParameter("@DataLastSequence", SqlDbType.Int, 0),
                                                    OutputParameter("@EventLastSequence", SqlDbType.Int, 0)
                                                });

                SqlContext.Pipe.ExecuteAndSend(command);

                // Both outputs default to 0, the same value the query returns for a session with
                // no data or events.
                dataLastSequence = eventLastSequence = 0;
                SqlHelper.GetValue(command, Variables.DataLastSequence, ref dataLastSequence);
                SqlHelper.GetValue(command, Variables.EventLastSequence, ref eventLastSequence);
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsSessionGetLastSequences'
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session Id
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="sessionId">Session Id</param>
            public Input(Guid sessionId)
            {
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// Output parameters for the stored procedure 'WindowsSessionGetLastSequences'
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Session data last sequence number
            /// </summary>
            [OutputMapping((int)Variables.DataLastSequence, SqlDbType.Int)]
            public Int32 DataLastSequence;

            /// <summary>
            /// Session event last sequence number
            /// </summary>
            [OutputMapping((int)Variables.EventLastSequence, SqlDbType.Int)]
            public Int32 EventLastSequence;
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsSessionGetLastSequences'
        /// </summary>
        public enum Variables
        {
            #region Variables
            /// <summary>
            /// Session Id
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary>
            /// Session data last sequence number
            /// </summary>
            [Variable(Direction.Output)]
            DataLastSequence,

            /// <summary>
            /// Session event last sequence number
            /// </summary>
            [Variable(Direction.Output)]
            EventLastSequence,
            #endregion
        }
    } // End of class WindowsSessionGetLastSequences
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
