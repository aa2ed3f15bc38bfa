/*
 * Reports through an out bool whether a Session row with the given id exists. The SQL sets a Bit
 * output parameter to 1 or 0, and the value is read back after execution.
 */
using Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionExists : AuditDatabaseStoredProcedure<WindowsSessionExists, WindowsSessionExists.Input, WindowsSessionExists.Output, WindowsSessionExists.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            out bool exists
        )
        {
            CheckVersion(clientVersion);
            // IF EXISTS stops at the first match, so duplicate session ids still produce 1, and no
            // match produces 0.
            var query = " IF EXISTS(SELECT 1 FROM  [Session]  WHERE  [Session].[SessionId]  =  @SessionId  )  SET  @Exists  =  1  ELSE  SET  @Exists  =  0 ";
            using (var command = CreateCommand(query))
            {
                // @Exists is an output Bit with initial value 0, which the query overwrites on
                // every path.
                command.Parameters.AddRange(
                    new SqlParameter[]
                    {
                        InputParameter("@SessionId", typeof(Guid), sessionId),
                        OutputParameter("@Exists", System.Data.SqlDbType.Bit, 0),
                    }
                );
                SqlContext.Pipe.ExecuteAndSend(command);
                // The out parameter has to be assigned before it can be passed by ref, so it
                // starts at false before GetValue fills it.
                exists = default(bool);
                // Reads @Exists back through the Variables.Exists member after execution has
                // completed.
                command.GetValue(Variables.Exists, ref exists);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public Boolean Exists;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Output)]
            Exists,
        }
    }
}
