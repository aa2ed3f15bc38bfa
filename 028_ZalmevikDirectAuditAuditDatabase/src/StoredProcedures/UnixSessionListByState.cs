/*
 * Lists the ids of sessions that are in a given state for one machine principal, sending them to
 * the caller as a result set. The integer state is cast to SessionState before binding. The query
 * reads Session WITH(NOLOCK), so rows being written at the same time may be seen or missed.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionListByState :
        AuditDatabaseStoredProcedure<UnixSessionListByState, UnixSessionListByState.Input, UnixSessionListByState.Output,
            UnixSessionListByState.Variables>
    {
        #region Stored Procedure

        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Int32 state, string machinePrincipal)
        {
            CheckVersion(clientVersion);

            string sql = 
             " SELECT " +
             "  [Session].[SessionId]  " +
             " FROM  [Session]  WITH(NOLOCK) " +
             " WHERE  [Session].[State]  =  @State " +
             " AND  [Session].[MachinePrincipal]  =  @MachinePrincipal" +
             " ";

            using (SqlCommand command = CreateCommand(sql))
            {
                // An Int32-to-enum cast does not check its value, so a number with no named
                // SessionState member is still passed to InputParameter.
                command.Parameters.AddRange(
                    new[]
                        {
                            InputParameter("@State", typeof (SessionState), (SessionState) state),
                            InputParameter("@MachinePrincipal", typeof (string), machinePrincipal)
                        });

                // The result may hold zero, one or many SessionId rows; no match gives an empty
                // result set rather than an error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion

        #region Arguments

        /// <summary>
        /// State is declared as SessionState here while StoredProcedure takes an Int32, so the
        /// conversion happens inside the method.
        /// </summary>
        public struct Input
        {
            [Common.SqlClr.InputMapping(0)]
            public SessionState State;
            [Common.SqlClr.InputMapping(1)]
            public string MachinePrincipal;

            public Input(SessionState state, string machinePrincipal)
            {
                State = state;
                MachinePrincipal = machinePrincipal;
            }
        }

        public struct Output
        {
            [Common.SqlClr.ColumnMapping(typeof(Tables.Session), (int)Tables.Session.SessionId)]
            public Guid SessionId;
        }

        #endregion

        #region Variables

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            State,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            MachinePrincipal
        }

        #endregion
    }
}
