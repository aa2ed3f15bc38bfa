namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class sets the name of the client that starts the session.
    /// </summary>
    public class WindowsSessionSetClientName : AuditDatabaseStoredProcedure<WindowsSessionSetClientName, WindowsSessionSetClientName.Input, WindowsSessionSetClientName.Output, WindowsSessionSetClientName.Variables>
    {
        public struct Output { }
        /// <summary>
        /// This procedure sets the name of the client that starts the session.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="clientName">Client name</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(String clientVersion, Guid sessionId, string clientName)
        {
            CheckVersion(clientVersion);

            // The thumbprint is recomputed with the new client name before the update, so the
            // stored Thumbprint matches the row after the change; it must be computed from the
            // same value written to ClientName.
            string Thumbprint = SessionDataIntegrityHelpers.RecomputeSessionThumbprint(sessionId, Tables.Session.ClientName, clientName);

            // ClientName and Thumbprint change in one UPDATE statement, so neither can be stored
            // without the other.
            string commandText =
@" UPDATE  [Session] " +
@" SET  [Session].[ClientName] " +
@" =  @ClientName" + @", " +
@"[Session].[Thumbprint]" + @" = @" + @"Thumbprint " +
@",  [Session].[Signature]" + @" = NULL " +
@" WHERE  [Session].[SessionId] " +
@" =  @SessionId ";

            using (var command = CreateCommand(commandText))
            {
                // The helper applies a size of 255 for the ClientName variable; the parameter
                // array order is kept as passed.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(new SqlParameter[]
                                                                                                   {
                                                                                                       InputParameter("@SessionId", typeof(Guid), sessionId),
                                                                                                       InputParameter("@ClientName", typeof(string), clientName),
                                                                                                       InputParameter("@Thumbprint", typeof(string), Thumbprint)
                                                                                                   }, Variables.ClientName, 255));

                // There is no row-count check here, so an unknown session identifier changes
                // nothing and raises no error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsSessionSetClientName'
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session Id
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Client name
            /// </summary>
            [InputMapping((int)Variables.ClientName)]
            public string ClientName;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="sessionId">Session Id</param>
            /// <param name="clientName">Client name</param>
            public Input(Guid sessionId, string clientName)
            {
                this.SessionId = sessionId;
                this.ClientName = clientName;
            }
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsSessionSetClientName'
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
            /// Client name
            /// </summary>
            [Variable(Direction.Input)]
            ClientName,
            #endregion
        }
    } // End of class WindowsSessionSetClientName
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
