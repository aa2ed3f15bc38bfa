/*
 * Reports the current trace id and whether tracing is enabled, letting SqlTrace.GetStatus fill two
 * out parameters after the version check.
 */
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class TraceGetStatus : AuditDatabaseStoredProcedure<TraceGetStatus, TraceGetStatus.Input, TraceGetStatus.Output, TraceGetStatus.Variables>
    {
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int traceId, out bool enabled)
        {
            CheckVersion(clientVersion);
            // C# requires out parameters to be assigned before they are passed by ref, so both
            // start as 0 and false, which is also what the caller sees if GetStatus leaves them
            // unchanged.
            traceId = default(int);
            enabled = default(bool);
            SqlTrace.GetStatus(ref traceId, ref enabled);
        }

        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Int)]
            public int TraceId;
            [OutputMapping(1, System.Data.SqlDbType.Bit)]
            public bool Enabled;
        }

        public enum Variables
        {
            [Variable(Direction.Output)] TraceId,
            [Variable(Direction.Output)] Enabled
        }
    }
}
