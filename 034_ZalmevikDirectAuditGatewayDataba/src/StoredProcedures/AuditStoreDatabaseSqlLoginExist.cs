/*
 * Reports whether a login exists in an audit store database by calling its SqlLoginExist
 * procedure, after a permission check. StoredProcedure checks the client version, then calls
 * CanManageAuditStoreDatabaseSQLLogin for databaseId and calls RaiseUnauthorizedException when
 * that returns false, all before any connection is opened. It then passes login as @Login, reads
 * the Bit output @Exist and copies it into exist. Variables numbers DatabaseId 0, Login 1 and
 * Exist 2, the indexes used by the Input and Output mappings.
 */
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseSqlLoginExist : GatewayStoredProcedure<AuditStoreDatabaseSqlLoginExist, AuditStoreDatabaseSqlLoginExist.Input, AuditStoreDatabaseSqlLoginExist.Output, AuditStoreDatabaseSqlLoginExist.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, string login, out bool exist)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseSqlLoginExist stored procedure.");
            }

            // Innitialize the output parameter.
            exist = false;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = CreateCommand(sqlConnection, "SqlLoginExist", true))
                    {
                        // The SqlParameter(name, value) constructor infers the SQL type from the
                        // string. A null login leaves Value null, which SqlClient does not send as
                        // SQL NULL, so it is not the same as passing DBNull.Value.
                        sqlCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Login", login));

                        // Output parameters.
                        var paramExist = new System.Data.SqlClient.SqlParameter("@Exist", System.Data.SqlDbType.Bit);
                        paramExist.Direction = System.Data.ParameterDirection.Output;
                        sqlCommand.Parameters.Add(paramExist);

                        sqlCommand.ExecuteNonQuery();

                        SqlHelper.GetValue<bool>(sqlCommand, Variables.Exist, ref exist);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException is passed to RaiseError; the permission check sits outside the
                // try, so anything it throws is not caught here.
                RaiseError(e);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;

            [InputMapping(1)]
            public string Login;

            public Input(int databaseId, string login)
            {
                this.DatabaseId = databaseId;
                this.Login = login;
            }
        }

        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.Bit)]
            public bool Exist;
        }

        public enum Variables
        {
            // Parameters.
            [Variable(Direction.Input)]
            DatabaseId = 0,

            [Variable(Direction.Input)]
            Login = 1,

            [Variable(Direction.Output)]
            Exist = 2,
        }

    }

}
