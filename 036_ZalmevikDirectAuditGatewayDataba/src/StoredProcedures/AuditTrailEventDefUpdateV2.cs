/*
 * Forwards one event-definition update to the audit store database associated with the current
 * context. It checks that the caller may manage the associated audit store, then resolves that
 * store's database id and connection string. It calls the procedure of the same name there with
 * every input plus an @Status output, and throws when the returned status is not success.
 * SqlExceptions from the rights check and from the remote call are mapped to separate status codes
 * before being rethrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditTrailEventDefUpdateV2 :
        GatewayStoredProcedure<AuditTrailEventDefUpdateV2, AuditTrailEventDefUpdateV2.Input, AuditTrailEventDefUpdateV2.Output, AuditTrailEventDefUpdateV2.Variables>
    {
        #region Status
        // this is how we return things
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

        #region Input / Output / Variables
        /// <summary>
        /// Holds the procedure's inputs other than clientVersion, in the same order as the
        /// parameters; each field is tied to its Variables entry through InputMapping.
        /// </summary>
        public struct Input
        {
            [InputMapping(AuditTrailEventDefUpdateV2.Variables.ProductName)]
            public string ProductName;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.ProductVendor)]
            public string ProductVendor;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.ProductVersion)]
            public string ProductVersion;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.Category)]
            public string Category;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.EventID)]
            public int EventID;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.EventName)]
            public string EventName;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.Level)]
            public short Level;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.ParameterCount)]
            public short ParameterCount;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.EventFormatStrings)]
            public string EventFormatStrings;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.EventParameters)]
            public string EventParameters;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.Result)]
            public int Result;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.Type)]
            public int Type;

            [InputMapping(AuditTrailEventDefUpdateV2.Variables.HasRole)]
            public Boolean HasRole;

            public Input(string productName,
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
                         Boolean hasRole
                         )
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
            [OutputMapping(AuditTrailEventDefUpdateV2.Variables.Status, SqlDbType.SmallInt)]
            public short Status;
        }

        /// <summary>
        /// Thirteen inputs matching the Input fields, followed by the single Status output.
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

            [Variable(Direction.Input)]
            Result,

            [Variable(Direction.Input)]
            Type,

            [Variable(Direction.Input)]
            HasRole,

            [Variable(Direction.Output)]
            Status
        }
        #endregion

        #region CLR Stored Procedure
        /// <summary>
        /// Two outcomes are reported only through status, without an exception: a denied rights
        /// check returns status_NoPermission (-10), and a missing store database leaves
        /// status_DatabaseNotAvailable (-9) and skips the remote call.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditTrailEventDefUpdateV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
                         ExecuteBy = "user")]
        public static void StoredProcedure
        (   // input
            string clientVersion,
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
            Boolean hasRole, 
            // output
            out int status
        )
        {
            status = status_Success;
            CheckVersion(clientVersion);

            // security check
            int auditStoreId;
            try
            {
                // A SqlException from the store lookup or the rights check is reported as
                // status_NoAuditStore (-8) and rethrown.
                auditStoreId = AuditTrailEventUtil.GetAssociatedAuditStore();

                AccessRight access = new AccessRight();
                bool bAccess = access.CanManageAuditStore(auditStoreId);
                if (!bAccess)
                {
                    status = status_NoPermission;
                    return;
                }
            }
            catch (SqlException )
            {
                status = status_NoAuditStore;
                throw;
            }
            
            // This call sits outside both try blocks, so a SqlException raised here propagates
            // without its own status code.
            int auditStoreDatabaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            if (auditStoreDatabaseId == 0)
            {
                status = status_DatabaseNotAvailable; 
            }

            try
            {
                // Only false when the database id was 0 just above, since every other non-success
                // case has already returned or thrown.
                if(status == status_Success)
                {
                    string connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        string product = "AuditTrailEventDefUpdateV2";
                        using (SqlCommand cmd = CreateCommand(connection, product, true))
                        {
                            cmd.Parameters.Add(new SqlParameter("@ProductName", productName));
                            cmd.Parameters.Add(new SqlParameter("@ProductVendor", productVendor));
                            cmd.Parameters.Add(new SqlParameter("@ProductVersion", productVersion));
                            cmd.Parameters.Add(new SqlParameter("@Category", category));
                            cmd.Parameters.Add(new SqlParameter("@EventID", eventID));
                            cmd.Parameters.Add(new SqlParameter("@EventName", eventName));
                            cmd.Parameters.Add(new SqlParameter("@Level", level));
                            cmd.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            // ADO.NET does not send a parameter whose Value is null, so these two
                            // optional strings are passed as DBNull.Value to reach the remote
                            // procedure as SQL NULL.
                            cmd.Parameters.Add(new SqlParameter("@EventFormatStrings", eventFormatStrings == null ? DBNull.Value : eventFormatStrings));
                            cmd.Parameters.Add(new SqlParameter("@EventParameters", eventParameters == null ? DBNull.Value : eventParameters));
                            cmd.Parameters.Add(new SqlParameter("@Result", result));
                            cmd.Parameters.Add(new SqlParameter("@Type", type));
                            cmd.Parameters.Add(new SqlParameter("@HasRole", hasRole));

                            // Output parameter through which the remote procedure reports its own
                            // status code.
                            SqlParameter result_status = new SqlParameter("@Status", System.Data.SqlDbType.Int);
                            result_status.Direction = ParameterDirection.Output;
                            cmd.Parameters.Add(result_status);

                            cmd.ExecuteNonQuery();

                            // status is handed by reference to SqlHelper.GetValue together with
                            // Variables.Status. Any value other than status_Success afterwards
                            // raises an exception carrying that code.
                            SqlHelper.GetValue<int>(cmd, Variables.Status, ref status);
                            if (status != status_Success)
                            {
                                throw new Exception("Failed to update event definitions. Status: " + status.ToString());
                            }
                        }
                    }
                }
            }
            catch(SqlException)
            {
                status = status_DatabaseNotAvailable;
                throw;
            }
        }
        #endregion
    }
}
