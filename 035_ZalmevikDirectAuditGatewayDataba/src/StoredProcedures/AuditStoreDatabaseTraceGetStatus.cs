/*
 * Reports the trace ID and enabled flag of one audit store database through a SQL CLR stored
 * procedure. It first checks the client version and whether the caller may manage that database's
 * trace. It then opens a separate connection to the database and runs its TraceGetStatus procedure
 * with two output parameters, copying them into the out values. Variables, Input and Output
 * describe the same three parameters to the GatewayStoredProcedure base, with mapping indexes 0, 1
 * and 2.
 */
using System.Data.SqlClient;
using System.Data;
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
    public class AuditStoreDatabaseTraceGetStatus : GatewayStoredProcedure<AuditStoreDatabaseTraceGetStatus, AuditStoreDatabaseTraceGetStatus.Input, AuditStoreDatabaseTraceGetStatus.Output, AuditStoreDatabaseTraceGetStatus.Variables>
    {
        /// <summary>
        /// The TraceId and Enabled members also serve as the keys used to read the command's output
        /// parameters back.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
            [Variable(Direction.Output)]
            TraceId,
            [Variable(Direction.Output)]
            Enabled,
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

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int TraceId;
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Enabled;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out int traceId, out bool enabled)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabaseTrace(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseTraceGetStatus stored procedure.");
            }

            // C# requires both out parameters to be assigned on every return path, including
            // through the catch branch; 0 and false hold until the remote call fills them.
            traceId = 0;
            enabled = false;

            try
            {
                // The remote procedure runs in the audit store database chosen by databaseId, so
                // it is reached through its own connection string rather than the current one.
                string onlineConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection onlineConnection = new SqlConnection(onlineConnectionString))
                {
                    onlineConnection.Open();
                    using (SqlCommand cmd = CreateCommand(onlineConnection, "TraceGetStatus", true))
                    {
                        cmd.Parameters.Add(new SqlParameter("@TraceId", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        cmd.Parameters.Add(new SqlParameter("@Enabled", SqlDbType.Bit) { Direction = ParameterDirection.Output });

                        cmd.ExecuteNonQuery();

                        SqlHelper.GetValue(cmd, Variables.TraceId, ref traceId);
                        SqlHelper.GetValue(cmd, Variables.Enabled, ref enabled);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled here; any other exception type propagates
                // unchanged.
                RaiseError(ex);
            }
        }
    }
}
