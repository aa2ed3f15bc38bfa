/*
 * Removes a collector account from one audit store database chosen by id. After the client version
 * check and the same per-database permission check used when adding an account, it opens the audit
 * store database and calls CollectorAccountRemove with the user name. It returns that procedure's
 * @Count output. No server-level script is fetched or run, and no authentication kind is passed.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCollectorAccountRemove : GatewayStoredProcedure<
        AuditStoreDatabaseCollectorAccountRemove,
        AuditStoreDatabaseCollectorAccountRemove.Input,
        AuditStoreDatabaseCollectorAccountRemove.Output,
        AuditStoreDatabaseCollectorAccountRemove.Variables
        >
    {
        /// <summary>
        /// Input carries only the database id and user name, matching the StoredProcedure arguments
        /// after clientVersion; each field binds to Variables by that member's int value.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public Int32 DatabaseId;

            [InputMapping((int)Variables.UserName)]
            public string UserName;

            public Input(Int32 databaseId, string username)
            {
                DatabaseId = databaseId;
                UserName = username;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// The members are numbered in declaration order, DatabaseId 0, UserName 1 and Count 2, and
        /// the mapping attributes refer to those numbers.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,

            [Variable(Direction.Input)]
            UserName,

            [Variable(Direction.Output)]
            Count,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, String username, out Int32 count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                    RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseCollectorAccountRemove stored procedure.");
            }
            // count is assigned before the try so that the out parameter has a value even when a
            // SqlException is handled below; in that case the result is 0.
            count = 0;
            try
            {
                // The connection string is looked up inside the try, so a SqlException raised
                // during the lookup would also reach RaiseError.
                string gatewayDbConnString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(gatewayDbConnString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "CollectorAccountRemove", true))
                    {
                        command.Parameters.Add(new SqlParameter("@UserName", username));
                        // @Count is output-only; whatever CollectorAccountRemove sets is what the
                        // caller receives.
                        command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        command.ExecuteNonQuery();
                        // The @Count output is copied into count through the Variables.Count
                        // member.
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
