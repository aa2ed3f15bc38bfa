/*
 * Returns the version constant compiled into the assembly as a one-row, one-column result set
 * named Version, not through an output parameter. The Output field maps to column 0 of
 * DatabaseVersionGetResultset. The Variables enum is empty because no parameters are exchanged.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using static Zalmevik.DirectAudit.Common.SqlClr.DatabaseVersion;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseVersionGet : AuditDatabaseStoredProcedure<DatabaseVersionGet, DatabaseVersionGet.Input, DatabaseVersionGet.Output, DatabaseVersionGet.Variables>
    {
        public struct Input { }
        public enum Variables { }
        public struct Output
        {
            [ColumnMapping(typeof(DatabaseVersionGetResultset), 0)]
            public string Version;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector,managementdb,setup_user", DoNotRegister = true)]
        public static void StoredProcedure()
        {
            // The constant is placed in the SELECT as a string literal, so the client receives the
            // text of SqlHelper.EMBEDDED_DB_VERSION.
            string query =
                String.Format(@"SELECT '{0}' AS Version", SqlHelper.EMBEDDED_DB_VERSION);

            using (SqlCommand command = CreateCommand(query))
            {
                // ExecuteAndSend runs the query and sends its row straight to the calling client.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
