/*
 * Returns the names of the database's trace files by one of two paths. On AWS RDS SQL Server it
 * selects the TraceFile column from the Trace table, which TraceFileAdd fills, and streams those
 * rows. Otherwise it looks up the database GUID and lets SqlTrace.GetTraceFiles produce the list.
 * Output maps column 0 of SqlTrace.TraceGetFilesResultset.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Get the trace files for the database.
    /// </summary>
    public class TraceGetFiles :
        AuditDatabaseStoredProcedure<TraceGetFiles, TraceGetFiles.Input, TraceGetFiles.Output, TraceGetFiles.Variables>
    {
        public struct Input { }
        public enum Variables { }
        /// <summary>Output values.</summary>
        public struct Output
        {
            /// <summary>See <see cref="SqlTrace.TraceGetFilesResultset.TraceFile"/>.</summary>
            [ColumnMapping(typeof(SqlTrace.TraceGetFilesResultset), 0)] public string TraceFile;
        }

        /// <summary>
        /// Get the trace files for the database.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, NoExecuteAsOnRds = true, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The RDS check runs its own query before a branch is chosen. The Trace table is read
            // only when Result is true.
            if (IsAwsRdsSqlServer.ExecuteNonQuery(SqlHelper.ContextConnectionString).Result)
            {
                string sqlString = string.Format(
                    @"SELECT TraceFile FROM Trace"
                );

                using (var conn = new System.Data.SqlClient.SqlConnection(SqlHelper.ContextConnectionString))
                {
                    conn.Open();
                    using (var cmd = SqlHelper.CreateCommand(conn, sqlString))
                    {
                        SqlContext.Pipe.ExecuteAndSend(cmd);
                    }
                }
                // Returning here keeps the GUID path below from also running and sending a second
                // result set.
                return;
            }

            var guid = DatabaseGuidGet.ExecuteNonQuery(SqlHelper.ContextConnectionString);
            SqlTrace.GetTraceFiles(guid.Guid);
        }
    }
}
