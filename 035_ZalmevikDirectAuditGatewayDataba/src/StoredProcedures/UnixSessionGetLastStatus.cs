/*
 * Returns the latest recorded state of one Unix session from the audit store database the caller
 * names. The client version is checked first, then read permission on the session, and only then
 * is a connection opened and a one-row query run. The Input values fill the query parameters named
 * by Variables, and Output shapes the returned row. SQL errors from the query are passed to
 * RaiseError.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetLastStatus : GatewayStoredProcedure<UnixSessionGetLastStatus, UnixSessionGetLastStatus.Input, UnixSessionGetLastStatus.Output, UnixSessionGetLastStatus.Variables>
    {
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
            /// Maps to UStatus column index 2, the single column the query selects.
            /// </summary>
            [ColumnMapping(typeof (UStatus), 2)]
            public SessionStatus State;
        }

        /// <summary>
        /// Members follow the same order as Input's InputMapping indices: session id first, audit
        /// database id second.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user"), SqlProcedure(Name = "UnixSessionGetLastStatus")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            // Read permission is checked here, while UnixSessionGetSession and the frame search
            // check replay permission.
            if (!CanReadAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read this Unix session");
            }

            // Select
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                Enum sessionIdName = Status.SessionId;

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // TOP(1) with ORDER BY Time DESC keeps only the newest status row for the
                    // session, and a session with no status rows gives an empty result. NOLOCK
                    // reads without waiting on writers' locks, so the row returned may not be
                    // committed yet.
                    string text = Build("SELECT TOP(1)", UStatus.State, "FROM", typeof (UStatus), "WITH (NOLOCK)",
                                        "WHERE", sessionIdName, "=", Variables.Session_Id, "ORDER BY",
                                        UStatus.Time, "DESC");

                    using (SqlCommand command = CreateCommand(connection, text))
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
