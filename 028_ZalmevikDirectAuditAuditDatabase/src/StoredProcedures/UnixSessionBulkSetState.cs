/*
 * Moves Unix sessions that are in either of two given states into a target state, clears their
 * Signature and reports how many rows changed. It can limit the change to one machine principal
 * and can skip a comma-separated list of session ids. The SQL text is built first, with one
 * numbered parameter name per excluded id placed in a NOT IN filter. The command then gets
 * matching parameters in the same index order. The row count comes back through the @Count output
 * parameter, which is set from @@ROWCOUNT right after the UPDATE, and is copied into the out
 * argument.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Update the state of the Unix sessions that are not in the excluded list
    /// </summary>
    public class UnixSessionBulkSetState :
        AuditDatabaseStoredProcedure<UnixSessionBulkSetState, UnixSessionBulkSetState.Input,
            UnixSessionBulkSetState.Output, UnixSessionBulkSetState.Variables>
    {
        /// <summary>
        /// The number in each InputMapping or OutputMapping below matches the Variables member of
        /// the same name, and Count is the only output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] MachinePrincipal = 0,
            [Variable(Direction.Input)] ExcludedSessionIds = 1,
            [Variable(Direction.Input)] FromStateA = 2,
            [Variable(Direction.Input)] FromStateB = 3,
            [Variable(Direction.Input)] ToState = 4,
            [Variable(Direction.Output)]  Count = 5
        }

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

            public Input(string machinePrincipal, string excludedSessionIds, SessionState fromStateA,
                SessionState fromStateB, SessionState toState)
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
            [OutputMapping(5, SqlDbType.Int)] public Int32 Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            [SqlFacet(IsNullable = true)] SqlString machinePrincipal,
            string excludedSessionIds,
            Int16 fromStateA,
            Int16 fromStateB,
            Int16 toState,
            out int count)
        {
            CheckVersion(clientVersion);

            // Assigned here because C# requires count to be definitely assigned before it is
            // passed by ref at the end.
            count = 0;

            string idFilter = String.Empty;
            // Starts empty so that the parameter loop after the SQL adds nothing when no ids are
            // excluded.
            string[] ids = new string[0];
            if (!String.IsNullOrEmpty(excludedSessionIds))
            {
                // RemoveEmptyEntries drops blanks, so "a,,b" yields two ids and ",," yields none.
                ids = excludedSessionIds.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries);

                string[] names = new string[ids.Length];
                for (int i = 0; i < ids.Length; ++i)
                {
                    // Names are positional: index i here must match the parameter added for ids[i]
                    // below, so two ids give @SessionId0 and @SessionId1.
                    names[i] = String.Format(@"@SessionId{0}", i);
                }

                // Covers a string that held only commas: with zero names the filter would read NOT
                // IN ( ), which is not valid SQL, so the filter is left empty and no session is
                // excluded.
                if (names.Length > 0)
                {
                    // The trailing AND lets the fragment sit directly before the state condition;
                    // with two ids it becomes "[Session].[SessionId] NOT IN ( @SessionId0 ,
                    // @SessionId1 ) AND".
                    idFilter = String.Format(@"[Session].[SessionId]  NOT IN ( {0} ) AND", String.Join(@" , ", names));
                }
            }
            
            // A null principal picks the statement without the MachinePrincipal clause, which
            // updates matching Unix sessions on every machine; the session type is written into
            // the text as its integer value, not passed as a parameter.
            string sql = machinePrincipal.IsNull ?
                String.Format(
                @" UPDATE
  [Session]  WITH (ROWLOCK) SET
  [Session].[State]  =  @ToState,  [Session].[Signature] = NULL
  WHERE [Session].[SessionType]  = {0} AND  {1} 
  [Session].[State]  IN (@FromStateA, @FromStateB)
   
  SET
  @Count  =@@ROWCOUNT ", ((int)SessionType.Unix).ToString("D"), idFilter) :
            String.Format(
                @" UPDATE
  [Session]  WITH (ROWLOCK) SET
  [Session].[State]  =  @ToState,  [Session].[Signature] = NULL
  WHERE 
  [Session].[SessionType]  = {0} AND {1} 
  [Session].[State]  IN (@FromStateA, @FromStateB) 
  AND
  [Session].[MachinePrincipal]  =  @MachinePrincipal 
 
  SET
  @Count  =@@ROWCOUNT ", ((int)SessionType.Unix).ToString("D"), idFilter);

            using (SqlCommand command = CreateCommand(sql))
            {
                for (int i = 0; i < ids.Length; ++i)
                {
                    // Each id must parse as a Guid; a token that does not makes new Guid throw
                    // before the statement runs, so no row is updated.
                    command.Parameters.Add(InputParameter(String.Format(@"@SessionId{0}", i), typeof (Guid),
                        new Guid(ids[i])));
                }

                command.Parameters.AddRange(
                    new[]
                    {
                        InputParameter(@"@FromStateA", typeof (SessionState), (SessionState) fromStateA),
                        InputParameter(@"@FromStateB", typeof (SessionState), (SessionState) fromStateB),
                        InputParameter(@"@ToState", typeof (SessionState), (SessionState) toState),
                        OutputParameter(@"@Count", SqlDbType.Int, 0)
                    }
                    );
                // Added only when the chosen SQL names @MachinePrincipal, which keeps the
                // parameter list in step with the statement text.
                if (!machinePrincipal.IsNull)
                {
                    command.Parameters.Add(InputParameter(@"@MachinePrincipal", typeof (string), machinePrincipal.Value));
                }
                // The @Count output parameter is filled only when the command runs, so the read
                // below has to come after this call.
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }
}
