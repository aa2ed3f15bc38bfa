/*
 * Stores one trace file name by inserting a row into the Trace table over the context connection,
 * after the client version check. The nested Input and Variables types declare that single input
 * at position 0. On AWS RDS SQL Server, TraceGetFiles reads these rows back.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Add a trace file.
    /// </summary>
    public class TraceFileAdd :
        AuditDatabaseStoredProcedure<TraceFileAdd, TraceFileAdd.Input, TraceFileAdd.Output, TraceFileAdd.Variables>
    {
        public struct Output { }
        /// <summary>Input values.</summary>
        public struct Input
        {
            /// <summary>See <see cref="Variables.TraceFile"/>.</summary>
            [InputMapping(0)] public string TraceFile;

            /// <summary>Constructor.</summary>
            public Input(string traceFile)
            {
                TraceFile = traceFile;
            }
        }

        /// <summary>Variables.</summary>
        public enum Variables
        {
            /// <summary>TraceFile.</summary>
            [Variable(Direction.Input)] TraceFile = 0,
        }

        /// <summary>
        /// Add a trace file.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="traceFile">The name of trace file.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string traceFile)
        {
            CheckVersion(clientVersion);

            // string.Format gets no arguments here, so the text is used as written. The file name
            // is never spliced into the SQL; it is bound as @TraceFile below.
            string sqlString = string.Format(
@"INSERT INTO Trace (TraceFile) VALUES (@TraceFile)"
);

            using (var conn = new System.Data.SqlClient.SqlConnection(SqlHelper.ContextConnectionString))
            {
                conn.Open();
                using (var cmd = SqlHelper.CreateCommand(conn, sqlString))
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TraceFile", traceFile));
                    // ExecuteAndSend runs the INSERT and sends its outcome to the caller. An
                    // insert that fails raises here, inside the using blocks, so the connection is
                    // still disposed.
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }
        }
    }
}
