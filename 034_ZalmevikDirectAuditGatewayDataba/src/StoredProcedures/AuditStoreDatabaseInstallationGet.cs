/*
 * Reads the installation name stored in an audit store database found by server and database name.
 * StoredProcedure builds a connection string from those two names and opens a connection to that
 * database. It then calls the database's DatabaseInstallationGet procedure, which sends the name
 * back through a 64-character NVarChar output parameter, and returns it through the out parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedures for Audit Store
    /// </summary>
    public class AuditStoreDatabaseInstallationGet : GatewayStoredProcedure<AuditStoreDatabaseInstallationGet, AuditStoreDatabaseInstallationGet.Input, AuditStoreDatabaseInstallationGet.Output, AuditStoreDatabaseInstallationGet.Variables>
    {
        /// <summary>
        /// Parameter
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store server
            /// </summary>
            [InputMapping((int)Variables.ServerName)]
            public string ServerName;

            /// <summary>
            /// Audit store database
            /// </summary>
            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;

            /// <summary>
            /// Input parameter.
            /// </summary>
            /// <param name="server"></param>
            /// <param name="database"></param>
            public Input(string server, string database)
            {
                ServerName = server;
                DatabaseName = database;
            }
        }

        /// <summary>
        /// Return attribute
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Installation Name in audit store database
            /// </summary>
            [OutputMapping((int)Variables.InstallationName, SqlDbType.NVarChar, 64)]
            public string InstallationName;
        }

        /// <summary>
        /// Local variables
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// The members cast to int are the mapping keys: ServerName is 0, DatabaseName 1 and
            /// InstallationName 2.
            /// </summary>
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Output)]
            InstallationName
        }

        /// <summary>
        /// Get Audit Store Database Installation name.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="installationName"></param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, out string installationName)
        {
            // Assigned before the try so the out parameter is set on every path; if the call fails
            // and RaiseError returns, the caller gets an empty string.
            installationName = String.Empty;
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // DatabaseInstallationGet takes no input here; server and database only pick
                    // the database to connect to.
                    using (SqlCommand command = CreateCommand(connection,
                        "DatabaseInstallationGet", true)
                    )
                    {
                        // SqlClient needs a size on a variable-length output parameter, and 64
                        // matches the OutputMapping on Output.InstallationName.
                        SqlParameter parameter = command.Parameters.Add(
                            new SqlParameter("@InstallationName", SqlDbType.NVarChar, 64));
                        parameter.Direction = ParameterDirection.Output;

                        command.ExecuteNonQuery();

                        // Copies the value of @InstallationName, set during ExecuteNonQuery, into
                        // installationName, with Variables.InstallationName as the key.
                        SqlHelper.GetValue(command,
                            Variables.InstallationName, ref installationName);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException reaches RaiseError; other exception types pass through as
                // thrown.
                RaiseError(ex);
            }
        }
    }
}
