using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;
using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>Deletes an audit trail event associated with the specified audit trail store database</summary>
    public class DeleteAuditTrailEvent
        : GatewayStoredProcedure<DeleteAuditTrailEvent, DeleteAuditTrailEvent.Input, DeleteAuditTrailEvent.Output, DeleteAuditTrailEvent.Variables>
    {
        /// <summary>Deletes an audit trail event associated with the specified audit trail store database</summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreDatabaseId, long auditTrailEventUniqueId, out int count)
        {
            // The version is checked before the permission check, so an outdated client fails
            // without the access right being evaluated.
            CheckVersion(clientVersion);

            // Set some sensible default values
            count = 0;
            // Check to see if they could do this.
            AccessRight access = new AccessRight();
            // The permission check runs before any connection is made, so an unauthorized caller
            // never reaches the audit store.
            if (!access.CanDeleteAuditTrailEvents)
            {
                // count stays 0 if execution continues past this call.
                RaiseUnauthorizedException("You have no permission to delete audit trail events");
            }

            try
            {
                // Extract the connection string to use to connect to the audit store. 
                string connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                // This is the partial name of the procedure in the audit store that CreateCommand
                // completes.
                string name = "DeleteAuditTrailEvent";
                // Create the connection that this command will execute on
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Create the procedure using the partial object name
                    using (SqlCommand command = StoredProcedure<DeleteAuditTrailEvent, Input, Output, Variables>.CreateCommand(connection, name, true))
                    {
                        // auditStoreDatabaseId only picks the connection string; only the event ID
                        // is passed to the audit store procedure.
                        command.Parameters.Add(new SqlParameter("@AuditTrailEventUniqueId", auditTrailEventUniqueId));
                        // The Int type matches OutputMapping(2, SqlDbType.Int) on Output.Count.
                        var countParamter = new SqlParameter("@Count", System.Data.SqlDbType.Int);
                        // Set up the output parameters
                        countParamter.Direction = System.Data.ParameterDirection.Output;
                        command.Parameters.Add(countParamter);
                        // No rows are expected back; the deletion result is read from @Count after
                        // the call.
                        command.ExecuteNonQuery();
                        // Extract the SQL output parameters from the command and store them in the out variables
                        SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException e)
            {
                // If a SQL error occurs, count keeps its default of 0 unless RaiseError throws.
                RaiseError(e);
            }
        }

        /// <summary>Input</summary>
        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreDatabaseId;
            [InputMapping(1)]
            public long AuditTrailEventUniqueId;

            /// <summary>Constructor</summary>
            public Input(int auditStoreDatabaseId, long auditTrailEventUniqueId)
            {
                this.AuditStoreDatabaseId = auditStoreDatabaseId;
                this.AuditTrailEventUniqueId = auditTrailEventUniqueId;
            }
        }


        /// <summary>Output</summary>
        public struct Output
        {
            /// <summary>
            /// Index 2 is the out count, which follows the two inputs in the StoredProcedure
            /// signature.
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>Local variables</summary>
        public enum Variables
        {
            [Variable(Direction.Input)]  AuditStoreDatabaseId,
            [Variable(Direction.Input)]  AuditTrailEventUniqueId,
            [Variable(Direction.Output)] Count,
        }
    }
}
