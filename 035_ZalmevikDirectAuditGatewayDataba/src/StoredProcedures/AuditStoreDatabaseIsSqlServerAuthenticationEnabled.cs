/*
 * Asks the audit store database chosen by databaseId whether SQL Server authentication is enabled
 * and returns the answer as a bit output parameter. The procedure checks the client version, gets
 * a connection string for the id, runs the remote IsSqlServerAuthenticationEnabled procedure on
 * its own connection, and copies that procedure's @Result output into the caller's out parameter.
 * Input and Output describe the same two values as Variables, and each mapping index equals the
 * member's position in that enum.
 */
using System.Data.SqlClient;
using System.Data;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

//System.Transactions.dll
using System.Transactions;

using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Views;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseIsSqlServerAuthenticationEnabled : GatewayStoredProcedure<AuditStoreDatabaseIsSqlServerAuthenticationEnabled, AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Input, AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Output, AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
            [Variable(Direction.Output)]
            Result
        }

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

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out bool result)
        {
            CheckVersion(clientVersion);

            // An out parameter must be assigned on every path, including the one that goes through
            // the catch block, so false is set before anything can fail.
            result = false;

            try
            {
                string onlineConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection onlineConnection = new SqlConnection(onlineConnectionString))
                {
                    onlineConnection.Open();
                    using (SqlCommand cmd = CreateCommand(onlineConnection, "IsSqlServerAuthenticationEnabled", true))
                    {
                        // Declared as an output bit so the remote procedure can write into it; its
                        // value is read only after ExecuteNonQuery has completed.
                        SqlParameter result_Add = new SqlParameter("@Result", SqlDbType.Bit);
                        result_Add.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(result_Add);

                        cmd.ExecuteNonQuery();

                        SqlHelper.GetValue(cmd, Variables.Result, ref result);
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
