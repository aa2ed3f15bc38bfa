using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Add an account to audit store database.
    /// </summary>
    public class AuditStoreDatabaseAccountAdd : GatewayStoredProcedure<AuditStoreDatabaseAccountAdd, AuditStoreDatabaseAccountAdd.Input, AuditStoreDatabaseAccountAdd.Output, AuditStoreDatabaseAccountAdd.Variables>
    {
        /// <summary>
        /// Add an account to audit store database.
        /// </summary>
        /// <param name="clientVersion">client version</param>
        /// <param name="databaseId">Auidt store database id</param>
        /// <param name="username">User name to add</param>
        /// <param name="isWindowsAuthentication">Specify true if user is Windows user. Otherwise false</param>
        /// <param name="count">Audit store count</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, string username, bool isWindowsAuthentication, out int count)
        {
            // The version is checked first, so a client with a rejected version reaches neither
            // the permission check nor any connection.
            CheckVersion(clientVersion);

            // are we authorised to do this action?
            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                // Permission is checked per audit store database id. It happens before that id's
                // connection string is looked up.
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAccountAdd stored procedure.");
            }

            // count is set before the try so the out parameter has a value even when a
            // SqlException goes to RaiseError instead of the final read.
            count = 0;

            try
            {
                // This stays null when @Script comes back as DBNull, because "as string" turns
                // DBNull into null.
                string sqlList = null;
                var connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // call the stored procedure in the audit store database
                    using (var sqlCommand = CreateCommand(connection, "DatabaseAccountSetupScriptGet", true))
                    {
                        sqlCommand.Parameters.Add(new SqlParameter("@UserName", username));
                        sqlCommand.Parameters.Add(new SqlParameter("@IsWindowsAuthentication", isWindowsAuthentication));

                        // A size of -1 declares NVARCHAR(MAX), so a script of any length comes
                        // back whole.
                        var outputParameter = new SqlParameter("@Script", SqlDbType.NVarChar, -1) { Direction = ParameterDirection.Output };
                        sqlCommand.Parameters.Add(outputParameter);

                        sqlCommand.ExecuteNonQuery();

                        sqlList = sqlCommand.Parameters["@Script"].Value as string;
                    }
                }

                // if it's not empty
                if (!string.IsNullOrEmpty(sqlList))
                {
                    // new connection to the database server
                    var connectionServerString = GetAuditStoreDatabaseServerConnectionString(databaseId);
                    // The script comes from the audit store database but runs on the server-level
                    // connection, not the database one.
                    using (var connection = new SqlConnection(connectionServerString))
                    {
                        connection.Open();

                        using (var sqlCommand = CreateCommand(connection, sqlList))
                        {
                            // Execute the query
                            sqlCommand.ExecuteNonQuery();
                        }
                    }
                }

                // This step always runs once the first step returns, whether or not a script was
                // executed. It opens a fresh connection with the same database connection string.
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Now execute the query to setup the audit store database
                    using (var sqlCommand = CreateCommand(connection, "DatabaseAccountAdd", true))
                    {
                        sqlCommand.Parameters.Add(new SqlParameter("@UserName", username));
                        sqlCommand.Parameters.Add(new SqlParameter("@IsWindowsAuthentication", isWindowsAuthentication));

                        // output parameters
                        var countParameter = new SqlParameter("@Count", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Output
                        };
                        // The value is read back below through Variables.Count, not through
                        // countParameter.
                        sqlCommand.Parameters.Add(countParameter);

                        // execute
                        sqlCommand.ExecuteNonQuery();

                        // get output values
                        SqlHelper.GetValue(sqlCommand, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is routed to RaiseError. Other exceptions leave the procedure
                // unchanged.
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Auidt store database id
            /// </summary>
            [InputMapping(0)]
            public int DatabaseId;

            /// <summary>
            /// User name to add
            /// </summary>
            [InputMapping(1)]
            public string UserName;

            /// <summary>
            /// Specify true if user is Windows user. Otherwise false
            /// </summary>
            [InputMapping(2)]
            public bool IsWindowsAuthentication;

            /// <summary>
            /// Constructor .
            /// </summary>
            /// <param name="databaseId">Auidt store database id</param>
            /// <param name="username">User name to add</param>
            /// <param name="isWindowsAuthentication">Specify true if user is Windows user. Otherwise false</param>
            public Input(int databaseId, string username, bool isWindowsAuthentication)
            {
                // The mapping indices 0–3 (Count is 3) count the stored procedure's parameters
                // after clientVersion.
                DatabaseId = databaseId;
                UserName = username;
                IsWindowsAuthentication = isWindowsAuthentication;
            }
        }

        /// <summary>
        /// Output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Audit store count
            /// </summary>
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The variables.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Auidt store database id
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseId,

            /// <summary>
            /// User name to add
            /// </summary>
            [Variable(Direction.Input)]
            UserName,

            /// <summary>
            /// Specify true if user is Windows user. Otherwise false
            /// </summary>
            [Variable(Direction.Input)]
            IsWindowsAuthentication,

            /// <summary>
            /// Audit store count
            /// </summary>
            [Variable(Direction.Output)]
            Count,
        }
    }
}
