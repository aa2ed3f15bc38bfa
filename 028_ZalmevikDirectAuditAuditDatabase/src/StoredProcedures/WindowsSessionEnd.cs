namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class does <see cref="WindowsSession.End(Guid, DateTime)"/>.
    /// </summary>
    public class WindowsSessionEnd : AuditDatabaseStoredProcedure<WindowsSessionEnd, WindowsSessionEnd.Input, WindowsSessionEnd.Output, WindowsSessionEnd.Variables>
    {
        public struct Output { }
        /// <summary>
        /// This procedure ends a session by specified identifier for the specified sensor.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="endTime">Date of the session end</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, DateTime endTime)
        {
            CheckVersion(clientVersion);

            // Holds the number of rows the UPDATE touched, copied back through @Count.
            Int32 count = 0;

            // To invalidate the session record.
            string commandText =
                String.Format(
@" UPDATE  [Session] " +
@" SET  [Session].[EndTime]  =  @EndTime " +
@" ,  [Session].[State]  = {0}," +
@"  [Session].[Signature] = NULL" +
@" WHERE  [Session].[SessionId]  =  @SessionId " +
@" SET  @Count  =@@ROWCOUNT ",
                    SessionState.Completed.ToString("D"));

            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new SqlParameter[]
                                                {
                                                    InputParameter("@SessionId", typeof(Guid), sessionId),
                                                    InputParameter("@EndTime", typeof(DateTime), endTime),
                                                    new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output }
                                                });

                // @Count is an output parameter whose value is readable only after execution
                // finishes.
                SqlContext.Pipe.ExecuteAndSend(command);
                // @@ROWCOUNT is read right after the UPDATE in the same batch, so it is the
                // UPDATE's count; the cast assumes the batch always sets @Count, which it does
                // once the UPDATE completes.
                count = (Int32)command.Parameters["@Count"].Value;
            }

            // Raise error if there is no such session record.
            if (count == 0)
            {
                RaiseMissingSessionRecordException();
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsSessionEnd'
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session Id
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Date of the session end
            /// </summary>
            [InputMapping((int)Variables.EndTime)]
            public DateTime EndTime;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="sessionId">Session Id</param>
            /// <param name="endTime">Date of the session end</param>
            public Input(Guid sessionId, DateTime endTime)
            {
                this.SessionId = sessionId;
                this.EndTime = endTime;
            }
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsSessionEnd'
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
            /// Date of the session end
            /// </summary>
            [Variable(Direction.Input)]
            EndTime,
            #endregion
        }
    } // End of class WindowsSessionEnd
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
