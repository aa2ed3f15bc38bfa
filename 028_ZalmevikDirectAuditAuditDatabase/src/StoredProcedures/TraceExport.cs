using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Export the given trace of the database as a XEvent/Trace table.
    /// </summary>
    public class TraceExport :
        AuditDatabaseStoredProcedure<TraceExport, TraceExport.Input, TraceExport.Output, TraceExport.Variables>
    {
        public struct Output { }
        /// <summary>Input values.</summary>
        public struct Input
        {
            /// <summary>See <see cref="Variables.TraceFile"/>.</summary>
            [InputMapping(0)] public string TraceFile;

            /// <summary>See <see cref="Variables.FromDateTime"/>.</summary>
            [InputMapping(1)] public DateTime FromDateTime;

            /// <summary>See <see cref="Variables.ToDateTime"/>.</summary>
            [InputMapping(2)] public DateTime ToDateTime;

            /// <summary>See <see cref="Variables.SessionLoginNames"/>.</summary>
            [InputMapping(3)] public string SessionLoginNames;

            /// <summary>See <see cref="Variables.HostNames"/>.</summary>
            [InputMapping(4)] public string HostNames;

            /// <summary>Constructor.</summary>
            public Input(string traceFile, DateTime fromDateTime,
                         DateTime toDateTime, string sessionLoginNames, string hostNames)
            {
                TraceFile = traceFile;
                FromDateTime = fromDateTime;
                ToDateTime = toDateTime;
                SessionLoginNames = sessionLoginNames;
                HostNames = hostNames;
            }
        }

        /// <summary>Variables.</summary>
        public enum Variables
        {
            /// <summary>TraceFile.</summary>
            [Variable(Direction.Input)] TraceFile = 0,

            /// <summary>FromDateTime.</summary>
            [Variable(Direction.Input)] FromDateTime = 1,

            /// <summary>ToDateTime.</summary>
            [Variable(Direction.Input)] ToDateTime = 2,

            /// <summary>SessionLoginNames.</summary>
            [Variable(Direction.Input)] SessionLoginNames = 3,

            /// <summary>HostNames.</summary>
            [Variable(Direction.Input)] HostNames,
        }

        /// <summary>
        /// Export the given trace of the database as a XEvent/Trace table.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="traceFile">The name of trace file.</param>
        /// <param name="fromDateTime">A DateTime object that represents the start of the trace time span.</param>
        /// <param name="toDateTime">A DateTime object that represenst the end of the trace time span.</param>
        /// <param name="sessionLoginNames">A filter of session login names as '|' delimited list.</param>
        /// <param name="hostNames">A filter of host names as '|' delimited list.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, NoExecuteAsOnRds = true, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string traceFile, DateTime fromDateTime,
                                           DateTime toDateTime, string sessionLoginNames, string hostNames)
        {
            // The version is checked before the host type is probed or any trace data is read.
            CheckVersion(clientVersion);

            // The host type is passed along so that one export call serves both the cloud-hosted
            // and the native layout.
            var resultIsAwsRdsSQLServer = IsAwsRdsSqlServer.ExecuteNonQuery(SqlHelper.ContextConnectionString);

            // Login names and host names arrive as '|' delimited lists, for example "sa|app" with
            // "hostA|hostB"; the time span runs from fromDateTime to toDateTime.
            SqlTrace.Export(traceFile, fromDateTime,
                            toDateTime, sessionLoginNames, hostNames, resultIsAwsRdsSQLServer.Result);
        }
    }
}
