/*
 * Moves a list of sessions, given as comma-separated ids, from one expected state to a new state,
 * and returns how many rows changed. It is the inclusive counterpart of UnixSessionBulkSetState:
 * the ids select rows with IN instead of excluding them. Only one source state is accepted, and
 * there is no machine principal filter. Each id becomes its own numbered Guid parameter, and the
 * count is read from the @Count output after the command runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionSetStateV2 : AuditDatabaseStoredProcedure<UnixSessionSetStateV2, UnixSessionSetStateV2.Input, UnixSessionSetStateV2.Output, UnixSessionSetStateV2.Variables>
    {
        #region StoredProcedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, string sessionIds, short fromState, short toState, out int count)
        {
            CheckVersion(clientVersion);
            // count is set first so that a null or empty list returns 0 without building or
            // running a query.
            count = 0;

            if (string.IsNullOrEmpty(sessionIds))
            {
                return;
            }

            // Blank entries from doubled commas are dropped, so "x,,y" yields two items and the
            // parameters @SessionId0 and @SessionId1.
            var items = sessionIds.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            var parameterNames = new string[items.Length];
            for (var i = 0; i < items.Length; i++)
            {
                parameterNames[i] = $"@SessionId{i}";
            }

            // Listed rows whose state differs from fromState are skipped, so count can be lower
            // than the number of ids. A repeated id still updates its row only once.
            var commandText = $@" UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[State]  =  @ToState  WHERE  [Session].[SessionId] IN ( {string.Join(" , ", parameterNames)} )  AND  [Session].[State]  =  @FromState    SET  @Count  =@@ROWCOUNT ";
            using (var command = CreateCommand(commandText))
            {
                for (var i = 0; i < items.Length; i++)
                {
                    // new Guid throws on a malformed entry, before the command runs.
                    command.Parameters.Add(InputParameter($"@SessionId{i}", typeof(Guid), new Guid(items[i])));
                }

                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@FromState", typeof(SessionState), (SessionState)fromState),
                    InputParameter("@ToState", typeof(SessionState), (SessionState)toState),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                });

                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
       }
        #endregion

        public struct Input
        {
            [InputMapping(0)]
            public string SessionIds;

            [InputMapping(1)]
            public SessionState FromState;

            [InputMapping(2)]
            public SessionState ToState;

            public Input(string sessionIds, SessionState fromState, SessionState toState)
            {
                SessionIds = sessionIds;
                FromState = fromState;
                ToState = toState;
            }
        }

        public struct Output
        {
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionIds = 0,

            [Variable(Direction.Input)]
            FromState = 1,

            [Variable(Direction.Input)]
            ToState = 2,

            [Variable(Direction.Output)]
            Count = 3,
        }
    }
}
