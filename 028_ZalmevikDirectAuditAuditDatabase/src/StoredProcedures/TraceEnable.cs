/*
 * Starts a trace for the audit database. It reads the database GUID through DatabaseGuidGet,
 * enables SqlTrace with SqlLoginAdd's class name as the only excluded object name, then asks
 * IsAwsRdsSqlServer for its Result. Only when that Result is true and Enable returned a non-empty
 * file name is the name recorded through TraceFileAdd. All nested calls reuse the context
 * connection.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class TraceEnable : AuditDatabaseStoredProcedure<TraceEnable, TraceEnable.Input, TraceEnable.Output, TraceEnable.Variables>
    {
        public struct Input { }
        public struct Output { }
        public enum Variables { }
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid,
        NoExecuteAsOnRds = true, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            TraceEnable.CheckVersion(clientVersion);

            DatabaseGuidGet.Output result = DatabaseGuidGet.ExecuteNonQuery("context connection=true", default(DatabaseGuidGet.Input));

            SqlTrace.SqlTraceOptions options = new SqlTrace.SqlTraceOptions();
            options.ExcludedObjectNames = new string[] 
            {
                typeof(SqlLoginAdd).Name,
            };

            string fileName = SqlTrace.Enable(options, result.Guid);

            IsAwsRdsSqlServer.Output isRds = IsAwsRdsSqlServer.ExecuteNonQuery("context connection=true", default(IsAwsRdsSqlServer.Input));
            // A null or empty file name skips the TraceFileAdd call even when Result is true.
            if (isRds.Result && !string.IsNullOrEmpty(fileName))
            {
                TraceFileAdd.ExecuteNonQuery("context connection=true", new TraceFileAdd.Input(fileName));
            }

        }

    }
}
