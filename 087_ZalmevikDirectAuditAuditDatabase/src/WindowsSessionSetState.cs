/*
 * Changes a session's state, as a SQL CLR stored procedure that reports a missing session. It
 * checks the client version, updates the state of the session row keyed by @SessionId and captures
 * @@ROWCOUNT through an @Count output. It calls RaiseMissingSessionRecordException when no row
 * matched. The procedure takes the state as a short, while Input carries it as SessionState.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionSetState : AuditDatabaseStoredProcedure<WindowsSessionSetState, WindowsSessionSetState.Input, WindowsSessionSetState.Output, WindowsSessionSetState.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] State
        }
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            [InputMapping(1)] public SessionState State;
            public Input(Guid sessionId, SessionState state)
            {
                SessionId = sessionId;
                State = state;
            }
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, short state)
        {
            CheckVersion(clientVersion);
            int count = 0;
            // The SET on @@ROWCOUNT comes in the very next statement, so it counts only the rows
            // touched by this UPDATE.
            string query = @" UPDATE " + T(Session.Table) + " SET " + F(Session.State) + @" = " 
                + "@State"
                + @" WHERE " + F(Session.SessionId) + " = @SessionId "
                + @" SET @Count =@@ROWCOUNT ";
            using(SqlCommand command = CreateCommand(query))
            {
                // A C# cast to an enum does not check the value, so a short with no matching
                // SessionState member still reaches the UPDATE.
                command.Parameters.AddRange(new SqlParameter [] { InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@State", typeof(SessionState), (SessionState)state), 
                    new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output } } );
                SqlContext.Pipe.ExecuteAndSend(command);   
                count = (int)command.Parameters["@Count"].Value;
            }
            // Example: a call for a session ID that is not in the table gives a count of 0 and
            // ends in the missing-record call.
            if (count == 0)
            {
                RaiseMissingSessionRecordException();
            }
        }
    }
}
