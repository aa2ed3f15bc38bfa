/*
 * Counts the rows of the Session table that have a non-null SessionId and returns the number as an
 * int output. The count comes from a single SELECT into the Count output variable, which is read
 * back after the pipe has executed it.
 */
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    public class RecordCountGet : AuditDatabaseStoredProcedure<RecordCountGet, RecordCountGet.Input,
        RecordCountGet.Output, RecordCountGet.Variables> {
        public struct Output {
            // SessionCollector.estimate_size relies on this being an 'int', not a 'long'.
            // It uses an 'int' to hold the result without checking for overflow
            [OutputMapping(0, SqlDbType.Int)] public int Count;
        }

        /// <summary>
        ///     StoredProcedure Call
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int count) {
            CheckVersion(clientVersion);

            var sqlCommand =
                Build("SELECT", Variables.Count, "=", "COUNT(", Tables.Session.SessionId, ")", "FROM", typeof(Tables.Session));
            using (var sqlCmd = CreateCommand(sqlCommand)) {
                sqlCmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(sqlCmd);
                // Set before the ref call because the out parameter must hold a value when passed
                // by ref.
                count = 0;
                SqlHelper.GetValue(sqlCmd, Variables.Count, ref count);
            }
        }

        public enum Variables {
            [Variable(Direction.Output)]
            Count
        }
    }
}
