/*
 * Forwards one event-definition update from the gateway to its associated audit store database.
 * StoredProcedure checks the client version and confirms the caller may manage the associated
 * audit store. It then resolves that store's database connection string, calls the
 * AuditTrailEventDefUpdate procedure there with the same arguments, and reads back its @Status
 * output. A permission failure and a missing database come back as status codes, while a non-zero
 * remote status becomes an exception. Input, Output and Variables describe the same parameter list
 * positionally.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.GatewayDatabase.MasterDatabase.StoredProcedures;

    [Obsolete]
    public class AuditTrailEventDefUpdate
        : GatewayStoredProcedure
        <AuditTrailEventDefUpdate, AuditTrailEventDefUpdate.Input, AuditTrailEventDefUpdate.Output, AuditTrailEventDefUpdate.Variables>
    {
        /// <summary>
        /// Uses the same negative status scheme as the other gateway procedures. Besides the value
        /// read from the remote procedure, this class itself assigns only success, no-permission,
        /// no-audit-store and database-not-available.
        /// </summary>
        private const int status_Success = 0;

        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_NoAuditStringID = -6;
        private const int status_ParameterError = -7;
        private const int status_NoAuditStore = -8;
        private const int status_DatabaseNotAvailable = -9;
        private const int status_NoPermission = -10;

        /// <summary>
        /// Ends normally with status_NoPermission when the caller may not manage the associated
        /// store, and normally with status_DatabaseNotAvailable when no audit store database is
        /// associated. It throws when the remote status is non-zero or a SQL error occurs.
        /// </summary>
        [SqlProcedure(Name = "AuditTrailEventDefUpdate")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string productName,
            string productVendor,
            string productVersion,
            string category,
            int eventID,
            string eventName,
            Int16 level,
            Int16 parameterCount,
            string eventFormatStrings,
            string eventParameters,
            out int status)
        {
            status = 0;       // Start of success, since we're not in the audit store.

            CheckVersion(clientVersion);

            // Check that we have permission to manage the AS.
            int auditStoreId;
            try
            {
                // A SqlException from the store lookup or the rights check is reported as
                // status_NoAuditStore and rethrown.
                auditStoreId = AuditTrailEventUtil.GetAssociatedAuditStore();
                AccessRight accessRight = new AccessRight();
                if (!accessRight.CanManageAuditStore(auditStoreId))
                {
                    // Return status code rather than raising exception since we need SQL Server to
                    // be able to return this to the client without filtering.
                    status = status_NoPermission;
                    return;
                }
            }
            catch (SqlException)
            {
                status = status_NoAuditStore;
                throw;
            }

            // 0 means no database is associated. status then becomes non-zero, the remote call
            // below is skipped, and the procedure returns without throwing.
            int auditStoreDatabaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            if (auditStoreDatabaseId == 0)
                status = status_DatabaseNotAvailable;   // DB not available so return failure.

            try
            {
                // Check if Audit stores are available.
                if (status == status_Success)
                {
                    // Get the connection string to the child.
                    string connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                    // This is a separate connection to the audit store database, not the context
                    // connection.
                    using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();

                        string procname = "AuditTrailEventDefUpdate";
                        using (SqlCommand cmd = CreateCommand(sqlConnection, procname, true))
                        {
                            cmd.Parameters.Add(new SqlParameter("@ProductName", productName)); ;
                            cmd.Parameters.Add(new SqlParameter("@ProductVendor", productVendor));
                            cmd.Parameters.Add(new SqlParameter("@ProductVersion", productVersion));
                            cmd.Parameters.Add(new SqlParameter("@Category", category));
                            cmd.Parameters.Add(new SqlParameter("@EventID", eventID));
                            cmd.Parameters.Add(new SqlParameter("@EventName", eventName));
                            cmd.Parameters.Add(new SqlParameter("@Level", level));
                            cmd.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            // Null texts are sent as DBNull.Value so the remote parameters receive
                            // SQL NULL.
                            cmd.Parameters.Add(new SqlParameter("@EventFormatStrings", eventFormatStrings != null ? eventFormatStrings : (object)DBNull.Value));
                            cmd.Parameters.Add(new SqlParameter("@EventParameters", eventParameters != null ? eventParameters : (object)DBNull.Value));
                            // Registered as output so the remote procedure's result can be read
                            // after it runs.
                            SqlParameter spStatus = new SqlParameter("@Status", SqlDbType.Int);
                            spStatus.Direction = ParameterDirection.Output;
                            cmd.Parameters.Add(spStatus);
                            cmd.ExecuteNonQuery();
                            SqlHelper.GetValue(cmd, Variables.Status, ref status);
                            // A non-zero remote status is thrown as a plain Exception, which the
                            // SqlException handler below does not intercept, so status keeps the
                            // remote value.
                            if (status != status_Success)
                            {
                                // Throwing exception rather than using error number so that it can
                                // be correlated back to this stored procedure. Returning error number
                                // might result in some other procedures using this same error number.
                                throw new Exception("Failed to update event definitions. Status: " + status.ToString());

                            }
                        }
                    }
                }
            }
            catch (SqlException)
            {
                // SQL errors from connecting or from the remote procedure itself are reported as
                // status_DatabaseNotAvailable.
                status = status_DatabaseNotAvailable;   // DB not available so return failure.
                throw;                                  // Throw exception to client so it can distinguish
                // between a cleanup failure which can be retried and a SQL failure that should
                // be reported.
            }
        }

        /// <summary>
        /// Typed argument set. InputMapping indices 0 to 9 follow the SQL parameters after
        /// clientVersion, in order.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string ProductName;

            [InputMapping(1)]
            public string ProductVendor;

            [InputMapping(2)]
            public string ProductVersion;

            [InputMapping(3)]
            public string Category;

            [InputMapping(4)]
            public int EventID;

            [InputMapping(5)]
            public string EventName;

            [InputMapping(6)]
            public Int16 Level;

            [InputMapping(7)]
            public Int16 ParameterCount;

            [InputMapping(8)]
            public string EventFormatStrings;

            [InputMapping(9)]
            public string EventParameters;

            public Input(
                string productName,
                string productVendor,
                string productVersion,
                string category,
                int eventID,
                string eventName,
                Int16 level,
                Int16 parameterCount,
                string eventFormatStrings,
                string eventParameters)
            {
                ProductName = productName;
                ProductVendor = productVendor;
                ProductVersion = productVersion;
                Category = category;
                EventID = eventID;
                EventName = eventName;
                Level = level;
                ParameterCount = parameterCount;
                EventFormatStrings = eventFormatStrings;
                EventParameters = eventParameters;
            }
        }

        /// <summary>
        /// Status takes index 10, just after the ten inputs, and is mapped as SMALLINT.
        /// </summary>
        public struct Output
        {
            [OutputMapping(10, SqlDbType.SmallInt)]
            public Int16 Status;
        }

        /// <summary>
        /// Lists the ten inputs in parameter order, followed by the Status output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ProductName,
            [Variable(Direction.Input)]
            ProductVendor,
            [Variable(Direction.Input)]
            ProductVersion,
            [Variable(Direction.Input)]
            Category,
            [Variable(Direction.Input)]
            EventID,
            [Variable(Direction.Input)]
            EventName,
            [Variable(Direction.Input)]
            Level,
            [Variable(Direction.Input)]
            ParameterCount,
            [Variable(Direction.Input)]
            EventFormatStrings,
            [Variable(Direction.Input)]
            EventParameters,
            [Variable(Direction.Output)]
            Status,
        }
    }
}
