/*
 * Returns the trace file list to callers allowed to manage tracing. It does this by calling
 * SqlTrace.GetTraceFiles after the version and permission checks, and a refused caller is stopped
 * before the list is read.
 */
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class TraceGetFiles : GatewayStoredProcedure<TraceGetFiles, TraceGetFiles.Input, TraceGetFiles.Output, TraceGetFiles.Variables>
    {
        public struct Output
        {
            /// <summary>
            /// Output maps its single field to column 0 of SqlTrace.TraceGetFilesResultset, so each
            /// result row carries one trace file entry.
            /// </summary>
            [ColumnMapping(typeof(SqlTrace.TraceGetFilesResultset), 0)]
            public string TraceFile;
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {

            CheckVersion(clientVersion);

            if (!CanManageTrace())
            {
                RaiseUnauthorizedException(
                    $"You have no permission to execute {nameof(TraceGetFiles)} stored procedure.");
            }

            SqlTrace.GetTraceFiles();
        }
    }
}
