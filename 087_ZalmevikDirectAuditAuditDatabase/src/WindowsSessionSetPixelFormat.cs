/*
 * Writes a pixel format value onto a session's wash session row, as a SQL CLR stored procedure.
 * After the client version check, the short argument goes unchanged into one UPDATE keyed by
 * @SessionId. A session ID with no wash session row leaves the table unchanged and returns without
 * error, because the affected-row count is not read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionSetPixelFormat : AuditDatabaseStoredProcedure<WindowsSessionSetPixelFormat, WindowsSessionSetPixelFormat.Input, WindowsSessionSetPixelFormat.Output, WindowsSessionSetPixelFormat.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] PixelFormat
        }
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            [InputMapping(1)] public short PixelFormat;
            public Input(Guid sessionId, short pixelFormat)
            {
                SessionId = sessionId;
                PixelFormat = pixelFormat;
            }
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, short pixelFormat)
        {
            CheckVersion(clientVersion);
            string query = @" UPDATE " + T(WashSession.Table) + " SET " + F(WashSession.PixelFormat) + @" = " 
                + "@PixelFormat"
                + @" WHERE " + F(WashSession.SessionId) + " = @SessionId";
            using(SqlCommand command = CreateCommand(query))
            {
                // The value is passed with typeof(short), the same type as the Input.PixelFormat
                // field.
                command.Parameters.AddRange(new SqlParameter [] { InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@PixelFormat", typeof(short), pixelFormat) } );
                SqlContext.Pipe.ExecuteAndSend(command);   
            }
        }
    }

}
