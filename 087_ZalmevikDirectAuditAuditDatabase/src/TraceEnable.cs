/*
 * Starts SQL tracing after the version check, with options naming one object to exclude.
 */
using System.Collections.Generic;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class TraceEnable : AuditDatabaseStoredProcedure<TraceEnable, TraceEnable.Input, TraceEnable.Output, TraceEnable.Variables>
    {
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);
            SqlTrace.SqlTraceOptions options = new SqlTrace.SqlTraceOptions();
            // Name yields the bare class name, SqlLoginAdd, without namespace; a string array
            // always implements IList<string>, so this as cast never returns null.
            options.ExcludedObjectNames = new[]{typeof (SqlLoginAdd).Name} as IList<string>;
            SqlTrace.Enable(options);
        }
    }
}
