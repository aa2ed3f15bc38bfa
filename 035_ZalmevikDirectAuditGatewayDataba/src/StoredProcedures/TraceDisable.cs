/*
 * Disables SQL tracing for this gateway system. After the client version check and a
 * trace-permission check, it looks up the system id over the in-process context connection and
 * passes it to SqlTrace.Disable. It takes no inputs and returns nothing, so its Input, Output and
 * Variables types are empty.
 */
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class TraceDisable : GatewayStoredProcedure<TraceDisable, TraceDisable.Input, TraceDisable.Output, TraceDisable.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Check permissions
            if (!CanManageTrace())
            {
                // Called with a message naming this procedure when CanManageTrace returns false.
                RaiseUnauthorizedException("You have no permission to execute TraceDisable stored procedure.");
            }

            // Get SystemId
            SystemIdGet.Output systemId = StoredProcedure<SystemIdGet, SystemIdGet.Input, SystemIdGet.Output, SystemIdGet.Variables>.ExecuteNonQuery("context connection=true", new SystemIdGet.Input());

            SqlTrace.Disable(systemId.SystemId);
        }
        public struct Input { }
        public struct Output { }
        public enum Variables { }
    }
}
