/*
 * Reports whether the gateway's outgoing account may use the audit store database with the given
 * id. It fetches that account's credentials and builds a query that names the account. It runs the
 * query over a new connection to the audit store database and sets result to true only when the
 * query returns the integer 1.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure AuditStoreDatabaseConnectionValidate
    /// 
    /// Description: Checks if the connection connects to a valid audit store database
    /// </summary>
    public class AuditStoreDatabaseConnectionValidate : GatewayStoredProcedure<AuditStoreDatabaseConnectionValidate, AuditStoreDatabaseConnectionValidate.Input, AuditStoreDatabaseConnectionValidate.Output, AuditStoreDatabaseConnectionValidate.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;

            public Input(int databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Result;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId = 0,
            [Variable(Direction.Output)]
            Result = 1
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out bool result)
        {
            CheckVersion(clientVersion);

            // This is assigned first so that the out parameter holds false on every path that does
            // not find a match, including a caught SqlException.
            result = false;
            
            OutgoingAccountCredentialsGet.Output dac;
            OutgoingAccountCredentialsGet.StoredProcedure(null, out dac.IsWindowsAuthentication, out dac.UserName, out dac.Password, out dac.UserSid, out dac.Count);

            // A null user name becomes empty, and each single quote is doubled so that the name
            // can sit inside the '{0}' literals; for example, a'b becomes a''b.
            string userName = (dac.UserName ?? string.Empty).Replace("'", "''");

            // The first branch matches membership in the managementdb role, and the second matches
            // ownership of the database, since DB_NAME() is evaluated on the audit store
            // connection. UNION removes duplicates, so a match on both branches still gives one
            // row.
            string sql = Build(string.Format(
                "SELECT 1 FROM sys.database_role_members " +
                        "LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id " +
                        "LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id " +
                        "WHERE Roles.name = 'managementdb' AND Members.name = '{0}' " +
                        "UNION " +
                        "SELECT 1 FROM sys.databases where sys.databases.name = DB_NAME() and sys.databases.owner_sid = SUSER_SID('{0}')", userName));

            try
            {
                using (SqlConnection connection = new SqlConnection(GetAuditStoreDatabaseConnectionString(databaseId)))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        Object ret = command.ExecuteScalar();

                        // ExecuteScalar gives null when neither branch matches, which leaves
                        // result false.
                        if (ret is Int32 && (Int32)ret == 1)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled here; other exceptions propagate.
                RaiseError(ex);
            }
        }
    }
}
