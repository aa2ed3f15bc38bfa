/*
 * Three SQL CLR procedure classes each connect to a named server and database in the audit store
 * and return one NVARCHAR(128) ExecuteAs value. The first two run a query against
 * sys.extended_properties and take the first column of the first row. The third calls a stored
 * procedure named ExecuteAsServiceAccountGet in that database and reads its @ExecuteAs output
 * parameter. Each class gives its base type an enum of directed variables, an Input struct whose
 * fields map to the input variables, and an Output struct that maps the result. Only SqlException
 * is caught and handed to RaiseError, so any other exception leaves the method.
 */
using System;
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Marked obsolete; this class takes only a server and a database, and it passes null for the
    /// additional connection parameters when it builds the connection string.
    /// </summary>
    [Obsolete]
    public class AuditStoreExecuteAsServiceAccountGet : GatewayStoredProcedure<
        AuditStoreExecuteAsServiceAccountGet, AuditStoreExecuteAsServiceAccountGet.Input,
        AuditStoreExecuteAsServiceAccountGet.Output, AuditStoreExecuteAsServiceAccountGet.Variables>
    {
        /// <summary>
        /// Each member carries a direction, and the mapping attributes on the Input and Output
        /// fields below refer back to these members.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Output)]
            ExecuteAs,
        }

        public struct Input
        {
            [InputMapping(AuditStoreExecuteAsServiceAccountGet.Variables.ServerName)]
            public string ServerName;
            [InputMapping(AuditStoreExecuteAsServiceAccountGet.Variables.DatabaseName)]
            public string DatabaseName;

            public Input(string server, string database)
            {
                this.ServerName = server;
                this.DatabaseName = database;
            }
        }

        public struct Output
        {
            /// <summary>
            /// The 128-character NVarChar size matches the CONVERT(NVARCHAR(128), ...) in the
            /// query, so the value read fits the declared output.
            /// </summary>
            [OutputMapping(AuditStoreExecuteAsServiceAccountGet.Variables.ExecuteAs, SqlDbType.NVarChar, 128)]
            public string ExecuteAs;
        }

        /// <summary>
        /// Opens its own connection from a built connection string rather than the context
        /// connection, so the query runs in the named audit store database.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, out string executeAs)
        {
            // An out parameter must be assigned on every path, including the one where a
            // SqlException goes to RaiseError, so executeAs starts as null.
            executeAs = null;
            try
            {
                string connect = GetAuditStoreDatabaseConnectionString(server, database, null);
                using (SqlConnection conn = new SqlConnection(connect))
                {
                    conn.Open();
                    // The property name is a fixed literal formatted into the text, and the query
                    // filters on name alone, so any extended property with that name matches and
                    // ExecuteScalar takes the first row.
                    string statement = string.Format("SELECT CONVERT(NVARCHAR(128), value) FROM sys.extended_properties WHERE name = '{0}'", "Zalmevik.Database.StoredProcedures.ServiceAccount");
                    using (SqlCommand cmd = CreateCommand(conn, statement))
                    {
                        // ExecuteScalar returns null when no row matches, which leaves executeAs
                        // null for the caller.
                        executeAs = (string)cmd.ExecuteScalar();
                    }
                }
            }
            catch (SqlException ex)
            {
                // executeAs is still null here unless the failure came after the scalar was read.
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    /// Marked obsolete; this class runs the same query as the class above, but it forwards the
    /// caller's additional connection parameters to the connection-string builder instead of null.
    /// </summary>
    [Obsolete]
    public class AuditStoreExecuteAsServiceAccountGetV1 : GatewayStoredProcedure<
        AuditStoreExecuteAsServiceAccountGetV1, AuditStoreExecuteAsServiceAccountGetV1.Input,
        AuditStoreExecuteAsServiceAccountGetV1.Output, AuditStoreExecuteAsServiceAccountGetV1.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            /// <summary>
            /// An extra input, forwarded unchanged to GetAuditStoreDatabaseConnectionString.
            /// </summary>
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            ExecuteAs,
        }

        public struct Input
        {
            [InputMapping(AuditStoreExecuteAsServiceAccountGetV1.Variables.ServerName)]
            public string ServerName;
            [InputMapping(AuditStoreExecuteAsServiceAccountGetV1.Variables.DatabaseName)]
            public string DatabaseName;
            [InputMapping(AuditStoreExecuteAsServiceAccountGetV1.Variables.AdditionalConnectionParameters)]
            public string AdditionalConnectionParameters;

            public Input(string server, string database, string additionalConnectionParameters)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {
            [OutputMapping(AuditStoreExecuteAsServiceAccountGetV1.Variables.ExecuteAs, SqlDbType.NVarChar, 128)]
            public string ExecuteAs;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out string executeAs)
        {
            executeAs = null;
            try
            {
                string connect = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (SqlConnection conn = new SqlConnection(connect))
                {
                    conn.Open();
                    string statement = string.Format("SELECT CONVERT(NVARCHAR(128), value) FROM sys.extended_properties WHERE name = '{0}'", "Zalmevik.Database.StoredProcedures.ServiceAccount");
                    using (SqlCommand cmd = CreateCommand(conn, statement))
                    {
                        executeAs = (string)cmd.ExecuteScalar();
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    /// Not marked obsolete; this class gets the value from the audit store's own stored procedure
    /// instead of reading sys.extended_properties directly.
    /// </summary>
    public class AuditStoreExecuteAsServiceAccountGetV2 : GatewayStoredProcedure<
        AuditStoreExecuteAsServiceAccountGetV2, AuditStoreExecuteAsServiceAccountGetV2.Input,
        AuditStoreExecuteAsServiceAccountGetV2.Output, AuditStoreExecuteAsServiceAccountGetV2.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            ExecuteAs,
        }

        public struct Input
        {
            [InputMapping(AuditStoreExecuteAsServiceAccountGetV2.Variables.ServerName)]
            public string ServerName;
            [InputMapping(AuditStoreExecuteAsServiceAccountGetV2.Variables.DatabaseName)]
            public string DatabaseName;
            [InputMapping(AuditStoreExecuteAsServiceAccountGetV2.Variables.AdditionalConnectionParameters)]
            public string AdditionalConnectionParameters;

            public Input(string server, string database, string additionalConnectionParameters)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {
            [OutputMapping(AuditStoreExecuteAsServiceAccountGetV2.Variables.ExecuteAs, SqlDbType.NVarChar, 128)]
            public string ExecuteAs;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out string executeAs)
        {
            executeAs = null;
            try
            {
                string connect = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (SqlConnection conn = new SqlConnection(connect))
                {
                    conn.Open();
                    // The true flag goes with a procedure name here, where the query-based classes
                    // pass SQL text without it.
                    using (SqlCommand cmd = CreateCommand(conn, "ExecuteAsServiceAccountGet", true))
                    {
                        // The output parameter has the same NVarChar(128) shape as
                        // Output.ExecuteAs, and it must be added before ExecuteNonQuery so that
                        // the called procedure's value can come back.
                        SqlParameter parameter = new SqlParameter("@ExecuteAs", SqlDbType.NVarChar, 128);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);
                        cmd.ExecuteNonQuery();
                        // Copies the returned parameter through the ExecuteAs variable into
                        // executeAs, which had to be assigned first because it is passed by ref.
                        SqlHelper.GetValue(cmd, Variables.ExecuteAs, ref executeAs);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
