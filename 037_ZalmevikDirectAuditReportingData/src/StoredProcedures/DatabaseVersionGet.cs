/*
 * Returns the database version as a result set, not an output parameter. It takes the executing
 * assembly's name, asks DatabaseVersion for the matching SQL, and runs that SQL so its rows go
 * straight to the client through the SqlContext pipe. With no inputs and no variables, Output maps
 * Version to column 0 of DatabaseVersionGetResultset.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class DatabaseVersionGet : ReportingStoredProcedure<DatabaseVersionGet,
        DatabaseVersionGet.Input, DatabaseVersionGet.Output, DatabaseVersionGet.Variables>
    {
        public struct Input { }
        public enum Variables { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure()
        {
            // The name of the assembly running this code selects which version record the
            // generated SQL reads.
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            string sql = DatabaseVersion.GenerateGetDatabaseVersionSql(assemblyName);
            using (SqlCommand command = CreateCommand(sql))
            {
                // Results are sent straight to the client; nothing is read back here.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #pragma warning disable 0649
        // ReSharper disable MemberCanBePrivate.Global
        public struct Output { [ColumnMapping(typeof(DatabaseVersion.DatabaseVersionGetResultset), 0)]public string Version; }
        #pragma warning restore 0649
        // ReSharper restore MemberCanBePrivate.Global
    }
}
