/*
 * Lists the ids of sessions that are in a given state and belong to a given machine principal,
 * sending them to the caller as a result set. The state arrives as an int and is cast to
 * SessionState for the parameter. Both filters are passed as parameters, and the Output struct
 * ties the single returned column to Session.SessionId.
 */
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionListByState :
        AuditDatabaseStoredProcedure<UnixSessionListByState, UnixSessionListByState.Input, UnixSessionListByState.Output, UnixSessionListByState.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security.Database", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Suppress due to CA302 failure. No fix is needed.")]
        public static void StoredProcedure(
            String clientVersion,
            int state,
            String machinePrincipal)
        {
            CheckVersion(clientVersion);

            // Both conditions are equality tests, so a NULL machine principal matches no rows
            // under the default ANSI_NULLS setting. No match gives an empty result set, not an
            // error. NOLOCK allows uncommitted rows to be listed.
            String sql =
                    " SELECT " +
                        "  [Session].[SessionId] " +
                        "  FROM " +
                        " [Session] " +
                        " WITH(NOLOCK) " +
                        " WHERE " +
                        " [Session].[State] " +
                        " = " +
                        " @State " +
                        " AND " +
                        " [Session].[MachinePrincipal] " +
                        " = " +
                        " @MachinePrincipal ";

            using (SqlCommand command = CreateCommand(sql))
            {
                // The cast from int to SessionState does no range check, so any int, including one
                // with no named member, reaches the query as it is.
                command.Parameters.AddRange(
                    new SqlParameter[]{
                        InputParameter("@" + Variables.State, typeof(SessionState), (SessionState)state),
                        InputParameter("@" + Variables.MachinePrincipal, typeof(string), machinePrincipal)
                    }
                    );

                // The selected session ids stream directly to the client; the method returns
                // nothing itself.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary></summary>
        public struct Input
        {
            /// <summary></summary>
            [InputMapping((Int32)Variables.State)]
            public SessionState State;

            /// <summary></summary>
            [InputMapping((Int32)Variables.MachinePrincipal)]
            public String MachinePrincipal;

            /// <summary></summary>
            public Input(
                SessionState state,
                string machinePrincipal)
            {
                State = state;
                MachinePrincipal = machinePrincipal;
            }
        }

        /// <summary></summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        public struct Output
        {
            /// <summary></summary>
            [ColumnMapping(typeof(Session), (Int32)Session.SessionId)]
            public Guid SessionId;
        }

        /// <summary></summary>
        public enum Variables
        {
            /// <summary></summary>
            [Variable(Direction.Input)]
            State,
            /// <summary></summary>
            [Variable(Direction.Input)]
            MachinePrincipal,
        }
    }
}
