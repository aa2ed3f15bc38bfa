/*
 * Stores the client name of an existing session, as a SQL CLR stored procedure. After the version
 * check it runs a single UPDATE on the session table, keyed by @SessionId, with both values passed
 * as parameters. No affected-row count is read, so an unknown session ID updates nothing and the
 * call still returns normally.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionSetClientName : AuditDatabaseStoredProcedure<WindowsSessionSetClientName, WindowsSessionSetClientName.Input, WindowsSessionSetClientName.Output, WindowsSessionSetClientName.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] ClientName
        }
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            [InputMapping(1)] public string ClientName;
            public Input(Guid sessionId, string clientName)
            {
                SessionId = sessionId;
                ClientName = clientName;
            }
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string clientName)
        {
            CheckVersion(clientVersion);
            string query = @" UPDATE " + T(Session.Table) + " SET " + F(Session.ClientName) + @" = " 
                + "@ClientName"
                + @" WHERE " + F(Session.SessionId) + " = @SessionId";
            using(SqlCommand command = CreateCommand(query))
            {
                // SqlHelper.DefineReferenceTableColumn receives the parameter array together with
                // Variables.ClientName and 255, the same figure as
                // MaxLengthConstraints.Session_ClientName. Its result is what gets added to the
                // command.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(new SqlParameter [] { InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@ClientName", typeof(string), clientName) }, Variables.ClientName, 255) );
                SqlContext.Pipe.ExecuteAndSend(command);   
            }
        }
    }

}
