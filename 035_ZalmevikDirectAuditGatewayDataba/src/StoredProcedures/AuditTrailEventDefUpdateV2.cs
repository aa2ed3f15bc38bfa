#define CODE_ANALYSIS

using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditTrailEventDefUpdateV2
        : GatewayStoredProcedure<AuditTrailEventDefUpdateV2, AuditTrailEventDefUpdateV2.Input, AuditTrailEventDefUpdateV2.Output, AuditTrailEventDefUpdateV2.Variables>
    {
        #region Stored Procedure's Input/Output structures definitions
        public struct Input
        {
            // Please map this input memeber to the position of your stored procedure's input variable (starting from 0)
            [InputMapping(0)]
            public string ProductName;

            // Please map this input memeber to the position of your stored procedure's input variable (starting from 0)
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
            public short Level;

            [InputMapping(7)]
            public short ParameterCount;

            [InputMapping(8)]
            public string EventFormatStrings;

            [InputMapping(9)]
            public string EventParameters;

            [InputMapping(10)]
            public int Result;

            [InputMapping(11)]
            public int Type;

            [InputMapping(12)]
            public bool HasRole;

            public Input(
                string productName,
                string productVendor,
                string productVersion,
                string category,
                int eventID,
                string eventName,
                short level,
                short parameterCount,
                string eventFormatStrings,
                string eventParameters,
                int result,
                int type,
                bool hasRole)
            {
                this.ProductName = productName;
                this.ProductVendor = productVendor;
                this.ProductVersion = productVersion;
                this.Category = category;
                this.EventID = eventID;
                this.EventName = eventName;
                this.Level = level;
                this.ParameterCount = parameterCount;
                this.EventFormatStrings = eventFormatStrings;
                this.EventParameters = eventParameters;
                this.Result = result;
                this.Type = type;
                this.HasRole = hasRole;
            }
        }

        public struct Output
        {
            // Please map this output memeber to the position of your stored procedure's output variable (starting from 0),
            // and indicate the database type when necessary
            [OutputMapping(13, SqlDbType.SmallInt)]
            public short Status;     //0: success, other: error code
        }

        #region Variables
        /// <summary>
        /// This must contain all the variables defined in the stored procedure.
        /// The following attribute is a must for each variable, for runtime and designtime usage:
        /// [Variable(Direction.Input)]
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ProductName = 0,
            [Variable(Direction.Input)]
            ProductVendor = 1,
            [Variable(Direction.Input)]
            ProductVersion = 2,
            [Variable(Direction.Input)]
            Category = 3,
            [Variable(Direction.Input)]
            EventID = 4,
            [Variable(Direction.Input)]
            EventName = 5,
            [Variable(Direction.Input)]
            Level = 6,
            [Variable(Direction.Input)]
            ParameterCount = 7,
            [Variable(Direction.Input)]
            EventFormatStrings = 8,
            [Variable(Direction.Input)]
            EventParameters = 9,
            [Variable(Direction.Input)]
            Result = 10,
            [Variable(Direction.Input)]
            Type = 11,
            [Variable(Direction.Input)]
            HasRole = 12,
            [Variable(Direction.Output)]
            Status = 13,
        }
        #endregion
        #endregion

        #region Stored Procedure's state code
        const int status_Success = 0;
        const int status_NoProductID = -1;
        const int status_NoCategoryID = -2;
        const int status_SqlExceptionStatus = -3;
        const int status_NoEventDefinitionID = -4;
        const int status_NoAuditEventID = -5;
        const int status_NoAuditStringID = -6;
        const int status_ParameterError = -7;
        const int status_NoAuditStore = -8;
        const int status_DatabaseNotAvailable = -9;
        const int status_NoPermission = -10;
        #endregion

        /// <summary>
        /// AuditTrailEventDefUpdateV2: Insert new event if it not exists in database or update the existing event.
        /// </summary>
        /// <param name="clientVersion">procedure client program version</param>
        /// <param name="productName">an Audit Trail Product name</param>
        /// <param name="productVendor">an AuditTrail Product vendor</param>
        /// <param name="productVersion">an AuditTrail Product version</param>
        /// <param name="category">an Audit Trail category string</param>
        /// <param name="eventID">an unique integer for event</param>
        /// <param name="eventName">an event name, can be null</param>
        /// <param name="level">an event level</param>
        /// <param name="parameterCount">a number of parameter in eventParameters</param>
        /// <param name="eventFormatStrings">a collection of format strings, pass NULL to keep existing format string data</param>
        /// <param name="eventParameters">a collection of parameters, pass NULL to keep existing parameter data</param>
        /// <param name="result">Indicates the audit event's result value (success or failure). 0 = Not Available, 1 = Success, 2 = Failure.</param>
        /// <param name="type">Indicates the audit event's type value (records a normal event or network intrusion). 0 = Usual, 1 = Intrusion.</param>
        /// <param name="status">0 upon success, error code upon failure</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "AuditTrailEventDefUpdateV2")]
        public static void StoredProcedure(
            string clientVersion,          // procedure client program version
            // Varchar parameters cannot accept null value, so DONT'T tag them with 'Nullable = true'
            string productName, // can't accept null since primary key
            string productVendor, // can't accept null since primary key
            string productVersion, // can't accept null since primary key
            string category, // can't accept null since primary key
            int eventID, // can't accept null since primary key
            string eventName, // can accept null, if input not null update with the input value too.
            short level, // can accept null, if input not null update with the input value too.
            short parameterCount, // can't accept null 
            string eventFormatStrings, // if input null means no update, if input value then update with the input value
            string eventParameters, // if input null means no update, if input value then update with the input value
            int result, // can accept null, if input not null update with the input value too.
            int type, // can accept null, if input not null update with the input value too.
            bool hasRole,
            out int status
            )
        {
            status = status_Success;

            CheckVersion(clientVersion);
            int auditStoreId;
            try
            {
                auditStoreId = AuditTrailEventUtil.GetAssociatedAuditStore();

                // Check permission to see if it is allow to management audit/managemnt databases
                AccessRight right = new AccessRight();
                // A caller without rights gets status_NoPermission back as output and no
                // exception, unlike the copy procedure, which raises an unauthorized error.
                if (!right.CanManageAuditStore(auditStoreId))
                {
                    status = status_NoPermission;
                    return;
                }
            }
            catch (SqlException)
            {
                status = status_NoAuditStore;
                throw;
            }

            // A zero id only sets the status. The later block is skipped, so the procedure returns
            // status_DatabaseNotAvailable without throwing.
            int associatedDatabaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            if (associatedDatabaseId == 0)
            {
                status = status_DatabaseNotAvailable;
            }

            try
            {
                if (status == status_Success)
                {
                    string auditDBConnString = GetAuditStoreDatabaseConnectionString(associatedDatabaseId);
                    using (SqlConnection connection = new SqlConnection(auditDBConnString))
                    {
                        connection.Open();

                        string cmd = "AuditTrailEventDefUpdateV2";

                        using (SqlCommand cmdUpdateEventDefinition = CreateCommand(connection, cmd, true))
                        {
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@ProductName", productName));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@ProductVendor", productVendor));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@ProductVersion", productVersion));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@Category", category));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@EventID", eventID));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@EventName", eventName));
                            // Level, Result and Type are value types, so they can never arrive as
                            // null. The "can accept null" notes on the parameters cannot apply to
                            // them, and they are always sent.
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@Level", level));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            // A null string is sent as DBNull, which the audit store procedure
                            // takes as "keep the existing format strings". An empty string would
                            // overwrite them.
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@EventFormatStrings", eventFormatStrings != null ? (object)eventFormatStrings : System.DBNull.Value));
                            // The same null rule applies here: DBNull keeps the stored parameters.
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@EventParameters", eventParameters != null ? (object)eventParameters : System.DBNull.Value));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@Result", result));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@Type", type));
                            cmdUpdateEventDefinition.Parameters.Add(new SqlParameter("@HasRole", hasRole));
                            // The audit store procedure reports its outcome through this output
                            // parameter, which is read back into status after execution.
                            SqlParameter param = new SqlParameter("@Status", SqlDbType.Int);
                            param.Direction = ParameterDirection.Output;
                            cmdUpdateEventDefinition.Parameters.Add(param);

                            cmdUpdateEventDefinition.ExecuteNonQuery();

                            // The output is looked up by the Status entry of Variables, so that
                            // entry and this parameter must stay in step.
                            SqlHelper.GetValue<int>(cmdUpdateEventDefinition, Variables.Status, ref status);

                            // A failure code from the audit store is kept in status and also
                            // raised as an exception.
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
                status = status_DatabaseNotAvailable;
                throw;
            }
        }
    }
}
