/*
 * Returns the @StartTime and @Count outputs of the OldestRecordGet procedure on one audit store
 * database chosen by id. It follows the same steps as AuditStoreDatabaseNewestRecordGet: a version
 * check, defaults for both out values, a connection string looked up from the id, and a call with
 * two output-only parameters whose values are copied back through Variables.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data.SqlTypes;
    using System.Security.Principal;

    public class AuditStoreDatabaseOldestRecordGet : GatewayStoredProcedure<
        AuditStoreDatabaseOldestRecordGet,
        AuditStoreDatabaseOldestRecordGet.Input,
        AuditStoreDatabaseOldestRecordGet.Output,
        AuditStoreDatabaseOldestRecordGet.Variables
        >
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public Int32 DatabaseId;

            public Input(Int32 databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        /// <summary>
        /// Count binds to Variables member 1 and StartTime to member 2. These are the two
        /// Output-direction members, read back after the call.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public Int32 Count;

            [OutputMapping((int)Variables.StartTime, SqlDbType.DateTime)]
            public DateTime StartTime;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,

            [Variable(Direction.Output)]
            Count,

            [Variable(Direction.Output)]
            StartTime,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, out Int32 count, out DateTime startTime)
        {
            CheckVersion(clientVersion);
            // Out parameters must be assigned on every path, so these defaults are what a caller
            // gets when a SqlException is handled below.
            count = 0;
            // This is the earliest value SQL Server's datetime accepts, so the default remains
            // valid for a datetime parameter, unlike DateTime.MinValue.
            startTime = SqlDateTime.MinValue.Value;
            try
            {
                string gatewayDBConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(gatewayDBConnectionString))
                {
                    connection.Open();
                    // The procedure takes no inputs; which database it reads is decided only by
                    // the connection string.
                    using (SqlCommand command = CreateCommand(connection, "OldestRecordGet", true))
                    {
                        command.Parameters.Add(new SqlParameter("@StartTime", SqlDbType.DateTime) { Direction = ParameterDirection.Output });
                        command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        command.ExecuteNonQuery();
                        // If ExecuteNonQuery throws a SqlException, neither read runs, and count
                        // stays 0 while startTime keeps its default.
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                        SqlHelper.GetValue(command, Variables.StartTime, ref startTime);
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
