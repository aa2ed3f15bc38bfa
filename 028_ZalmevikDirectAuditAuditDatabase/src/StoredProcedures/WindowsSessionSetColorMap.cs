namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class does <see cref="WindowsSession.SetColorMap(Guid, byte[])"/>.
    /// </summary>
    public class WindowsSessionSetColorMap : AuditDatabaseStoredProcedure<WindowsSessionSetColorMap, WindowsSessionSetColorMap.Input, WindowsSessionSetColorMap.Output, WindowsSessionSetColorMap.Variables>
    {
        public struct Output { }
        /// <summary>
        /// This procedure sets color map for the session specified by identifier.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="colorMap">Color map</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, byte[] colorMap)
        {
            CheckVersion(clientVersion);

            // No row count is checked: an unknown session identifier updates nothing and the call
            // succeeds silently, unlike the Session-table procedures.
            const string commandText =
@" UPDATE  [WashSession] " +
@" SET  [WashSession].[ColorMap] " +
@" =  @ColorMap " +
@" WHERE  [WashSession].[SessionId] " +
@" =  @SessionId ";

            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new SqlParameter[]
                                                {
                                                    InputParameter("@SessionId", typeof(Guid), sessionId),
                                                    InputParameter("@ColorMap", typeof(byte[]), colorMap)
                                                });

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsSessionSetColorMap'
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session Id
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Color map
            /// </summary>
            [InputMapping((int)Variables.ColorMap)]
            public byte[] ColorMap;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="sessionId">Session Id</param>
            /// <param name="colorMap">Color map</param>
            public Input(Guid sessionId, byte[] colorMap)
            {
                this.SessionId = sessionId;
                this.ColorMap = colorMap;
            }
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsSessionSetColorMap'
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
            /// Color map
            /// </summary>
            [Variable(Direction.Input)]
            ColorMap,
            #endregion
        }
    } // End of class WindowsSessionSetColorMap
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
