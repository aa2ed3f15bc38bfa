/*
 * Reads the latest state recorded for one Windows session from the Status table of the audit store
 * chosen by auditDatabaseId. Unlike the replay searches, it asks for read permission rather than
 * replay permission. Status rows are ordered by Time descending and only the first is kept. The
 * result is therefore one row with a single State column, or no row when the session has no status
 * entries, and Output maps that column to a SessionStatus field.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionGetLastStatus : GatewayStoredProcedure<WindowsSessionGetLastStatus, WindowsSessionGetLastStatus.Input, WindowsSessionGetLastStatus.Output, WindowsSessionGetLastStatus.Variables>
    {
        [SqlProcedure(Name = "WindowsSessionGetLastStatus")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditDatabaseId)
        {
            // The version is checked, then read rights for the session, both before the query is
            // built.
            CheckVersion(clientVersion);
            if (!CanReadAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read this Windows session");
            }

            // Example: rows with Time 10, 20 and 30 give the State of the row at 30. When several
            // rows share the latest Time, nothing else orders them, so the server picks among
            // them.
            string sqlText = Build(
                "SELECT TOP(1)",
                Status.State,
                "FROM",
                typeof(Status),
                "WITH (NOLOCK)",
                "WHERE",
                Status.SessionId,
                "=",
                Variables.Session_Id,
                "ORDER BY",
                Status.Time,
                "DESC"
                );
            // Only SqlException is caught and handed to RaiseError.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sqlText))
                    {
                        // Input supplies Session_Id for the WHERE clause; AuditDatabaseId is bound
                        // too, though its only use in the SQL path is the connection string lookup
                        // above.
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

        #region Input/Output Parameters

        public struct Input
        {
            [InputMapping((int)Variables.Session_Id)]
            public Guid SessionId;
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        #region Output ===
        // Note: Output must be well ordered!
        public struct Output
        {
            [ColumnMapping(typeof(Status), (int)Status.State)]
            public SessionStatus State;
        }
        #endregion

        /// <summary>
        /// Session_Id is the member that both the WHERE clause and Input's InputMapping refer to.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }
        #endregion
    }
}
