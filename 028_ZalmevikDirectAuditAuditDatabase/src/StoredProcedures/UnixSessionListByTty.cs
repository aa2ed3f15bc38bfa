/*
 * Returns the ids of sessions that share the given tty and machine principal, are in the
 * Disconnected or InProgress state, and are not the excluded session. The two state values and the
 * '<Unknown>' tty placeholder are written into the SQL text, while tty, principal and excluded id
 * are bound as parameters. The rows go straight back to the caller as a result set through the SQL
 * pipe, and nothing is returned in output parameters.
 */
using System;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionListByTty : AuditDatabaseStoredProcedure<UnixSessionListByTty, UnixSessionListByTty.Input,
        UnixSessionListByTty.Output, UnixSessionListByTty.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] Tty = 0,
            [Variable(Direction.Input)] MachinePrincipal = 1,
            [Variable(Direction.Input)] ExcludedSessionId = 2
        }

        public struct Input
        {
            [InputMapping(0)]
            public string Tty;

            [InputMapping(1)]
            public string MachinePrincipal;

            [InputMapping(2)]
            public Guid ExcludedSessionId;

            public Input(string tty, string machinePrincipal, Guid excludedSessionId)
            {
                Tty = tty;
                MachinePrincipal = machinePrincipal;
                ExcludedSessionId = excludedSessionId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// The single result column, SessionId, tied by its column mapping to the Session
            /// table.
            /// </summary>
            [ColumnMapping(typeof (Session), 5)] public Guid SessionId;
        }

        /// <summary>
        /// Get the list of active sessions that match Tty and MachinePrincipal, other than the excluded session.
        /// We call it to cleanup the session when reusing pts.
        /// </summary>
        /// <param name="machinePrincipal">machine principal</param>
        /// <param name="tty">tty</param>
        /// <param name="excludedSessionId">SessionId of the session switched to new TTY</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            string tty,
            string machinePrincipal,
            Guid excludedSessionId)
        {
            CheckVersion(clientVersion);

            // The states are formatted with "D" so that their integer values appear in the IN
            // list. Rows whose Tty is '<Unknown>' never match, so passing that string as tty
            // returns no rows. NOLOCK reads without waiting on other transactions' locks and can
            // see rows that are not yet committed.
            string sql = string.Format(
                @" SELECT
  [Session].[SessionId]
  FROM
  [Session]  WITH(NOLOCK)
  WHERE
  [Session].[SessionId]  <>  @ExcludedSessionId
  AND
  [Session].[State]  IN (
  {0}, {1}
  )
  AND
  [Session].[Tty]  =  @Tty
  AND
  [Session].[Tty]  <>  '{2}'
  AND
  [Session].[MachinePrincipal]  =  @MachinePrincipal ",
                ((int) SessionState.Disconnected).ToString("D"),
                ((int) SessionState.InProgress).ToString("D"),
                "<Unknown>");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange
                    (new[]
                    {
                        InputParameter("@Tty", typeof (string), tty),
                        InputParameter("@MachinePrincipal", typeof (string), machinePrincipal),
                        InputParameter("@ExcludedSessionId", typeof (Guid), excludedSessionId),
                    }
                    );
                // The caller receives the rows as a result set; an empty set means no other live
                // session on this machine holds this tty.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
