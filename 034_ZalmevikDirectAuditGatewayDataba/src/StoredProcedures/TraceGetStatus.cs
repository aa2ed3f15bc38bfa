/*
 * Reports the current trace id and whether tracing is on, both filled directly by
 * SqlTrace.GetStatus. Unlike the enable, disable and file-list procedures, it makes no
 * CanManageTrace check, so any caller that passes the version check can read the status.
 */
using System.Data;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class TraceGetStatus : GatewayStoredProcedure<TraceGetStatus, TraceGetStatus.Input, TraceGetStatus.Output, TraceGetStatus.Variables>
    {
        public struct Output
        {
            [OutputMapping((int)Variables.TraceId, SqlDbType.Int)]
            public int TraceId;

            [OutputMapping((int)Variables.Enabled, SqlDbType.Bit)]
            public bool Enabled;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            TraceId,

            [Variable(Direction.Output)]
            Enabled
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out int traceId, out bool enabled)
        {
            CheckVersion(clientVersion);
            SqlTrace.GetStatus(out traceId, out enabled);
        }
    }
}
