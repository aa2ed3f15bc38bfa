using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    public class DiskUsageGet : AuditDatabaseStoredProcedure<DiskUsageGet, DiskUsageGet.Input,
        DiskUsageGet.Output, DiskUsageGet.Variables> {
        public struct Output {
            // 2200 Client size estimation relies on this being an 'int', not a 'long'.
            // It uses an 'int' to hold the result without checking for overflow
            [OutputMapping(0, System.Data.SqlDbType.Int)] public int Size;
        }

        /// <summary>
        ///     StoredProcedure Call
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int size) {
            CheckVersion(clientVersion);

            // sys.database_files.size is a count of 8 KB pages, not bytes, and the sum covers data
            // and log files alike; 1280 pages is 10 MB.
            var sqlCommand = Build("SELECT", Variables.Size, "=", "SUM(sys.database_files.size) FROM sys.database_files");
            using (var sqlCmd = CreateCommand(sqlCommand)) {
                sqlCmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(sqlCmd);
                // Size starts at 0 so the out parameter is assigned even when no value is read
                // back.
                size = 0;
                SqlHelper.GetValue(sqlCmd, Variables.Size, ref size);
            }
        }

        public enum Variables {
            [Variable(Direction.Output)]
            Size
        }
    }
}
