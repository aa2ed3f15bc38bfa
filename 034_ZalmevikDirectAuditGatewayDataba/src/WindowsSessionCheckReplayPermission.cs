/*
 * Tells a client whether it may replay a given Windows session stored in a given audit database.
 * After the client version check, it passes the session id and database id to CanReplayAuditTrail
 * and returns that result in an output flag. It does this instead of raising an error, as the
 * replay procedures do when the same check fails.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    namespace StoredProcedures
    {
        public class WindowsSessionCheckReplayPermission : GatewayStoredProcedure<WindowsSessionCheckReplayPermission, WindowsSessionCheckReplayPermission.Input, WindowsSessionCheckReplayPermission.Output, WindowsSessionCheckReplayPermission.Variables>
        {
            [SqlProcedure(Name = "WindowsSessionCheckReplayPermission")]
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, out bool allowed)
            {
                CheckVersion(clientVersion);
                // No audit store connection is made here. The whole answer comes from
                // CanReplayAuditTrail.
                allowed = CanReplayAuditTrail(sessionId, auditDatabaseId);
            }

            public struct Input
            {
                [InputMapping(0)]
                public Guid SessionId;

                [InputMapping(1)]
                public int AuditDatabaseId;

                public Input(Guid sessionId, int auditDatabaseId)
                {
                    SessionId = sessionId;
                    AuditDatabaseId = auditDatabaseId;
                }
            }
            public enum Variables
            {
                [Variable(Direction.Input)]
                SessionId,

                [Variable(Direction.Input)]
                AuditDatabaseId
            }
        }
    }
}
