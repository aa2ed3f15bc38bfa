/*
 * Lists the ids of sessions on one machine that share a given tty and are still Disconnected or
 * InProgress, leaving out one given session id. The two states are written into the query as
 * integer literals taken from SessionState. Tty, machine principal and excluded id are bound as
 * parameters. The rows go straight to the caller through the SQL pipe, so the method returns
 * nothing itself.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    ///     Given the tty and machine principal, returns the session Ids, which usually only apply to unix SSH.
    /// </summary>
    /// <remarks>
    ///     The collector should use this.
    /// </remarks>
    public class UnixSessionListByTty : AuditDatabaseStoredProcedure<UnixSessionListByTty, UnixSessionListByTty.Input, UnixSessionListByTty.Output, UnixSessionListByTty.Variables>
    {
        #region StoredProcedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, string tty, string machinePrincipal, Guid excludedSessionId)
        {
            CheckVersion(clientVersion);

            // A tty of '<Unknown>' never matches, so sessions without a known tty are not grouped
            // together. NOLOCK reads without waiting on writers, so rows that are still being
            // changed may be returned.
            string commandText = $@" SELECT   [Session].[SessionId]   FROM  [Session]  WITH(NOLOCK)  WHERE  [Session].[SessionId]  <>  @ExcludedSessionId  AND  [Session].[State]  IN (  {(int)SessionState.Disconnected}, {(int)SessionState.InProgress}  )  AND  [Session].[Tty]  =  @Tty  AND  [Session].[Tty]  <>  '<Unknown>'  AND  [Session].[MachinePrincipal]  =  @MachinePrincipal ";

            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@Tty", typeof(string), tty),
                    InputParameter("@MachinePrincipal", typeof(string), machinePrincipal),
                    InputParameter("@ExcludedSessionId", typeof(Guid), excludedSessionId),
                });

                // ExecuteAndSend returns the result set to the caller, so nothing is read back
                // here.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion StoredProcedure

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
            /// The single output field matches the one column the query selects.
            /// </summary>
            [ColumnMapping(typeof(Session), 5)]
            public Guid SessionId;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Tty = 0,

            [Variable(Direction.Input)]
            MachinePrincipal = 1,

            [Variable(Direction.Input)]
            ExcludedSessionId = 2,
        }
    }
}
