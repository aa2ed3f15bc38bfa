namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class updates the PixelFormat property in the record of table WashSession w.r.t. specified session.
    /// </summary>
    public class WindowsSessionSetPixelFormat : AuditDatabaseStoredProcedure<WindowsSessionSetPixelFormat, WindowsSessionSetPixelFormat.Input, WindowsSessionSetPixelFormat.Output, WindowsSessionSetPixelFormat.Variables>
    {
        public struct Output { }
        /// <summary>
        /// This procedure sets the pixel format value in the record of table WashSession w.r.t. specified session.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="pixelFormat">Pixel format</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, Int16 pixelFormat)
        {
            CheckVersion(clientVersion);

            // An unknown session identifier updates no row and raises no error.
            const string commandText =
@" UPDATE  [WashSession] " +
@" SET  [WashSession].[PixelFormat] " +
@" =  @PixelFormat " +
@" WHERE  [WashSession].[SessionId] " +
@" =  @SessionId ";

            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new SqlParameter[]
                                                {
                                                    InputParameter("@SessionId", typeof(Guid), sessionId),
                                                    InputParameter("@PixelFormat", typeof(Int16), pixelFormat)
                                                });

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsSessionSetPixelFormat'
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session Id
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Pixel format
            /// </summary>
            [InputMapping((int)Variables.PixelFormat)]
            public Int16 PixelFormat;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="sessionId">Session Id</param>
            /// <param name="pixelFormat">Pixel format</param>
            public Input(Guid sessionId, Int16 pixelFormat)
            {
                this.SessionId = sessionId;
                this.PixelFormat = pixelFormat;
            }
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsSessionSetPixelFormat'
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
            /// Pixel format
            /// </summary>
            [Variable(Direction.Input)]
            PixelFormat,
            #endregion
        }
    } // End of class WindowsSessionSetPixelFormat
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
