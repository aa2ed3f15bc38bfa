/*
 * Saves a color map byte array onto a session's wash session row, as a SQL CLR stored procedure.
 * After the version check it runs one UPDATE keyed by @SessionId, with the bytes passed as a
 * parameter, and sends it through the pipe. The row must already exist: no row count is checked,
 * so a missing session changes nothing and raises no error.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionSetColorMap : AuditDatabaseStoredProcedure<WindowsSessionSetColorMap, WindowsSessionSetColorMap.Input, WindowsSessionSetColorMap.Output, WindowsSessionSetColorMap.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] ColorMap
        }
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            [InputMapping(1)] public byte[] ColorMap;
            public Input(Guid sessionId, byte[] colorMap)
            {
                SessionId = sessionId;
                ColorMap = colorMap;
            }
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, byte[] colorMap)
        {
            CheckVersion(clientVersion);
            string query = @" UPDATE " + T(WashSession.Table) + " SET " + F(WashSession.ColorMap) + @" = " 
                + "@ColorMap"
                + @" WHERE " + F(WashSession.SessionId) + " = @SessionId";
            using(SqlCommand command = CreateCommand(query))
            {
                // The array goes in as one binary value, and its content is not inspected here.
                command.Parameters.AddRange(new SqlParameter [] { InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@ColorMap", typeof(byte[]), colorMap) } );
                SqlContext.Pipe.ExecuteAndSend(command);   
            }
        }
    }

}
