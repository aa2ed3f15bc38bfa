using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.CommonMessages.DataContracts;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get audit store database account list.
    /// </summary>
    public class AuditStoreDatabaseAccountList : GatewayStoredProcedure<AuditStoreDatabaseAccountList, AuditStoreDatabaseAccountList.Input, AuditStoreDatabaseAccountList.Output, AuditStoreDatabaseAccountList.Variables>
    {
        /// <summary>
        /// Get audit store database account list.
        /// </summary>
        /// <param name="clientVersion">client version</param>
        /// <param name="databaseId">Audit store database id</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAccountList stored procedure.");
            }

            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // call the stored procedure in the audit store database
                    using (var sqlCommand = CreateCommand(connection, "DatabaseAccountList", true))
                    {
                        Execute(sqlCommand);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store database id
            /// </summary>
            [InputMapping(0)]
            public int DatabaseId;

            /// <summary>
            /// Constructor .
            /// </summary>
            /// <param name="databaseId">Audit store database id</param>
            public Input(int databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        /// <summary>
        /// Output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// User name
            /// </summary>
            [ColumnMapping]
            public string UserName;

            /// <summary>
            /// SID
            /// </summary>
            [ColumnMapping]
            public byte[] Sid;

            /// <summary>
            /// Login type(SQL or Windows)
            /// </summary>
            [ColumnMapping]
            public string Type;
        }

        /// <summary>
        /// The variables.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Audit store database id
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseId,
        }
    }
}
