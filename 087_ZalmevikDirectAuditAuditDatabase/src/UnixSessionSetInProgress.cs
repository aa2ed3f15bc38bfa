/*
 * Reopens one session by overwriting its state with 0 and clearing its end time, but only when the
 * row is not already InProgress. The session id is the only bound parameter, while the InProgress
 * value is written into the query text from SessionState.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    ///     Sets the state of the given session to InProgress.
    /// </summary>
    /// <remarks>
    ///     EndTime will be set to null.
    /// </remarks>
    public partial class UnixSessionSetInProgress : AuditDatabaseStoredProcedure<UnixSessionSetInProgress, UnixSessionSetInProgress.Input, UnixSessionSetInProgress.Output, UnixSessionSetInProgress.Variables>
    {
        #region StoredProcedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            CheckVersion(clientVersion);

            // Because of the State <> filter, a repeat call on a row that is already InProgress
            // leaves the whole row untouched, EndTime included.
            string commandText =
                $"UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[State]  = 0 ,  [Session].[EndTime]  = NULL  WHERE  [Session].[SessionId]  =  @SessionId  AND  [Session].[State]  <> {(int)SessionState.InProgress}";

            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                });

                // No row count is returned, so a caller cannot tell from this call whether any row
                // changed.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        #endregion StoredProcedure

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,
        }
    }
}
