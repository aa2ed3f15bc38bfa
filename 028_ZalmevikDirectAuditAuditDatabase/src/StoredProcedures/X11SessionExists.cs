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
    /// Determine whether or not an X11 session exists
    /// </summary>
    public class X11SessionExists : AuditDatabaseStoredProcedure<X11SessionExists, X11SessionExists.Input, X11SessionExists.Output, X11SessionExists.Variables>
    {
        #region StoredProcedure

        /// <summary>
        /// Executed as a CLR stored procedure
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="exists">True, if the SessionId already exists, false otherwise</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out bool exists)
        {
            // Checks the client version before the database is touched.
            CheckVersion(clientVersion);

            // The session type is formatted in as a number, so a session id that belongs to a
            // Windows or Unix session reports false.
            string commandText = string.Format(@"IF EXISTS(SELECT 1 FROM [Session] WHERE [Session].[SessionId] = @SessionId AND [Session].[SessionType] = {0} ) 
 SET @Exists = 1
ELSE
 SET @Exists = 0 ",
 // {0}
 (byte)SessionType.X11);

            // @Exists is always set by the IF/ELSE, so the output parameter is never left NULL
            // after execution.
            using (SqlCommand cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    OutputParameter("@Exists", SqlDbType.Bit, 0)
                });

                // The command is run through the pipe so that the output parameter is filled in
                // the caller's context.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // The value is preset to false, so it stays false if reading the output parameter
                // leaves it untouched.
                exists = false;
                SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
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
            /// True, if the SessionId already exists, false otherwise
            /// </summary>
            [OutputMapping((int)Variables.Exists, SqlDbType.Bit)]
            public bool Exists;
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
            /// True, if the SessionId already exists, false otherwise
            /// </summary>
            [Variable(Direction.Output)]
            Exists,
        }
        #endregion
    }
}
