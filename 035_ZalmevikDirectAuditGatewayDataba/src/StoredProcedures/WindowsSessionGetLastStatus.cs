/*
 * Reports the latest state recorded for a Windows session, read from the Status table of the audit
 * store database chosen by auditDatabaseId. It requires read permission rather than replay
 * permission and builds a one-row query ordered by Status.Time descending. It then binds the
 * session id and database id as parameters and passes the command to Execute, and a SqlException
 * is handed to RaiseError.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionGetLastStatus : GatewayStoredProcedure<WindowsSessionGetLastStatus, WindowsSessionGetLastStatus.Input, WindowsSessionGetLastStatus.Output, WindowsSessionGetLastStatus.Variables>
    {
        public enum Variables
        {
            /// <summary>
            /// The query text refers to this parameter as Session_Id. It pairs with Input.SessionId
            /// at position 0.
            /// </summary>
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
            }
        }
        public struct Output
        {
            /// <summary>
            /// Only Status column 2 is mapped, typed as SessionStatus, matching the single State
            /// column the query selects.
            /// </summary>
            [ColumnMapping(typeof(Status), 2)]
            public SessionStatus State;
        }

        [StoredProcedure(ExecuteAs= WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "WindowsSessionGetLastStatus")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            // Read permission suffices here, while the event search and timeline procedures check
            // replay permission.
            if (!CanReadAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read this Windows session");
            }
            // TOP(1) with ORDER BY Time DESC returns the newest status row. A session with no
            // Status rows yields an empty result. If two rows share the latest Time, the query
            // does not fix which one comes back.
            string sql = Build("SELECT TOP(1)",
             Status.State,
             "FROM", typeof(Status), "WITH (NOLOCK)",
             "WHERE", Status.SessionId, "=", Variables.Session_Id,
             "ORDER BY",
              Status.Time,
              "DESC");
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
