/*
 * A SQL CLR procedure asks a reporting database whether SQL Server authentication is enabled.
 * After the client version check, it opens a connection built from the given server and database.
 * It then calls that database's IsSqlServerAuthenticationEnabled procedure with a bit output
 * parameter and copies the value into result through the Result variable mapping.
 */
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ReportingDatabaseIsSqlServerAuthenticationEnabled : GatewayStoredProcedure<
        ReportingDatabaseIsSqlServerAuthenticationEnabled, ReportingDatabaseIsSqlServerAuthenticationEnabled.Input,
        ReportingDatabaseIsSqlServerAuthenticationEnabled.Output, ReportingDatabaseIsSqlServerAuthenticationEnabled.Variables>
    {
        /// <summary>
        /// Server and Database are inputs and Result is the output; clientVersion has no member
        /// here.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Server,
            [Variable(Direction.Input)]
            Database,
            [Variable(Direction.Output)]
            Result,
        }

        public struct Input
        {
            [InputMapping(ReportingDatabaseIsSqlServerAuthenticationEnabled.Variables.Server)]
            public string Server;
            [InputMapping(ReportingDatabaseIsSqlServerAuthenticationEnabled.Variables.Database)]
            public string Database;

            public Input(string server, string database)
            {
                this.Server = server;
                this.Database = database;
            }
        }

        public struct Output
        {
            [OutputMapping(ReportingDatabaseIsSqlServerAuthenticationEnabled.Variables.Result, SqlDbType.Bit)]
            public bool Result;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, out bool result)
        {
            CheckVersion(clientVersion);
            // result is set to false before the try so that the out parameter is assigned on every
            // path and can be passed by ref to SqlHelper.GetValue, and it stays false when a
            // SqlException is handed to RaiseError.
            result = false;
            try
            {
                string connect = GetReportingDatabaseConnectionString(server, database);
                using (SqlConnection conn = new SqlConnection(connect))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, "IsSqlServerAuthenticationEnabled", true))
                    {
                        // The parameter is declared as Bit to match Output.Result, and it must be
                        // added before ExecuteNonQuery for the called procedure's value to come
                        // back.
                        SqlParameter parameter = new SqlParameter("@Result", SqlDbType.Bit);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);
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
