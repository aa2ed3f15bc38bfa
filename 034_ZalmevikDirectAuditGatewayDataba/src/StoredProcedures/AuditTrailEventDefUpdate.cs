/*
 * Forwards an update of an audit event definition from the gateway database to its associated
 * audit store database, after checking that the caller may manage that audit store. The SQL CLR
 * entry point StoredProcedure first calls CheckVersion. It then asks AuditTrailEventUtil for the
 * associated audit store and its database, opens its own connection to that database and runs the
 * procedure of the same name there with the ten input values. Input, Output and Variables describe
 * the same parameters for the GatewayStoredProcedure base, and the status constants give the codes
 * written to the status output.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{  
    public class AuditTrailEventDefUpdate : GatewayStoredProcedure<AuditTrailEventDefUpdate, AuditTrailEventDefUpdate.Input, AuditTrailEventDefUpdate.Output, AuditTrailEventDefUpdate.Variables>
    {
        /// <summary>
        /// Holds the ten procedure inputs; the InputMapping ordinals 0 to 9 follow the same order
        /// as the constructor arguments and the first ten Variables entries.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public String ProductName;

            [InputMapping(1)]
            public String ProductVendor;

            [InputMapping(2)]
            public String ProductVersion;

            [InputMapping(3)]
            public String Category;

            [InputMapping(4)]
            public int EventID;

            [InputMapping(5)]
            public String EventName;

            [InputMapping(6)]
            public Int16 Level;

            [InputMapping(7)]
            public Int16 ParameterCount;

            [InputMapping(8)]
            public String EventFormatStrings;

            [InputMapping(9)]
            public String EventParameters;

            public Input(string productName
                , string productVendor
                , string productVersion
                , string category
                , int eventID
                , string eventName
                , short level
                , short parameterCount
                , string eventFormatStrings
                , string eventParameters)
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
        /// The status result is mapped at ordinal 10, right after the ten inputs, as a SQL
        /// smallint.
        /// </summary>
        public struct Output
        {
            [OutputMapping(10, SqlDbType.SmallInt)]
            public Int16 Status;
        }

        /// <summary>
        /// Lists every procedure value with its direction; Status is the only output and comes
        /// last, matching the ordinal used in Output.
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
            Status
        }

        /// <summary>
        /// Status codes: 0 means success and each negative value names one failure; this procedure
        /// itself sets only NoPermission, NoAuditStore and DatabaseNotAvailable, and otherwise
        /// copies the status returned by the audit store database.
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

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "AuditTrailEventDefUpdate")]
        public static void StoredProcedure(
            String clientVersion,
            String productName,
            String productVendor,
            String productVersion,
            String category,
            int eventID,
            String eventName,
            Int16 level,
            Int16 parameterCount,
            String eventFormatStrings,
            String eventParameters,
            out int status)
        {
            // Starts at status_Success; the forwarding step further down runs only while the
            // status still equals that value.
            status = 0;
            CheckVersion(clientVersion);

            int auditStoreDBId;
            try
            {
                //check permission
                int auditStoreId = AuditTrailEventUtil.GetAssociatedAuditStore();
                AccessRight ar = new AccessRight();

                // Refusal is reported through status only, with no exception, so the caller must
                // read status to tell a denied update from a successful one.
                bool hasManageAuditStorePermission = ar.CanManageAuditStore(auditStoreId);
                if (!hasManageAuditStorePermission)
                {
                    status = status_NoPermission;
                    return;
                }
            }
            catch (SqlException)
            {
                // A SqlException while finding the store or checking rights sets NoAuditStore
                // before the exception is rethrown to the caller.
                status = status_NoAuditStore;
                throw;
            }

            // An id of 0 means no audit store database is associated; the status becomes
            // DatabaseNotAvailable, which makes the block below skip the forwarding, so the method
            // returns without an exception.
            auditStoreDBId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            if (auditStoreDBId == 0)
            {
                status = status_DatabaseNotAvailable;
            }

            try
            {
                if (status == status_Success)
                {
                    // The connection string comes from the base class for this database id; the
                    // update runs there, not on the gateway's context connection.
                    string auditStoreDBConnectionStr = GetAuditStoreDatabaseConnectionString(auditStoreDBId);

                    using (SqlConnection connection = new SqlConnection(auditStoreDBConnectionStr))
                    {
                        connection.Open();

                        string storedProcedureName = "AuditTrailEventDefUpdate";
                        // Runs the audit store database's own AuditTrailEventDefUpdate procedure,
                        // passing the same parameter names this procedure received.
                        using (SqlCommand command = CreateCommand(connection, storedProcedureName, true))
                        {
                            command.Parameters.Add(new SqlParameter("@ProductName", productName));
                            command.Parameters.Add(new SqlParameter("@ProductVendor", productVendor));
                            command.Parameters.Add(new SqlParameter("@ProductVersion", productVersion));
                            command.Parameters.Add(new SqlParameter("@Category", category));
                            command.Parameters.Add(new SqlParameter("@EventID", eventID));
                            command.Parameters.Add(new SqlParameter("@EventName", eventName));
                            command.Parameters.Add(new SqlParameter("@Level", level));
                            command.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            // Null format strings and parameters are sent as DBNull, because an
                            // ADO.NET SqlParameter whose Value is null is treated as not supplied
                            // rather than as SQL NULL.
                            command.Parameters.Add(new SqlParameter("@EventFormatStrings", (eventFormatStrings == null ? DBNull.Value : eventFormatStrings)));
                            command.Parameters.Add(new SqlParameter("@EventParameters", (eventParameters == null ? DBNull.Value : eventParameters)));

                            // The remote procedure reports its result through this output
                            // parameter, which is read back after execution.
                            SqlParameter paramStatus = new SqlParameter("@Status", SqlDbType.Int);
                            paramStatus.Direction = ParameterDirection.Output;

                            command.Parameters.Add(paramStatus);

                            command.ExecuteNonQuery();

                            // Copies the remote status into the status output; any nonzero value,
                            // for example -4, becomes a general Exception carrying that number,
                            // which the SqlException handler below does not catch.
                            SqlHelper.GetValue<int>(command, Variables.Status, ref status);
                            if (status != status_Success)
                            {
                                throw new Exception("Failed to update event definitions. Status: " + status);
                            }
                        }
                    }
                }
            }
            catch (SqlException)
            {
                // Any SqlException from opening the connection or running the remote procedure
                // sets DatabaseNotAvailable and is rethrown.
                status = status_DatabaseNotAvailable;
                throw;
            }
        }
    }
}
