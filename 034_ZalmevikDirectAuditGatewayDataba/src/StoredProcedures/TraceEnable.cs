/*
 * Turns on SQL tracing for callers allowed to manage tracing and passes a list of procedure names
 * to be left out of the trace. OutgoingAccountSet, which receives a password, is one of the three
 * entries. nameof ties each entry to its class name, so renaming a class keeps the list in step.
 */
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class TraceEnable : GatewayStoredProcedure<TraceEnable, TraceEnable.Input, TraceEnable.Output, TraceEnable.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            if (!CanManageTrace())
            {
                RaiseUnauthorizedException(
                    $"You have no permission to execute {nameof(TraceEnable)} stored procedure.");
            }

            var options = new SqlTrace.SqlTraceOptions
            {
                ExcludedObjectNames = new[]
                {
                    nameof(AuditStoreDatabaseSqlLoginAdd), nameof(OutgoingAccountSet), nameof(SqlLoginAdd),
                }
            };
            SqlTrace.Enable(options);
        }
    }
}
