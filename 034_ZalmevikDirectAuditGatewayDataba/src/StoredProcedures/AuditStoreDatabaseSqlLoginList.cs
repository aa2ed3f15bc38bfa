/*
 * Runs an audit store database's SqlLoginList procedure and hands the command to Execute, after a
 * login-management permission check. StoredProcedure checks the client version and calls
 * RaiseUnauthorizedException when CanManageAuditStoreDatabaseSQLLogin returns false for
 * databaseId. It then resolves the connection string, opens a connection and executes the command.
 * No output parameters are declared; Output names a single Login result column with ColumnMapping,
 * and Variables has only DatabaseId at 0.
 */
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseSqlLoginList : GatewayStoredProcedure<AuditStoreDatabaseSqlLoginList, AuditStoreDatabaseSqlLoginList.Input, AuditStoreDatabaseSqlLoginList.Output, AuditStoreDatabaseSqlLoginList.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseSqlLoginList stored procedure.");
            }

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = CreateCommand(sqlConnection, "SqlLoginList", true))
                    {
                        Execute(sqlCommand);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException reaches RaiseError; the permission check above sits outside
                // the try, so an exception from it is not caught here.
                RaiseError(e);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;

            public Input(int databaseId)
            {
                this.DatabaseId = databaseId;
            }
        }

        public struct Output
        {
            [ColumnMapping]
            public string Login;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId = 0,
        }

    }

}
