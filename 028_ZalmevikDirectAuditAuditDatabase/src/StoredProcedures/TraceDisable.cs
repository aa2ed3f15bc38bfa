using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Disable tracing on the database.
    /// </summary>
    /// <remarks>
    /// Tracing: commands on the database will be written to trace
    ///          files that can be examined via the native database tools.
    /// </remarks>
    public class TraceDisable :
        AuditDatabaseStoredProcedure<TraceDisable, TraceDisable.Input, TraceDisable.Output, TraceDisable.Variables>
    {
        public struct Input { }
        public struct Output { }
        public enum Variables { }
        /// <summary>
        /// Disable tracing on the database.
        /// </summary>
        /// <remarks>
        /// Tracing: commands on the database will be written to trace
        ///          files that can be examined via the native database tools.
        /// </remarks>
        /// <param name="clientVersion">The client version.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, NoExecuteAsOnRds = true, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            // The version is checked before the database GUID is looked up, so a rejected client
            // never reaches the tracing calls.
            CheckVersion(clientVersion);

            // Tracing is keyed by this database's GUID, so only the trace belonging to this
            // database is switched off.
            var guid = DatabaseGuidGet.ExecuteNonQuery(SqlHelper.ContextConnectionString);
            SqlTrace.Disable(guid.Guid);
        }
    }
}
