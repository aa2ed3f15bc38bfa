/*
 * Exports trace data from a trace file, filtered by a time window and by login and host names, by
 * passing the procedure's arguments unchanged to SqlTrace.Export after the version check. Input
 * and Variables declare the same five values in the same order as the procedure's parameters after
 * clientVersion.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class TraceExport : AuditDatabaseStoredProcedure<TraceExport, TraceExport.Input, TraceExport.Output, TraceExport.Variables>
    {
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string traceFile, DateTime fromDateTime, DateTime toDateTime, string sessionLoginNames, string hostNames )
        {
            CheckVersion(clientVersion);
            SqlTrace.Export(traceFile, fromDateTime, toDateTime, sessionLoginNames, hostNames);
        }

        public struct Input
        {
            /// <summary>
            /// Each InputMapping index equals the position of the same-named Variables member
            /// (TraceFile is 0, HostNames is 4), so reordering either list means renumbering the
            /// other.
            /// </summary>
            [InputMapping(0)]
            public string TraceFile;
            [InputMapping(1)]
            public DateTime FromDateTime;
            [InputMapping(2)]
            public DateTime ToDateTime;
            [InputMapping(3)]
            public string SessionLoginNames;
            [InputMapping(4)]
            public string HostNames;
            /// <summary>
            /// Lets a caller fill all five fields in one step, in parameter order.
            /// </summary>
            public Input(string traceFile, DateTime fromDateTime, DateTime toDateTime, string sessionLoginNames, string hostNames)
            {
                TraceFile = traceFile;
                FromDateTime = fromDateTime;
                ToDateTime = toDateTime;
                SessionLoginNames = sessionLoginNames;
                HostNames = hostNames;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)] TraceFile,
            [Variable(Direction.Input)] FromDateTime,
            [Variable(Direction.Input)] ToDateTime,
            [Variable(Direction.Input)] SessionLoginNames,
            [Variable(Direction.Input)] HostNames
        }
    }
}
