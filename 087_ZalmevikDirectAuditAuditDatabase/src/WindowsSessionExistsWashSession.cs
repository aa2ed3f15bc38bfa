/*
 * Tells whether a wash session row exists for a session ID, as a SQL CLR stored procedure with a
 * bit output. After the version check it runs an IF EXISTS batch that sets @Exists to 1 or 0. It
 * executes the batch through the pipe and copies the result into the out argument. Only the
 * WashSession table is consulted.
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
    public class WindowsSessionExistsWashSession : AuditDatabaseStoredProcedure<WindowsSessionExistsWashSession,WindowsSessionExistsWashSession.Input, WindowsSessionExistsWashSession.Output, WindowsSessionExistsWashSession.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Output)] Exists
        }
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }
        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)] public bool Exists;
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out bool exists)
        {
            CheckVersion(clientVersion);
            string query = @" IF EXISTS(SELECT 1 FROM " + T(WashSession.Table) + @" WHERE " + F(WashSession.SessionId) + " = @SessionId "
                + @") SET @Exists = 1 ELSE SET @Exists = 0 ";
            using(SqlCommand command = CreateCommand(query))
            {
                command.Parameters.AddRange(new SqlParameter [] { InputParameter("@SessionId", typeof(Guid), sessionId),
                    OutputParameter("@Exists", SqlDbType.Bit, 0) } );
                SqlContext.Pipe.ExecuteAndSend(command);
                // The out argument gets false first so that it holds a value before GetValue reads
                // the parameter.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }
    }
}
