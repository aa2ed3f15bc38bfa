using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedures for Audit Store Secured Agent Account management
    /// </summary>
    public class AuditStoreDatabaseAccountList : GatewayStoredProcedure<AuditStoreDatabaseAccountList, AuditStoreDatabaseAccountList.Input, AuditStoreDatabaseAccountList.Output, AuditStoreDatabaseAccountList.Variables>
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
            /// Input parameter.
            /// </summary>
            /// <param name="databaseId"></param>
            public Input(int databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        /// <summary>
        /// Return Rows
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// User name of the account
            /// </summary>
            [ColumnMapping]
            public string UserName;

            /// <summary>
            /// SID
            /// </summary>
            [ColumnMapping]
            public byte[] Sid;

            /// <summary>
            /// Account type
            /// </summary>
            [ColumnMapping]
            public string Type;
        }

        /// <summary>
        /// Local variables
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId            
        }

        /// <summary>
        /// List the accounts of the Audit Store database
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="databaseId"> </param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAccountList stored procedure.");
            }

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (
                        SqlCommand command = CreateCommand(connection, "DatabaseAccountList", true))                        
                    {
                        // Call DatabaseAccountList
                        Execute(command);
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
