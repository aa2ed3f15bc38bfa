/*
 * Removes a user name from one audit store database, chosen by id, and reports a count through an
 * out parameter. The call runs in a fixed order: the client version check, then a per-database
 * permission check, then a connection built from the database id. On that connection it runs
 * DatabaseAccountRemove with @UserName as input and @Count as output. Input, Output and Variables
 * describe the same parameters to the shared base class through the integer values of the
 * Variables members.
 */
using System;
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseAccountRemove : GatewayStoredProcedure<AuditStoreDatabaseAccountRemove, AuditStoreDatabaseAccountRemove.Input, AuditStoreDatabaseAccountRemove.Output, AuditStoreDatabaseAccountRemove.Variables>
    {
        public struct Input
        {
            /// <summary>
            /// The int cast stores the enum member's position, so DatabaseId is 0, UserName is 1
            /// and Count is 2; reordering Variables changes these mappings.
            /// </summary>
            [InputMapping((int)Variables.DatabaseId)]            public int DatabaseId;

            [InputMapping((int)Variables.UserName)]            public string UserName;

            /// <param name="databaseId">Database id; can be found in Clients table</param>
            public Input(Int32 databaseId, String username)
            {
                DatabaseId = databaseId;
                UserName = username;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]            DatabaseId,

            [Variable(Direction.Input)]            UserName,

            [Variable(Direction.Output)]            Count,
        }

        /// <param name="clientVersion">Version of product that is accessing the database.</param>
        /// <param name="databaseId">Database id; can be found in Clients table</param>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, String username, out Int32 count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAccountRemove stored procedure.");
            }

            // An out parameter must be assigned before the method returns normally, and the catch
            // block can complete after RaiseError, so count is set to 0 before anything that may
            // throw.
            count = 0;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                // The using blocks dispose the command and the connection even when
                // ExecuteNonQuery throws, before the catch block runs.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "DatabaseAccountRemove", true))
                    {
                        command.Parameters.Add(new SqlParameter("@UserName", username));
                        SqlParameter sqlParameterCount = new SqlParameter("@Count", SqlDbType.Int);
                        sqlParameterCount.Direction = ParameterDirection.Output;
                        command.Parameters.Add(sqlParameterCount);

                        command.ExecuteNonQuery();
                        // Copies the @Count output value into count through Variables.Count; if
                        // execution never reaches this line, count stays 0.
                        SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled here; any other exception type propagates out of
                // the method.
                RaiseError(ex);
            }
        }
    }
}
