/*
 * Lists the trace files of the audit store database selected by databaseId by running the remote
 * TraceGetFiles procedure and forwarding its result set unchanged to the caller. The steps match
 * the other trace procedures: version check, trace-permission check, a connection from the id's
 * connection string, then the remote call. Output describes that result set as a single string
 * column, TraceFile, at index 0 of SqlTrace.TraceGetFilesResultset.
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
    public class AuditStoreDatabaseTraceGetFiles : GatewayStoredProcedure<AuditStoreDatabaseTraceGetFiles, AuditStoreDatabaseTraceGetFiles.Input, AuditStoreDatabaseTraceGetFiles.Output, AuditStoreDatabaseTraceGetFiles.Variables>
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

        public struct Output
        {
            [ColumnMapping(typeof(SqlTrace.TraceGetFilesResultset), 0)]
            public string TraceFile;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            CheckVersion(clientVersion);

            // No connection string is looked up until this permission test has passed.
            if (!CanManageAuditStoreDatabaseTrace(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseTraceGetFiles stored procedure.");
            }

            try
            {
                string onlineConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection onlineConnection = new SqlConnection(onlineConnectionString))
                {
                    onlineConnection.Open();
                    using (SqlCommand cmd = CreateCommand(onlineConnection, "TraceGetFiles", true))
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Rows go to the client as the reader yields them, so an empty file
                            // list reaches the caller as an empty result set rather than as an
                            // error.
                            SqlContext.Pipe.Send(reader);
                        }
                    }
                }

            }
            catch (SqlException ex)
            {
                // Only SqlException is routed through RaiseError; other exception types propagate
                // as thrown.
                RaiseError(ex);
            }
        }
    }
}
