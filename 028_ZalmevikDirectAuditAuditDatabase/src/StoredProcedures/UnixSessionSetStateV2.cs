/*
 * Moves a comma-separated list of Unix sessions from one state to another in a single UPDATE,
 * clears their Signature and reports the affected row count. Each id becomes a numbered parameter
 * inside IN: @SessionId0, @SessionId1 and so on. Rows that are not in FromState or are not of the
 * Unix type are left alone and are not counted. A null or empty list returns at once with count 0
 * and no database call.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionSetStateV2 :
        AuditDatabaseStoredProcedure<UnixSessionSetStateV2, UnixSessionSetStateV2.Input, UnixSessionSetStateV2.Output, UnixSessionSetStateV2.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionIds = 0,
            [Variable(Direction.Input)] FromState = 1,
            [Variable(Direction.Input)] ToState = 2,
            [Variable(Direction.Output)]  Count = 3
        }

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
            [OutputMapping(3, SqlDbType.Int)]  public Int32 Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            string sessionIds,
            Int16 fromState,
            Int16 toState,
            out int count)
            {
            CheckVersion(clientVersion);

            // No operation for nothing. In this case, we can't tell the caller any update is succesful.
            // So set the count to 0
            count = 0;
            if (String.IsNullOrEmpty(sessionIds))
            {
                return;
            }

            // For "g1,g2" this gives two ids and the names @SessionId0 and @SessionId1, so the
            // filter becomes IN ( @SessionId0 , @SessionId1 ).
            string[] ids = sessionIds.Split(new [] { "," }, StringSplitOptions.RemoveEmptyEntries);
            string[] names = new string[ids.Length];
            for (int i = 0; i < ids.Length; ++i)
            {
                names[i] = string.Format(@"@SessionId{0}", i);
            }

            // The session type is written into the text as its integer value. Count is taken from
            // @@ROWCOUNT right after the UPDATE, so it counts only sessions that matched both an
            // id and the state.
            string sql = string.Format(
                @" UPDATE
  [Session]  WITH (ROWLOCK) SET
  [Session].[State]  =  @ToState,  [Session].[Signature] = NULL
  WHERE
  [Session].[SessionId] IN ( {0} )
  AND
  [Session].[State]  =  @FromState AND [Session].[SessionType]  = {1} 
   
  SET
  @Count  =@@ROWCOUNT ",
                String.Join(@" , ", names), ((int)SessionType.Unix).ToString("D"));

            using (SqlCommand command = CreateCommand(sql))
            {
                for (int i = 0; i < ids.Length; ++i)
                {
                    // Bound in the same index order as the names above; a token that does not
                    // parse as a Guid makes new Guid throw, and nothing is updated.
                    command.Parameters.Add(InputParameter(String.Format(@"@SessionId{0}", i), typeof (Guid), new Guid(ids[i])));
                }

                command.Parameters.AddRange(
                    new[]
                    {
                        InputParameter(@"@FromState", typeof (SessionState), (SessionState) fromState),
                        InputParameter(@"@ToState", typeof (SessionState), (SessionState) toState),
                        OutputParameter(@"@Count", SqlDbType.Int, 0)
                    }
                    );
                SqlContext.Pipe.ExecuteAndSend(command);
                // Read after execution, once the output parameter holds the row count; for
                // example, three ids with two of them in FromState give 2.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }
}
