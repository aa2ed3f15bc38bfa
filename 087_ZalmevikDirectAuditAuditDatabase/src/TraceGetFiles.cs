/*
 * Lists trace files by calling SqlTrace.GetTraceFiles after the version check; the method itself
 * returns nothing.
 */
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class TraceGetFiles : AuditDatabaseStoredProcedure<TraceGetFiles, TraceGetFiles.Input, TraceGetFiles.Output, TraceGetFiles.Variables>
    {
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);
            SqlTrace.GetTraceFiles();
        }

        public struct Output
        {
            /// <summary>
            /// The single output column is located through the TraceFile member of
            /// SqlTrace.TraceGetFilesResultset, not through a column of an audit table.
            /// </summary>
            [ColumnMapping(typeof(SqlTrace.TraceGetFilesResultset), (int) SqlTrace.TraceGetFilesResultset.TraceFile)]
            public string TraceFile;
        }

    }
}
