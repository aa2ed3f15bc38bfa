/*
 * Turns SQL tracing on for this gateway system after the same version and trace-permission checks
 * as TraceDisable, reading the system id through SystemIdGet on the context connection.
 */
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class TraceEnable : GatewayStoredProcedure<TraceEnable, TraceEnable.Input, TraceEnable.Output, TraceEnable.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Check permissions
            if (!CanManageTrace())
            {
                RaiseUnauthorizedException("You have no permission to execute TraceEnable stored procedure.");
            }

            // Get SystemId
            SystemIdGet.Output systemId = StoredProcedure<SystemIdGet, SystemIdGet.Input, SystemIdGet.Output, SystemIdGet.Variables>.ExecuteNonQuery("context connection=true", new SystemIdGet.Input());

            SqlTrace.SqlTraceOptions options = new SqlTrace.SqlTraceOptions();
            // The names come from typeof(...).Name, so each string follows its class name, for
            // example "SqlLoginAdd"; these three procedures are handed to SqlTrace.Enable as
            // excluded object names.
            options.ExcludedObjectNames = new string[] { typeof(AuditStoreDatabaseSqlLoginAdd).Name,
                typeof(OutgoingAccountSet).Name, typeof(SqlLoginAdd).Name };
            SqlTrace.Enable(options, systemId.SystemId);
        }
        public struct Input { }
        public struct Output { }
        public enum Variables { }
    }
}
