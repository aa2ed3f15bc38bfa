/*
 * One SQL CLR stored procedure answers whether the caller may replay a given Windows session held
 * in a given audit database. It checks the client version first. It then returns, through the
 * allowed out parameter, whatever CanReplayAuditTrail decides for the session id and audit
 * database id. The frame-set procedures apply the same check before returning any frames.
 */
using System;
using System.Security;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionCheckReplayPermission : GatewayStoredProcedure<WindowsSessionCheckReplayPermission, WindowsSessionCheckReplayPermission.Input, WindowsSessionCheckReplayPermission.Output, WindowsSessionCheckReplayPermission.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]SessionId,
            [Variable(Direction.Input)]AuditDatabaseId,
        }

        [SqlProcedure(Name = "WindowsSessionCheckReplayPermission")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, Int32 auditDatabaseId, out bool allowed)
        {
            CheckVersion(clientVersion);
            // This method opens no connection of its own; the whole answer comes from
            // CanReplayAuditTrail.
            allowed = CanReplayAuditTrail(sessionId, auditDatabaseId);
        }
    }
}
