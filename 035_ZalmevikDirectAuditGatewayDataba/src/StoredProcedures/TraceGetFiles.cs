/*
 * Lists the trace files of this gateway system. After the version and trace-permission checks, it
 * fetches the system id over the context connection and calls SqlTrace.GetTraceFiles with it. The
 * method itself returns nothing; Output describes the single TraceFile column, mapped to column 0
 * of SqlTrace.TraceGetFilesResultset.
 */
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class TraceGetFiles : GatewayStoredProcedure<TraceGetFiles, TraceGetFiles.Input, TraceGetFiles.Output, TraceGetFiles.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Check permissions
            if (!CanManageTrace())
            {
                RaiseUnauthorizedException("You have no permission to execute TraceGetFiles stored procedure.");
            }

            // Get SystemId
            SystemIdGet.Output systemId = StoredProcedure<SystemIdGet, SystemIdGet.Input, SystemIdGet.Output, SystemIdGet.Variables>.ExecuteNonQuery("context connection=true", new SystemIdGet.Input());

            // List files
            SqlTrace.GetTraceFiles(systemId.SystemId);
        }

        /// <summary>
        /// The output column list.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Represents the output column "TraceFile".
            /// </summary>
            [ColumnMapping(typeof(Common.SqlClr.SqlTrace.TraceGetFilesResultset), 0)]
            public string TraceFile;
        }
        /// <summary>
        /// There are no inputs beyond clientVersion and no output parameters, so Input and
        /// Variables stay empty.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
