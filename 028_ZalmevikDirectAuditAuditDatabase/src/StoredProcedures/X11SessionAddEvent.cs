namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.AuditDatabase.Tables;
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Add a X11 event
    /// </summary>
    public partial class X11SessionAddEvent : AuditDatabaseStoredProcedure<X11SessionAddEvent, X11SessionAddEvent.Input, X11SessionAddEvent.Output, X11SessionAddEvent.Variables>
    {
        #region StoredProcedure

        /// <summary>
        /// Executed as a CLR stored procedure
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="sequenceNumber">Event sequence number</param>
        /// <param name="systemTime">System time as 100-ns intervals since 1/1/1601 UTC</param>
        /// <param name="timeStamp">Time stamps in 100-ns intervals since the session began</param>
        /// <param name="eventType">Event type</param>
        /// <param name="pid">process ID</param>
        /// <param name="module">module name, if available</param>
        /// <param name="text">text of event</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, short eventType, int pid, string module, string text)
        {
            // Rejects callers whose version does not match before any work is done, so no row is
            // written for an incompatible client.
            CheckVersion(clientVersion);

            // The thumbprint covers every stored field of the event, so it must be computed from
            // the same values that are bound as parameters below.
            string thumbprint = SqlInstance.Current.ComputeHash(sessionId, sequenceNumber, systemTime, timeStamp, eventType, pid, module, text);

            int size;
            // The stored size starts from a fixed base that is larger when a thumbprint is present
            // (137 rather than 57).
            size = thumbprint == null ? 57 : 137;
            // Strings are counted at two bytes per character; for example, a 10-character text
            // with a thumbprint gives 137 + 20 = 157.
            size += text == null ? 0 : text.Length * 2;
            // A null module or text adds nothing to the size, and those columns are stored as
            // NULL.
            size += module == null ? 0 : module.Length * 2;

            // Only the computed integer size is formatted into the SQL text; every caller-supplied
            // value stays a parameter.
            string commandText = string.Format(@"INSERT INTO [X11Event] (
 [X11Event].[SessionId] ,
 [X11Event].[SequenceNumber] ,
 [X11Event].[SystemTime] ,
 [X11Event].[TimeStamp] ,
 [X11Event].[Event] ,
 [X11Event].[Pid] ,
 [X11Event].[Module] ,
 [X11Event].[Text] ,
 [X11Event].[Size],
 [X11Event].[Thumbprint]
) VALUES (
 @SessionId ,
 @SequenceNumber ,
 @SystemTime ,
 @TimeStamp ,
 @Event ,
 @Pid ,
 @Module ,
 @Text ,
 {0} ,
 @Thumbprint
);",
 size);

            // Only SQL errors are handled here; any other exception reaches the caller unchanged.
            try
            {
                // The context connection runs inside the caller's own connection and transaction,
                // so the insert commits or rolls back with the calling batch.
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    conn.Open();

                    using (SqlCommand cmd = CreateCommand(conn, commandText))
                    {
                        // Module and Text are given their column length limits (512 and unbounded)
                        // so that the parameter definitions match the X11Event table.
                        cmd.Parameters.AddRange(
                            SqlHelper.DefineReferenceTableColumn(
                            SqlHelper.DefineReferenceTableColumn(
                            new SqlParameter[]
                            { 
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@SequenceNumber", typeof(int), sequenceNumber),
                                InputParameter("@SystemTime", typeof(long), systemTime),
                                InputParameter("@TimeStamp", typeof(long), timeStamp),
                                InputParameter("@Event", typeof(short), eventType),
                                InputParameter("@Pid", typeof(int), pid),
                                InputParameter("@Module", typeof(string), module),
                                InputParameter("@Text", typeof(string), text),
                                InputParameter("@Thumbprint", typeof(string), thumbprint)
                            }, Variables.Module, MaxLengthConstraints.X11Event_Module)
                            , Variables.Text, MaxLengthConstraints.X11Event_Text));

                        // A duplicate or constraint-breaking insert raises a SqlException here,
                        // which is handled below.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Translates insert failures, such as a session with no record, into the
                // procedure's session-level error for an X11 session.
                HandleSessionOperationException(ex, sessionId, SessionType.X11);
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
            /// Event sequence number
            /// </summary>
            [InputMapping((int)Variables.SequenceNumber)]
            public int SequenceNumber;

            /// <summary>
            /// System time as 100-ns intervals since 1/1/1601 UTC
            /// </summary>
            [InputMapping((int)Variables.SystemTime)]
            public long SystemTime;

            /// <summary>
            /// Time stamps in 100-ns intervals since the session began
            /// </summary>
            [InputMapping((int)Variables.TimeStamp)]
            public long TimeStamp;

            /// <summary>
            /// Event type
            /// </summary>
            [InputMapping((int)Variables.Event)]
            public short Event;

            /// <summary>
            /// process ID
            /// </summary>
            [InputMapping((int)Variables.Pid)]
            public int Pid;

            /// <summary>
            /// module name, if available
            /// </summary>
            [InputMapping((int)Variables.Module)]
            public string Module;

            /// <summary>
            /// text of event
            /// </summary>
            [InputMapping((int)Variables.Text)]
            public string Text;

            /// <summary>
            /// Initializes the Input structure
            /// </summary>
            /// <param name="sessionId">Session Id</param>
            /// <param name="sequenceNumber">Event sequence number</param>
            /// <param name="systemTime">System time as 100-ns intervals since 1/1/1601 UTC</param>
            /// <param name="timeStamp">Time stamps in 100-ns intervals since the session began</param>
            /// <param name="eventType">Event type</param>
            /// <param name="pid">process ID</param>
            /// <param name="module">module name, if available</param>
            /// <param name="text">text of event</param>
            public Input(Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, short eventType, int pid, string module, string text)
            {
                this.SessionId = sessionId;
                this.SequenceNumber = sequenceNumber;
                this.SystemTime = systemTime;
                this.TimeStamp = timeStamp;
                this.Event = eventType;
                this.Pid = pid;
                this.Module = module;
                this.Text = text;
            }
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
            /// Event sequence number
            /// </summary>
            [Variable(Direction.Input)]
            SequenceNumber,
            /// <summary>
            /// System time as 100-ns intervals since 1/1/1601 UTC
            /// </summary>
            [Variable(Direction.Input)]
            SystemTime,
            /// <summary>
            /// Time stamps in 100-ns intervals since the session began
            /// </summary>
            [Variable(Direction.Input)]
            TimeStamp,
            /// <summary>
            /// Event type
            /// </summary>
            [Variable(Direction.Input)]
            Event,
            /// <summary>
            /// process ID
            /// </summary>
            [Variable(Direction.Input)]
            Pid,
            /// <summary>
            /// module name, if available
            /// </summary>
            [Variable(Direction.Input)]
            Module,
            /// <summary>
            /// text of event
            /// </summary>
            [Variable(Direction.Input)]
            Text
        }
        #endregion
    }
}
