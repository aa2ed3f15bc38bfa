using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Get the tracing status of the database.
    /// </summary>
    /// <remarks>
    /// Tracing: the database may write commands to trace
    ///          files that can be examined via the native database tools.
    /// </remarks>
    public class TraceGetStatus :
        AuditDatabaseStoredProcedure<TraceGetStatus, TraceGetStatus.Input, TraceGetStatus.Output,
            TraceGetStatus.Variables>
    {
        public struct Input { }
        /// <summary>Output values.</summary>
        public struct Output
        {
            /// <summary>See <see cref="Variables.TraceId"/>.</summary>
            [OutputMapping(0, SqlDbType.Int)] public int TraceId;

            /// <summary>See <see cref="Variables.Enabled"/>.</summary>
            [OutputMapping(1, SqlDbType.Bit)] public bool Enabled;
        }

        /// <summary>Variables.</summary>
        public enum Variables
        {
            /// <summary>TraceId.</summary>
            [Variable(Direction.Output)] TraceId = 0,

            /// <summary>Enabled.</summary>
            [Variable(Direction.Output)] Enabled = 1,
        }

        /// <summary>
        /// Get the tracing status of the database.
        /// </summary>
        /// <remarks>
        /// Tracing: the database may write commands to trace
        ///          files that can be examined via the native database tools.
        /// </remarks>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="traceId">The id of trace.</param>
        /// <param name="enabled">Whether trace is enabled.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, NoExecuteAsOnRds = true, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int traceId, out bool enabled)
        {
            // This check must come first; the out parameters are only assigned by the trace call
            // below, so a failed check leaves the caller with no status.
            CheckVersion(clientVersion);
            // The GUID picks out this database's trace among any others running on the same server
            // instance.
            var guid = DatabaseGuidGet.ExecuteNonQuery(SqlHelper.ContextConnectionString);
            // Both out values are filled here: traceId names the trace found for this GUID and
            // enabled reports whether it is running.
            SqlTrace.GetStatus(out traceId, out enabled, guid.Guid);
        }
    }
}
