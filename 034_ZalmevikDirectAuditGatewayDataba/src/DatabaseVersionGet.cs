/*
 * Returns the version of the audit data store database as a result set rather than an output
 * parameter. It takes the name of the running assembly, has DatabaseVersion generate the SQL for
 * that name, and streams the resulting rows straight to the calling client.
 */
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

using System;
using System.Data.SqlClient;
using System.Security.Principal;

using System.Reflection;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    namespace StoredProcedures
    {
        /// <summary>
        /// Get the Audit Data Store database database version number
        /// </summary>
        /// <output>
        /// <para name="Version">The version number of the database</para>
        /// </output>
        public class DatabaseVersionGet : GatewayStoredProcedure<DatabaseVersionGet, DatabaseVersionGet.Input, DatabaseVersionGet.Output, DatabaseVersionGet.Variables>
        {
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure()
            {
                string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                string sql = DatabaseVersion.GenerateGetDatabaseVersionSql(assemblyName);
                using (SqlCommand command = CreateCommand(sql))
                {
                    // ExecuteAndSend pushes the rows directly through the SQL CLR pipe, so nothing
                    // is read back here. The Output struct only describes column 0 of that result
                    // set.
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }

            public struct Output
            {
                [ColumnMapping(typeof(DatabaseVersion.DatabaseVersionGetResultset), 0)]
                public string Version;
            }
            public struct Input { }
            public enum Variables { }
        }
    }
}
