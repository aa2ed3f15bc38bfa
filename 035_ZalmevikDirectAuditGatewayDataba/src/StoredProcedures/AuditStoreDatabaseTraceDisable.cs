/*
 * Turns off tracing on the audit store database selected by databaseId. After the client version
 * check, CanManageAuditStoreDatabaseTrace decides whether the caller may do this. A connection is
 * then opened from the id's connection string, and the remote TraceDisable procedure runs with no
 * parameters and returns nothing.
 */
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

//System.Transactions.dll
using System.Transactions;

using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Views;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditStoreDatabaseTraceDisable : GatewayStoredProcedure<AuditStoreDatabaseTraceDisable, AuditStoreDatabaseTraceDisable.Input, AuditStoreDatabaseTraceDisable.Output, AuditStoreDatabaseTraceDisable.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId
        }

        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;

            public Input(int databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            CheckVersion(clientVersion);

            // The permission test runs before the connection string is looked up or any connection
            // is opened.
            if (!CanManageAuditStoreDatabaseTrace(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseTraceDisable stored procedure.");
            }

            try
            {
                string onlineConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection onlineConnection = new SqlConnection(onlineConnectionString))
                {
                    onlineConnection.Open();
                    using (SqlCommand cmd = CreateCommand(onlineConnection, "TraceDisable", true))
                    {
                        // Only the side effect matters, so ExecuteNonQuery is used and its
                        // affected-row count is ignored.
                        cmd.ExecuteNonQuery();
                    }
                }

            }
            catch (SqlException ex)
            {
                // Only SqlException is caught and passed to RaiseError; other exception types
                // propagate as thrown.
                RaiseError(ex);
            }
        }
    }
}
