namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class sets the state for the session specified by identifier.
    /// </summary>
    public class WindowsSessionSetState : AuditDatabaseStoredProcedure<WindowsSessionSetState, WindowsSessionSetState.Input, WindowsSessionSetState.Output, WindowsSessionSetState.Variables>
    {
        public struct Output { }
        /// <summary>
        /// This procedure sets the state for the session specified by identifier.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="state">Session state</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, Int16 state)
        {
            CheckVersion(clientVersion);

            Int32 count = 0;

            // Every state change clears Signature in the same statement, so a signature never
            // stays attached to a row whose state has changed.
            const string commandText =
@" UPDATE  [Session] " +
@" SET  [Session].[State] " +
@" =  @State" +
@",  [Session].[Signature]" + @" = NULL" +
@"  WHERE  [Session].[SessionId] " +
@" =  @SessionId " +
@" SET  @Count  =@@ROWCOUNT ";

            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new[]
                                                {
                                                    InputParameter("@SessionId", typeof(Guid), sessionId),
                                                    InputParameter("@State", typeof(SessionState), (SessionState)state),
                                                    new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output }
                                                });

                SqlContext.Pipe.ExecuteAndSend(command);
                // The cast assumes @Count was set, which the batch always does after the UPDATE
                // completes.
                count = (Int32)command.Parameters["@Count"].Value;
            }

            // Raise error if there is no such session record.
            if (count == 0)
            {
                RaiseMissingSessionRecordException();
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsSessionSetState'
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session Id
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Session state
            /// </summary>
            [InputMapping((int)Variables.State)]
            public SessionState State;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="sessionId">Session Id</param>
            /// <param name="state">Session state</param>
            public Input(Guid sessionId, SessionState state)
            {
                this.SessionId = sessionId;
                this.State = state;
            }
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsSessionSetState'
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
            /// Session state
            /// </summary>
            [Variable(Direction.Input)]
            State,
            #endregion
        }
    } // End of class WindowsSessionSetState
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
