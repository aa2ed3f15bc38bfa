/*
 * Changes the state of a single session from an expected state to a new one, in the manner of a
 * compare-and-set, and returns how many rows changed. When a machine principal is supplied, the
 * update also requires that principal to match. Otherwise a row with that id qualifies whatever
 * its machine. The result comes back through the @Count output, which is read after the command
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionSetState : AuditDatabaseStoredProcedure<UnixSessionSetState, UnixSessionSetState.Input, UnixSessionSetState.Output, UnixSessionSetState.Variables>
    {
        #region StoredProcedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, short fromState, short toState, [SqlFacet(IsNullable = true)]SqlString machinePrincipal, out int count)
        {
            CheckVersion(clientVersion);

            // The State = @FromState check makes the change conditional: if the session is no
            // longer in fromState, nothing is updated and count comes back 0. @@ROWCOUNT is read
            // immediately after the UPDATE, before another statement can reset it.
            string commandText = machinePrincipal.IsNull ? @" UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[State]  =  @ToState  WHERE  [Session].[SessionId]  =  @SessionId  AND  [Session].[State]  =  @FromState    SET  @Count  =@@ROWCOUNT " : @" UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[State]  =  @ToState  WHERE  [Session].[SessionId]  =  @SessionId  AND  [Session].[State]  =  @FromState   AND  [Session].[MachinePrincipal]  =  @MachinePrincipal   SET  @Count  =@@ROWCOUNT ";

            using (var command = CreateCommand(commandText))
            {
                // fromState and toState arrive as short and are cast to SessionState with no range
                // check, so any short value is passed on. @MachinePrincipal is bound in both
                // cases, with null when none was given, although only the filtered query refers to
                // it.
                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@FromState", typeof(SessionState), (SessionState)fromState),
                    InputParameter("@ToState", typeof(SessionState), (SessionState)toState),
                    InputParameter("@MachinePrincipal", typeof(string), machinePrincipal.IsNull ? null : machinePrincipal.Value),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                });

                SqlContext.Pipe.ExecuteAndSend(command);
                // C# requires the out parameter to be assigned before it can be passed by ref to
                // GetValue.
                count = default(Int32);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
        #endregion StoredProcedure

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public SessionState FromState;

            [InputMapping(2)]
            public SessionState ToState;

            [InputMapping(3)]
            public string MachinePrincipal;

            public Input(Guid sessionId, SessionState fromState, SessionState toState, string machinePrincipal)
            {
                SessionId = sessionId;
                FromState = fromState;
                ToState = toState;
                MachinePrincipal = machinePrincipal;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Position 4 follows the four inputs and matches Variables.Count.
            /// </summary>
            [OutputMapping(4, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,

            [Variable(Direction.Input)]
            FromState = 1,

            [Variable(Direction.Input)]
            ToState = 2,

            [Variable(Direction.Input)]
            MachinePrincipal = 3,

            [Variable(Direction.Output)]
            Count = 4,
        }
    }
}
