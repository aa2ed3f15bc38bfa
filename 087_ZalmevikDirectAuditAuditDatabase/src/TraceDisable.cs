/*
 * Turns SQL tracing off for the managementdb caller: the client version is checked first, then the
 * work is handed entirely to SqlTrace.Disable with no arguments or result.
 */
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class TraceDisable : AuditDatabaseStoredProcedure<TraceDisable, TraceDisable.Input, TraceDisable.Output, TraceDisable.Variables>
    {
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);
            SqlTrace.Disable();
        }
    }
}
