using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedures for Audit Store Secured Agent Account management
    /// </summary>
    public class AuditStoreDatabaseAccountAdd : GatewayStoredProcedure<AuditStoreDatabaseAccountAdd, AuditStoreDatabaseAccountAdd.Input, AuditStoreDatabaseAccountAdd.Output, AuditStoreDatabaseAccountAdd.Variables>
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
            /// Is User Windows User or SQL User
            /// </summary>
            [InputMapping((int)Variables.IsWindowsAuthentication)]
            public bool IsWindowsAuthentication;

            /// <summary>
            /// Input parameter.
            /// </summary>
            /// <param name="databaseId"></param>
            /// <param name="username"></param>
            /// <param name="isWindowsAuthentication"></param>
            public Input(int databaseId, string username, bool isWindowsAuthentication)
            {
                DatabaseId = databaseId;
                UserName = username;
                IsWindowsAuthentication = isWindowsAuthentication;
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
            /// The integer value of each member is the id used by InputMapping and OutputMapping,
            /// so reordering these members changes the mapping.
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseId,

            [Variable(Direction.Input)]
            UserName,

            [Variable(Direction.Input)]
            IsWindowsAuthentication,

            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// Add an account to the Audit Store database
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="databaseId"> </param>
        /// <param name="username"> </param>
        /// <param name="isWindowsAuthentication"> </param>
        /// <param name="count"> </param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, string username, bool isWindowsAuthentication, out int count)
        {
            // The client version is checked before the permission test, so a mismatched client is
            // turned away before any lookup for the target database.
            CheckVersion(clientVersion);

            // Permission is judged per database id, before the audit store database is contacted
            // at all.
            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAccountAdd stored procedure.");
            }

            // The out parameter is set before the try because the catch path can return without
            // reaching GetValue; in that case the caller sees zero.
            count = 0;
            try
            {
                // The connection string is resolved from the database id on each call, so the
                // account is added in that audit store database, not in the gateway.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "DatabaseAccountAdd", true))
                    {
                        // username
                        command.Parameters.Add(new SqlParameter("@UserName", username));

                        // isWindowsAuthentication
                        command.Parameters.Add(new SqlParameter("@IsWindowsAuthentication", isWindowsAuthentication));

                        // count
                        SqlParameter parameter = command.Parameters.Add(
                            new SqlParameter("@Count", SqlDbType.Int));
                        // Without the Output direction the value set by DatabaseAccountAdd is not
                        // copied back into the parameter, and there is nothing for GetValue to
                        // read.
                        parameter.Direction = ParameterDirection.Output;

                        // The result comes back only through @Count, so no rows are read; output
                        // parameters are filled once execution has finished.
                        command.ExecuteNonQuery();

                        // Variables.Count here must be the same member named by the OutputMapping
                        // on the Output struct.
                        SqlHelper.GetValue(command,
                             Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is passed through RaiseError; other exceptions leave the
                // method unchanged.
                RaiseError(ex);
            }
        }
    }
}
