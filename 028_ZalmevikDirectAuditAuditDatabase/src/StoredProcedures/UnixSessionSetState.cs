/*
 * Moves one session from an expected state to a new state, clears its Signature and reports
 * through @Count how many rows changed; 0 tells the caller the session was not in FromState. When
 * a machine principal is given, the row must also belong to it. The SQL is chosen by whether the
 * principal is null, then the parameters are bound, the statement runs through the pipe, and the
 * output parameter is read back into count.
 */
using System;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionSetState :
        AuditDatabaseStoredProcedure<UnixSessionSetState, UnixSessionSetState.Input, UnixSessionSetState.Output, UnixSessionSetState.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId = 0,
            [Variable(Direction.Input)] FromState = 1,
            [Variable(Direction.Input)] ToState = 2,
            [Variable(Direction.Input)] MachinePrincipal = 3,
            [Variable(Direction.Output)]  Count = 4
        }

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
            [OutputMapping(4, SqlDbType.Int)]  public Int32 Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            Int16 fromState,
            Int16 toState,
            [SqlFacet(IsNullable = true)] SqlString machinePrincipal,
            out int count)
        {
            CheckVersion(clientVersion);

            // The FromState check makes this a compare-and-set: if the row's state has already
            // moved on, nothing changes and Count is 0. A null principal selects the text without
            // the MachinePrincipal clause, so a session on any machine can be changed.
            var sql = machinePrincipal.IsNull ?
                @" UPDATE
  [Session]  WITH (ROWLOCK) SET
  [Session].[State]  =  @ToState,  [Session].[Signature] = NULL
  WHERE
  [Session].[SessionId]  =  @SessionId
  AND
  [Session].[State]  =  @FromState
   
  SET
  @Count  =@@ROWCOUNT " :
                @" UPDATE
  [Session]  WITH (ROWLOCK) SET
  [Session].[State]  =  @ToState,  [Session].[Signature] = NULL
  WHERE
  [Session].[SessionId]  =  @SessionId
  AND
  [Session].[State]  =  @FromState 
  AND
  [Session].[MachinePrincipal]  =  @MachinePrincipal 
 
  SET
  @Count  =@@ROWCOUNT ";

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new[]
                    {
                        InputParameter(@"@SessionId", typeof (Guid), sessionId),
                        InputParameter(@"@FromState", typeof (SessionState), (SessionState) fromState),
                        InputParameter(@"@ToState", typeof (SessionState), (SessionState) toState),
                        InputParameter(@"@MachinePrincipal", typeof (System.String), machinePrincipal.IsNull ? null : machinePrincipal.Value),
                        OutputParameter(@"@Count", SqlDbType.Int, 0)
                    }
                    );
                SqlContext.Pipe.ExecuteAndSend(command);
                // Must be assigned before it is passed by ref below, and it is set only after the
                // command has run.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }
}
