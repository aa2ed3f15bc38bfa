/*
 * Exports trace data from the audit store database selected by databaseId and streams it directly
 * to the caller as a result set. After the version check and the trace-permission check, the six
 * inputs are passed to the remote TraceExport procedure, and its reader is forwarded through
 * SqlContext.Pipe rather than being collected here first. Input mirrors the procedure's arguments,
 * and its InputMapping indexes 0 to 5 follow the order of Variables. One SQL error number ends the
 * call without raising an error.
 */
using System;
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
    public partial class AuditStoreDatabaseTraceExport : GatewayStoredProcedure<AuditStoreDatabaseTraceExport, AuditStoreDatabaseTraceExport.Input, AuditStoreDatabaseTraceExport.Output, AuditStoreDatabaseTraceExport.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
            [Variable(Direction.Input)]
            TraceFile,
            [Variable(Direction.Input)]
            FromDateTime,
            [Variable(Direction.Input)]
            ToDateTime,
            [Variable(Direction.Input)]
            SessionLoginNames,
            [Variable(Direction.Input)]
            HostNames
        }

        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;

            [InputMapping(1)]
            public string TraceFile;

            [InputMapping(2)]
            public DateTime FromDateTime;

            [InputMapping(3)]
            public DateTime ToDateTime;

            [InputMapping(4)]
            public string SessionLoginNames;

            [InputMapping(5)]
            public string HostNames;

            public Input(int databaseId, string traceFile, DateTime fromDateTime, DateTime toDateTime, string sessionLoginNames, string hostNames)
            {
                DatabaseId = databaseId;
                TraceFile = traceFile;
                FromDateTime = fromDateTime;
                ToDateTime = toDateTime;
                SessionLoginNames = sessionLoginNames;
                HostNames = hostNames;
            }
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, string traceFile, DateTime fromDateTime, DateTime toDateTime, string sessionLoginNames, string hostNames)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabaseTrace(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseTraceExport stored procedure.");
            }

            try
            {
                string onlineConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection onlineConnection = new SqlConnection(onlineConnectionString))
                {
                    onlineConnection.Open();
                    using (SqlCommand cmd = CreateCommand(onlineConnection, "TraceExport", true))
                    {
                        // traceFile, fromDateTime and toDateTime are passed through as given;
                        // DateTime is a value type, so the two time bounds can never be null.
                        cmd.Parameters.Add(new SqlParameter("@TraceFile", traceFile) { Direction = ParameterDirection.Input });
                        cmd.Parameters.Add(new SqlParameter("@FromDateTime", fromDateTime) { Direction = ParameterDirection.Input });
                        cmd.Parameters.Add(new SqlParameter("@ToDateTime", toDateTime) { Direction = ParameterDirection.Input });
                        // ADO.NET treats a SqlParameter whose Value is C# null as not supplied, so
                        // the two optional filters are mapped to DBNull.Value to reach TraceExport
                        // as SQL NULL. For example, hostNames == null sends @HostNames = NULL.
                        cmd.Parameters.Add(new SqlParameter("@SessionLoginNames", sessionLoginNames != null ? (object)sessionLoginNames : System.DBNull.Value) { Direction = ParameterDirection.Input });
                        cmd.Parameters.Add(new SqlParameter("@HostNames", hostNames != null ? (object)hostNames : System.DBNull.Value) { Direction = ParameterDirection.Input });

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Send streams each row from the reader to the client of this CLR
                            // procedure while the remote connection is still open, which is why it
                            // sits inside all three using blocks.
                            SqlContext.Pipe.Send(reader);
                        }
                    }
                }

            }
            catch (SqlException ex)
            {
                // A SqlException numbered 19049 makes the procedure return without calling
                // RaiseError; any other error number is raised.
                if (ex.Number == 19049)
                {
                    return;
                }

                RaiseError(ex);
            }
        }
    }
}
