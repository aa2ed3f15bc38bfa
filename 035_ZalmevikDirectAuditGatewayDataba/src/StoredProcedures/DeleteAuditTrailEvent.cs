/*
 * Deletes one audit trail event from an audit store database. After the version check it requires
 * the delete right from AccessRight. It then opens a connection to the store resolved from its id,
 * calls that database's DeleteAuditTrailEvent procedure with the event's unique id, and returns
 * the procedure's @Count output. A SqlException from any of these steps is passed to RaiseError.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DeleteAuditTrailEvent : GatewayStoredProcedure<DeleteAuditTrailEvent, DeleteAuditTrailEvent.Input, DeleteAuditTrailEvent.Output, DeleteAuditTrailEvent.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.AuditStoreDatabaseId)]public int AuditStoreDatabaseId;
            [InputMapping((int)Variables.AuditTrailEventUniqueId)]public long AuditTrailEventUniqueId;
            public Input(int auditStoreDatabaseId, long auditTrailEventUniqueId)
            {
                AuditStoreDatabaseId = auditStoreDatabaseId;
                AuditTrailEventUniqueId = auditTrailEventUniqueId;
            }
        }
        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }
        public enum Variables
        {
            [Variable(Direction.Input)] AuditStoreDatabaseId,
            [Variable(Direction.Input)] AuditTrailEventUniqueId,
            [Variable(Direction.Output)] Count,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
            int auditStoreDatabaseId,
            long auditTrailEventUniqueId,
            out int count)
        {
            CheckVersion(clientVersion);
            // Count starts at 0, so a SqlException caught before the output is read leaves it at
            // 0.
            count = 0;

            // The rights check uses a new AccessRight instance and happens before any connection
            // to the store is opened.
            AccessRight accessRight = new AccessRight();
            if (!accessRight.CanDeleteAuditTrailEvents)
            {
                RaiseUnauthorizedException("You have no permission to delete audit trail events");
            }
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                string sprocName = "DeleteAuditTrailEvent";
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, sprocName, true))
                    {
                        // The id is passed as an object value, so the parameter type is inferred
                        // from the long as bigint.
                        cmd.Parameters.Add(new SqlParameter("@AuditTrailEventUniqueId", (object)auditTrailEventUniqueId));
                        // The remote procedure fills @Count, which is read into count through
                        // Variables.Count after execution.
                        cmd.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        cmd.ExecuteNonQuery();
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                RaiseError(sqlEx);
            }
        }
    }
}
