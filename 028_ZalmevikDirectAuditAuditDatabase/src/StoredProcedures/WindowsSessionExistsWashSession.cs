namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class does <see cref="WindowsSession.ExistsWashSession(Guid, out bool)"/>.
    /// </summary>
    public class WindowsSessionExistsWashSession : AuditDatabaseStoredProcedure<WindowsSessionExistsWashSession, WindowsSessionExistsWashSession.Input, WindowsSessionExistsWashSession.Output, WindowsSessionExistsWashSession.Variables>
    {
        /// <summary>
        /// This procedure checks whether the session specified by identifier exists in 'WashSession' table.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="exists">Indicates that the session with specified identifier exists in 'WashSession' table</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out bool exists)
        {
            // Every procedure validates the client API version first, so a caller on an
            // unsupported version fails before any table is touched.
            CheckVersion(clientVersion);

            // The query always assigns @Exists, to 1 or 0, so the output bit is never left NULL
            // whether or not a row matches.
            const string commandText =
@" IF EXISTS(SELECT 1 FROM  [WashSession]  WHERE  [WashSession].[SessionId]  =  @SessionId  ) " +
@" SET  @Exists  =  1  ELSE " +
@" SET  @Exists  =  0 ";

            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new SqlParameter[]
                                                {
                                                    InputParameter("@SessionId", typeof(Guid), sessionId),
                                                    OutputParameter("@Exists", SqlDbType.Bit, 0)
                                                });

                // ExecuteAndSend runs the command on the context connection; output parameter
                // values can only be read after it returns.
                SqlContext.Pipe.ExecuteAndSend(command);

                // The out parameter is set to false before the read, so the method returns false
                // if the helper leaves the reference unchanged.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsSessionExistsWashSession'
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
        /// Output parameters for the stored procedure 'WindowsSessionExistsWashSession'
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Indicates that the session with specified identifier exists in 'WashSession' table
            /// </summary>
            [OutputMapping((int)Variables.Exists, SqlDbType.Bit)]
            public bool Exists;
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsSessionExistsWashSession'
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
            /// Indicates that the session with specified identifier exists in 'WashSession' table
            /// </summary>
            [Variable(Direction.Output)]
            Exists,
            #endregion
        }
    } // End of class WindowsSessionExistsWashSession
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
