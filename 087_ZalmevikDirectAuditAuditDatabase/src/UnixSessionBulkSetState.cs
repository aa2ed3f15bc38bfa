/*
 * Moves every session whose state is one of two given states into a new state, except sessions
 * whose ids are in a comma-separated exclusion list, and reports how many rows changed. The stored
 * procedure splits the list and builds one numbered Guid parameter per id. It then picks a query
 * with or without a machine principal filter, runs it through the SQL pipe and reads the row count
 * back. Input, Output and Variables describe the same procedure arguments by position, so their
 * numbers must stay in step with each other and with the method signature.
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
    /// <summary>
    ///     Used to clear out old sessions.
    /// </summary>
    public class UnixSessionBulkSetState : AuditDatabaseStoredProcedure<UnixSessionBulkSetState, UnixSessionBulkSetState.Input, UnixSessionBulkSetState.Output, UnixSessionBulkSetState.Variables>
    {
        #region StoredProcedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, [SqlFacet(IsNullable = true)] SqlString machinePrincipal, string excludedSessionIds, short fromStateA, short fromStateB, short toState, out int count)
        {
            CheckVersion(clientVersion);
            // count is set before the early return so the out parameter always has a value, which
            // is 0 when no query runs.
            count = 0;

            // A null or empty exclusion list ends the call with no update at all, rather than
            // updating every session.
            if (string.IsNullOrEmpty(excludedSessionIds))
            {
                return;
            }

            // RemoveEmptyEntries drops blanks from doubled or trailing commas, so "a,,b" gives two
            // items and the parameter numbers stay contiguous.
            var items = excludedSessionIds.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            var parameterNames = new string[items.Length];
            for (var i = 0; i < items.Length; i++)
            {
                // For two ids this yields @SessionId0 and @SessionId1, which the query joins as
                // "NOT IN ( @SessionId0 , @SessionId1 )"; the same names are bound to values
                // below.
                parameterNames[i] = $"@SessionId{i}";
            }

            // Without a machine principal the update spans the sessions of every machine; with
            // one, only that machine's rows change. SET @Count = @@ROWCOUNT follows the UPDATE
            // directly because any later statement would reset @@ROWCOUNT.
            string commandText =
                machinePrincipal.IsNull
                    ? $@" UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[State]  =  @ToState  WHERE  [Session].[SessionId]  NOT IN ( {string.Join(" , ", parameterNames)} ) AND  [Session].[State]  IN (@FromStateA, @FromStateB)    SET  @Count  =@@ROWCOUNT "
                    : $@" UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[State]  =  @ToState  WHERE  [Session].[SessionId]  NOT IN ( {string.Join(" , ", parameterNames)} ) AND  [Session].[State]  IN (@FromStateA, @FromStateB)   AND  [Session].[MachinePrincipal]  =  @MachinePrincipal   SET  @Count  =@@ROWCOUNT ";

            using (var command = CreateCommand(commandText))
            {
                for (var i = 0; i < items.Length; i++)
                {
                    // Each entry is parsed with new Guid, so a malformed id throws before the
                    // command runs and no row is changed.
                    command.Parameters.Add(InputParameter($"@SessionId{i}", typeof(Guid), new Guid(items[i])));
                }

                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@FromStateA", typeof(SessionState), (SessionState)fromStateA),
                    InputParameter("@FromStateB", typeof(SessionState), (SessionState)fromStateB),
                    InputParameter("@ToState", typeof(SessionState), (SessionState)toState),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                });
                // @MachinePrincipal is bound only when a principal was given, which is the only
                // branch whose query text names it.
                if (!machinePrincipal.IsNull)
                {
                    command.Parameters.Add(InputParameter("@MachinePrincipal", typeof(string), machinePrincipal.Value));
                }
               
                SqlContext.Pipe.ExecuteAndSend(command);
                // Variables.Count names the output value that fills count once the command has
                // run.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
        #endregion StoredProcedure

        public struct Input
        {
            [InputMapping(0)]
            public string MachinePrincipal;

            [InputMapping(1)]
            public string ExcludedSessionIds;

            [InputMapping(2)]
            public SessionState FromStateA;

            [InputMapping(3)]
            public SessionState FromStateB;

            [InputMapping(4)]
            public SessionState ToState;

            public Input(string machinePrincipal, string excludedSessionIds, SessionState fromStateA, SessionState fromStateB, SessionState toState)
            {
                MachinePrincipal = machinePrincipal;
                ExcludedSessionIds = excludedSessionIds;
                FromStateA = fromStateA;
                FromStateB = fromStateB;
                ToState = toState;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Position 5 follows the five inputs and matches Variables.Count.
            /// </summary>
            [OutputMapping(5, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            MachinePrincipal = 0,

            [Variable(Direction.Input)]
            ExcludedSessionIds = 1,

            [Variable(Direction.Input)]
            FromStateA = 2,

            [Variable(Direction.Input)]
            FromStateB = 3,

            [Variable(Direction.Input)]
            ToState = 4,

            [Variable(Direction.Output)]
            Count = 5,
        }
    }
}
