namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Security.Principal;

    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.AuditDatabase.Tables;
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Set state of all active sessions for a machine
    /// </summary>
    public class X11SessionBulkSetState : AuditDatabaseStoredProcedure<X11SessionBulkSetState, X11SessionBulkSetState.Input, X11SessionBulkSetState.Output, X11SessionBulkSetState.Variables>
    {
        #region StoredProcedure

        /// <summary>
        /// Executed as a CLR stored procedure
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="machinePrincipal">The machine name</param>
        /// <param name="excludedSessionIds">Sessions to exclude</param>
        /// <param name="fromStateA">From state A</param>
        /// <param name="fromStateB">From state B</param>
        /// <param name="toState">The state to set to</param>
        /// <param name="count">Number of sessions updated</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, [SqlFacet(IsNullable = true)]SqlString machinePrincipal, string excludedSessionIds, short fromStateA, short fromStateB, short toState, out int count)
        {
            // Checks the client version before anything else runs.
            CheckVersion(clientVersion);

            // The count starts at zero and is overwritten from the output parameter.
            count = 0;

            // With no exclusions this fragment is empty, and the WHERE clause becomes "... = X11
            // AND [State] IN (...)".
            string excludedSessions = string.Empty;
            string[] exSplits = new string[0];
            if (!string.IsNullOrEmpty(excludedSessionIds))
            {
                // Empty entries are dropped, so a value of only commas excludes nothing.
                exSplits = excludedSessionIds.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                string[] esessionIdParams = new string[exSplits.Length];
                for (int i = 0; i < exSplits.Length; ++i)
                {
                    esessionIdParams[i] = string.Format("@SessionId{0}", i);
                }

                // The exclusion fragment ends with AND, so it is added only when at least one id
                // exists; otherwise the WHERE clause would be malformed.
                if (esessionIdParams.Length > 0)
                {
                    excludedSessions = string.Format("[Session].[SessionId]  NOT IN ( {0} ) AND"
                        , string.Join(" , ", esessionIdParams));
                }
            }

            // A NULL machine principal updates matching X11 sessions on every machine; otherwise
            // only that machine's sessions are updated.
            string commandText = machinePrincipal.IsNull ? string.Format(@" UPDATE [Session] WITH (ROWLOCK) SET [Session].[State] = @ToState, [Session].[Signature] = NULL WHERE [Session].[SessionType] = {0} AND {1} [Session].[State] IN (@FromStateA, @FromStateB)   SET @Count = @@ROWCOUNT ",
 // {0}
 SessionType.X11.ToString("D"),
 // {1}
 excludedSessions) :
 string.Format(@" UPDATE [Session] WITH (ROWLOCK) SET [Session].[State] = @ToState, [Session].[Signature] = NULL WHERE [Session].[SessionType] = {0} AND {1} [Session].[State] IN (@FromStateA, @FromStateB) AND [Session].[MachinePrincipal] = @MachinePrincipal   SET @Count = @@ROWCOUNT ",
 // {0}
 SessionType.X11.ToString("D"),
 // {1}
 excludedSessions);

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // These parameter names must match the @SessionId{i} names built into the NOT IN
                // list above.
                for (int i = 0; i < exSplits.Length; ++i)
                {
                    // An id that is not a valid GUID throws here, before any update runs.
                    cmd.Parameters.Add(InputParameter(string.Format("@SessionId{0}", i), typeof(Guid), new Guid(exSplits[i])));
                }

                cmd.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@FromStateA", typeof(SessionState), (SessionState)fromStateA),
                    InputParameter("@FromStateB", typeof(SessionState), (SessionState)fromStateB),
                    InputParameter("@ToState", typeof(SessionState), (SessionState)toState),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                });

                // @MachinePrincipal is added only when the SQL text refers to it.
                if (!machinePrincipal.IsNull)
                {
                    cmd.Parameters.Add(InputParameter("@MachinePrincipal", typeof(string), machinePrincipal.Value));
                }

                // @@ROWCOUNT is read straight after the UPDATE, so @Count is the number of
                // sessions whose state changed.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                SqlHelper.GetValue(cmd, Variables.Count, ref count);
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
            /// The machine name
            /// </summary>
            [InputMapping((int)Variables.MachinePrincipal)]
            public string MachinePrincipal;

            /// <summary>
            /// Excluded session ids
            /// </summary>
            [InputMapping((int)Variables.ExcludedSessionIds)]
            public string ExcludedSessionIds;

            /// <summary>
            /// From state A
            /// </summary>
            [InputMapping((int)Variables.FromStateA)]
            public SessionState FromStateA;

            /// <summary>
            /// From state B
            /// </summary>
            [InputMapping((int)Variables.FromStateB)]
            public SessionState FromStateB;

            /// <summary>
            /// To state
            /// </summary>
            [InputMapping((int)Variables.ToState)]
            public SessionState ToState;

            /// <summary>
            /// Initializes the Input structure
            /// </summary>
            /// <param name="machinePrincipal">The machine name</param>
            /// <param name="excludedSessionIds">Sessions to exclude</param>
            /// <param name="fromStateA">From state A</param>
            /// <param name="fromStateB">From state B</param>
            /// <param name="toState">The state to set to</param>
            public Input(string machinePrincipal, string excludedSessionIds, SessionState fromStateA, SessionState fromStateB, SessionState toState)
            {
                this.MachinePrincipal = machinePrincipal;
                this.ExcludedSessionIds = excludedSessionIds;
                this.FromStateA = fromStateA;
                this.FromStateB = fromStateB;
                this.ToState = toState;
            }
        }

        /// <summary>
        /// Output from SP
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Number of sessions updated
            /// </summary>
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables to SP
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// The machine name
            /// </summary>
            [Variable(Direction.Input)]
            MachinePrincipal,

            /// <summary>
            /// Excluded session Ids
            /// </summary>
            [Variable(Direction.Input)]
            ExcludedSessionIds,

            /// <summary>
            /// From state A
            /// </summary>
            [Variable(Direction.Input)]
            FromStateA,

            /// <summary>
            /// From state B
            /// </summary>
            [Variable(Direction.Input)]
            FromStateB,

            /// <summary>
            /// To state
            /// </summary>
            [Variable(Direction.Input)]
            ToState,

            /// <summary>
            /// Number of sessions updated
            /// </summary>
            [Variable(Direction.Output)]
            Count,
        }
        #endregion
    }
}
