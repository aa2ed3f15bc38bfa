/*
 * Turns off SQL tracing for callers allowed to manage tracing. CheckVersion runs first, then the
 * CanManageTrace check, and only then SqlTrace.Disable, so a refused caller leaves tracing
 * unchanged.
 */
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class TraceDisable : GatewayStoredProcedure<TraceDisable, TraceDisable.Input, TraceDisable.Output, TraceDisable.Variables>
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
                    $"You have no permission to execute {nameof(TraceDisable)} stored procedure.");
            }

            SqlTrace.Disable();
        }
    }
}
