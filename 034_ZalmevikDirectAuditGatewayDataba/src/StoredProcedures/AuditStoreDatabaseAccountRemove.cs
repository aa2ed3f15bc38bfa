/*
 * Removes an account from an audit store database for a gateway caller. StoredProcedure checks the
 * client version, then passes the database id to CanManageAuditStoreDatabaseSQLLogin. It then
 * turns that id into a connection string and calls the audit store's DatabaseAccountRemove
 * procedure with the user name. The count that procedure writes to @Count is handed back through
 * the out parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedures for Audit Store
    /// </summary>
    public class AuditStoreDatabaseAccountRemove : GatewayStoredProcedure<AuditStoreDatabaseAccountRemove, AuditStoreDatabaseAccountRemove.Input, AuditStoreDatabaseAccountRemove.Output, AuditStoreDatabaseAccountRemove.Variables>
    {
        /// <summary>
        /// Parameter
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Database Id
            /// </summary>
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;  
            
            /// <summary>
            /// User name of the account
            /// </summary>
            [InputMapping((int)Variables.UserName)]
            public string UserName;

            /// <summary>
            /// Input parameter.
            /// </summary>
            /// <param name="databaseId"></param>
            /// <param name="username"></param>
            public Input(int databaseId, string username)
            {
                DatabaseId = databaseId;
                UserName = username;
            }
        }

        /// <summary>
        /// Return attribute
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Operation Result
            /// </summary>
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Local variables
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// InputMapping and OutputMapping cast these members to int, so their order sets the
            /// mapping: DatabaseId is 0, UserName 1 and Count 2. Adding a member earlier in the
            /// list would shift every later one.
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseId,

            [Variable(Direction.Input)]
            UserName,

            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// Remove an account from the Audit Store database
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="databaseId"> </param>
        /// <param name="username"></param>
        /// <param name="count"> </param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, string username, out int count)
        {
            CheckVersion(clientVersion);

            // The permission check needs only the database id, so it runs before any connection to
            // the audit store is opened.
            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAccountRemove stored procedure.");
            }

            // An out parameter must be assigned on every normal return, so count is set before the
            // try; it stays 0 if the call fails and RaiseError returns.
            count = 0;
            try
            {
                // The id becomes a connection string for the audit store database itself, and the
                // work below runs on that separate connection.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // Only the user name is sent to DatabaseAccountRemove; the database id is used
                    // just to pick the connection and check permission.
                    using (SqlCommand command = CreateCommand(connection, "DatabaseAccountRemove", true))
                    {
                        // username
                        command.Parameters.Add(new SqlParameter("@UserName", username));

                        // count
                        SqlParameter parameter = command.Parameters.Add(
                            new SqlParameter("@Count", SqlDbType.Int));
                        // Without the Output direction, the value the procedure assigns to @Count
                        // would not be copied back into the parameter.
                        parameter.Direction = ParameterDirection.Output;

                        command.ExecuteNonQuery();

                        SqlHelper.GetValue(command,
                             Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught and passed to RaiseError; other exception types
                // leave the method as thrown.
                RaiseError(ex);
            }
        }
    }
}
