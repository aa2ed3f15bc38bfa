/*
 * Marks a session as finished, as a SQL CLR stored procedure that stamps the session's end time
 * and sets its state to Completed in one UPDATE. After checking the client version it runs the
 * update. It reads how many rows were touched through an @Count output parameter and calls
 * RaiseMissingSessionRecordException when that count is zero.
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
    public class WindowsSessionEnd : AuditDatabaseStoredProcedure<WindowsSessionEnd, WindowsSessionEnd.Input, WindowsSessionEnd.Output, WindowsSessionEnd.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] EndTime
        }
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public DateTime EndTime;
            public Input(Guid sessionId, DateTime endTime)
            {
                SessionId = sessionId;
                EndTime = endTime;
            }
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, DateTime endTime)
        {
            CheckVersion(clientVersion);
            int count = 0;
            // The {0:D} format writes Completed's numeric value into the SQL text as a literal, so
            // the state needs no parameter. The trailing SET must come straight after the UPDATE
            // because @@ROWCOUNT reports only the statement just before it; any statement placed
            // between them would change @Count.
            string query = @" UPDATE " + T(Session.Table) + @" SET " + F(Session.EndTime) + " = @EndTime" 
                + ", " + F(Session.State) + String.Format(" = {0:D} ", SessionState.Completed)
                + @" WHERE " + F(Session.SessionId) + " = @SessionId "
                + @" SET @Count =@@ROWCOUNT ";
            using(SqlCommand command = CreateCommand(query))
            {
                command.Parameters.AddRange(new SqlParameter [] { InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@EndTime", typeof(DateTime), endTime),
                    new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output } } );
                SqlContext.Pipe.ExecuteAndSend(command);   
                count = (int)command.Parameters["@Count"].Value;
            }
            // Example: an unknown session ID matches no row, so @Count comes back 0 and the
            // missing-record call runs after the command has been disposed.
            if (count == 0)
            {
                RaiseMissingSessionRecordException();
            }
        }
    }

}
