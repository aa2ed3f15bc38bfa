/*
 * Returns a count and a start time from an audit store database's OldestRecordGet procedure, read
 * from two output parameters. StoredProcedure checks the client version, resolves the connection
 * string for databaseId and opens a connection. It declares a DateTime @StartTime output and an
 * Int @Count output, executes the command and copies both results into the out parameters with
 * SqlHelper.GetValue. The nested Input, Output and Variables types carry the same layout, with
 * DatabaseId at 0, Count at 1 and StartTime at 2.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseOldestRecordGet : GatewayStoredProcedure<AuditStoreDatabaseOldestRecordGet, AuditStoreDatabaseOldestRecordGet.Input, AuditStoreDatabaseOldestRecordGet.Output, AuditStoreDatabaseOldestRecordGet.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out int count, out DateTime startTime)
        {
            CheckVersion(clientVersion);

            count = 0;
            // The smallest value the SQL datetime type can hold serves as the default, since
            // DateTime.MinValue falls outside that type's range. It is assigned before the try so
            // both out parameters are set whatever path the method takes.
            startTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = CreateCommand(sqlConnection, "OldestRecordGet", true))
                    {
                        // Output parameters.
                        var paramStartTime = new System.Data.SqlClient.SqlParameter("@StartTime", System.Data.SqlDbType.DateTime);
                        paramStartTime.Direction = System.Data.ParameterDirection.Output;
                        sqlCommand.Parameters.Add(paramStartTime);
                        var paramCount = new System.Data.SqlClient.SqlParameter("@Count", System.Data.SqlDbType.Int);
                        paramCount.Direction = System.Data.ParameterDirection.Output;
                        sqlCommand.Parameters.Add(paramCount);

                        sqlCommand.ExecuteNonQuery();

                        // Values are fetched by Variables member rather than by position. The
                        // command holds @StartTime before @Count, while Variables numbers Count
                        // before StartTime.
                        SqlHelper.GetValue<int>(sqlCommand, Variables.Count, ref count);
                        SqlHelper.GetValue<DateTime>(sqlCommand, Variables.StartTime, ref startTime);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException is passed to RaiseError; other exception types are not caught
                // here.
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
            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public int Count;

            [OutputMapping(2, System.Data.SqlDbType.DateTime)]
            public DateTime StartTime;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId = 0,

            [Variable(Direction.Output)]
            Count = 1,

            [Variable(Direction.Output)]
            StartTime = 2,
        }

    }

}
