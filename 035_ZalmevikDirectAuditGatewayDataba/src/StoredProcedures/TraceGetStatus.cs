/*
 * Reports the trace id and enabled flag for this gateway system. It fetches the system id through
 * SystemIdGet and lets SqlTrace.GetStatus fill both out parameters. Only the client version is
 * checked; unlike the other trace procedures, there is no CanManageTrace test.
 */
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class TraceGetStatus : GatewayStoredProcedure<TraceGetStatus, TraceGetStatus.Input, TraceGetStatus.Output, TraceGetStatus.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out int traceId, out bool enabled)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Get SystemId
            SystemIdGet.Output systemId = StoredProcedure<SystemIdGet, SystemIdGet.Input, SystemIdGet.Output, SystemIdGet.Variables>.ExecuteNonQuery("context connection=true", new SystemIdGet.Input());

            SqlTrace.GetStatus(out traceId, out enabled, systemId.SystemId);
        }

        public struct Output
        {
            /// <summary>
            /// Mapping indexes 0 and 1, with SqlDbType Int and Bit, line up with the traceId and
            /// enabled out parameters and with the two Direction.Output variables.
            /// </summary>
            [OutputMapping(0, System.Data.SqlDbType.Int)]
            public int TraceId;
            [OutputMapping(1, System.Data.SqlDbType.Bit)]
            public bool Enabled;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            TraceId,
            [Variable(Direction.Output)]
            Enabled
        }

        public struct Input { }
    }
}
