/*
 * Exports trace data for a date range, filtered by session login names and host names, through
 * SqlTrace.Export once the client version and trace permission are checked. Unlike the enable,
 * disable and file-list procedures, it does not look up the system id; the caller passes in the
 * trace file to read. Input and Variables describe the five arguments after clientVersion, in the
 * same order.
 */
using System;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class TraceExport : GatewayStoredProcedure<TraceExport, TraceExport.Input, TraceExport.Output, TraceExport.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string traceFile, System.DateTime fromDateTime,
            System.DateTime toDateTime, string sessionLoginNames, string hostNames)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Check permissions
            if (!CanManageTrace())
            {
                RaiseUnauthorizedException("You have no permission to execute TraceExport stored procedure.");
            }

            // Export trace
            SqlTrace.Export(traceFile, fromDateTime, toDateTime, sessionLoginNames, hostNames, false);
        }

        /// <summary>
        /// The input column list.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Represents the input param "TraceFile".
            /// </summary>
            [InputMapping(0)]
            public string TraceFile;

            /// <summary>
            /// Input indexes run from 0 to 4 in the order of the StoredProcedure arguments after
            /// clientVersion, so TraceFile is 0 and HostNames is 4. When adding a parameter, keep
            /// the method signature, these indexes and Variables in step.
            /// </summary>
            [InputMapping(1)]
            public DateTime FromDateTime;

            [InputMapping(2)]
            public DateTime ToDateTime;

            [InputMapping(3)]
            public string SessionLoginNames;

            [InputMapping(4)]
            public string HostNames;

            public Input(string traceFile, DateTime fromDateTime, DateTime toDateTime,
                string sessionLoginNames, string hostNames)
            {
                this.TraceFile = traceFile;
                this.FromDateTime = fromDateTime;
                this.ToDateTime = toDateTime;
                this.SessionLoginNames = sessionLoginNames;
                this.HostNames = hostNames;
            }
        }

        /// <summary>
        /// The input parameter keys.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Every entry is Direction.Input, and the names match the Input fields one for one;
            /// the procedure has no output values.
            /// </summary>
            [Variable(Direction.Input)]
            TraceFile,
            [Variable(Direction.Input)]
            FromDateTime,
            [Variable(Direction.Input)]
            ToDateTime,
            [Variable(Direction.Input)]
            SessionLoginNames,
            [Variable(Direction.Input)]
            HostNames
        }
        public struct Output { }
    }
}
