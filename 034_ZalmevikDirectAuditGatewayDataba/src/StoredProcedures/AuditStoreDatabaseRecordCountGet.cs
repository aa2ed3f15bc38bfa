/*
 * Exposes a SQL CLR stored procedure that returns the @Count value written by the RecordCountGet
 * procedure on an audit store database identified by server and database name rather than by an
 * ID. After a version check, count is set to 0, a connection string is built from the two names,
 * and the command runs with one Int output parameter. AuditStoreDatabaseRecordCountGetById runs
 * the same RecordCountGet procedure; the only difference is that it locates the database by
 * databaseId.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get total records of audit store database.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public class AuditStoreDatabaseRecordCountGet : GatewayStoredProcedure<AuditStoreDatabaseRecordCountGet,
        AuditStoreDatabaseRecordCountGet.Input, AuditStoreDatabaseRecordCountGet.Output,
        AuditStoreDatabaseRecordCountGet.Variables>
    {
        /// <summary>
        /// Get audit store database records.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="server">Server name.</param>
        /// <param name="database">Database name.</param>
        /// <param name="count">Number of records.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public static void StoredProcedure(string clientVersion, string server, string database, out int count)
        {
            // The version check runs before count is set and before the connection string is
            // built; no permission check follows it.
            CheckVersion(clientVersion);

            // count must be definitely assigned before a normal return. Setting it before the try
            // covers the path where the catch block ends after RaiseError.
            count = 0;

            // Only SqlException is handed to RaiseError; any other exception type propagates to
            // the caller.
            try
            {
                // server and database are used only here, to build the connection string; neither
                // is passed to the command as a parameter.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, "RecordCountGet", true))
                    {
                        // @Count is an Int with Output direction and has no input value, so its
                        // value comes only from RecordCountGet.
                        SqlParameter parameter = new SqlParameter("@Count", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);

                        // The output parameter is populated only after execution, so the read
                        // below must follow this call.
                        cmd.ExecuteNonQuery();
                        // Variables.Count and the command are passed to SqlHelper.GetValue, which
                        // receives count by ref so it can set the caller's out value.
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Stored procedure input.
        /// </summary>
        public struct Input
        {
            /// <summary>Server name.</summary>
            [InputMapping(0)]
            public string ServerName;

            /// <summary>Database name.</summary>
            [InputMapping(1)]
            public string DatabaseName;

            /// <summary>
            /// ServerName is InputMapping 0 and DatabaseName is InputMapping 1, matching server and
            /// database after clientVersion. Output.Count takes index 2, matching count as the
            /// third parameter.
            /// </summary>
            public Input(string server, string database)
            {
                ServerName = server;
                DatabaseName = database;
            }
        }

        /// <summary>
        /// Stored procedure output.
        /// </summary>
        public struct Output
        {
            /// <summary>Number of records.</summary>
            [OutputMapping(2, SqlDbType.Int)]
            [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
            public int Count;
        }

        /// <summary>
        /// Stored procedure variable.
        /// </summary>
        public enum Variables
        {
            /// <summary>Server name.</summary>
            [Variable(Direction.Input)]
            ServerName,

            /// <summary>Database name.</summary>
            [Variable(Direction.Input)]
            DatabaseName,

            /// <summary>Number of records.</summary>
            [Variable(Direction.Output)]
            Count,
        };
    }
}
