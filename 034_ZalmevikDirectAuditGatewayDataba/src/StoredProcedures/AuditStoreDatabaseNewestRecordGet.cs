/*
 * Returns a count and a start time that an audit store database's NewestRecordGet procedure
 * reports through two output parameters. StoredProcedure checks the client version, resolves the
 * connection string for databaseId and opens a connection. It declares @StartTime as a DateTime
 * output and @Count as an Int output, executes the command and copies both values out through
 * SqlHelper.GetValue. Input, Output and Variables describe the call as data, numbering DatabaseId
 * 0, Count 1 and StartTime 2.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseNewestRecordGet : GatewayStoredProcedure<AuditStoreDatabaseNewestRecordGet, AuditStoreDatabaseNewestRecordGet.Input, AuditStoreDatabaseNewestRecordGet.Output, AuditStoreDatabaseNewestRecordGet.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out int count, out DateTime startTime)
        {
            CheckVersion(clientVersion);

            count = 0;
            // SqlDateTime.MinValue is used instead of DateTime.MinValue because the latter lies
            // outside the range of the SQL datetime type. Both defaults are set before the try so
            // the out parameters are assigned on every path.
            startTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = CreateCommand(sqlConnection, "NewestRecordGet", true))
                    {
                        // Output parameters.
                        var paramStartTime = new System.Data.SqlClient.SqlParameter("@StartTime", System.Data.SqlDbType.DateTime);
                        paramStartTime.Direction = System.Data.ParameterDirection.Output;
                        sqlCommand.Parameters.Add(paramStartTime);
                        var paramCount = new System.Data.SqlClient.SqlParameter("@Count", System.Data.SqlDbType.Int);
                        paramCount.Direction = System.Data.ParameterDirection.Output;
                        sqlCommand.Parameters.Add(paramCount);

                        sqlCommand.ExecuteNonQuery();

                        // Each value is read by passing its Variables member to GetValue. The
                        // parameters were added StartTime first and Count second, the reverse of
                        // the Variables and Output numbering.
                        SqlHelper.GetValue<int>(sqlCommand, Variables.Count, ref count);
                        SqlHelper.GetValue<DateTime>(sqlCommand, Variables.StartTime, ref startTime);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException is routed to RaiseError; other exception types are not caught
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
