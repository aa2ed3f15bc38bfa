/*
 * Returns the events of one Windows session recorded after a given timestamp, ordered by sequence
 * number, with their desktop name and role. It first runs the same client version and replay
 * permission checks as the other session procedures. StoredProcedure then builds the query with
 * Build and binds sessionId, auditDatabaseId and timestamp through Input and Parameters. It runs
 * the command on the audit store chosen by auditDatabaseId, and each row takes the shape of
 * WindowsSessionGetEventsV2_1.Output.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class WindowsSessionGetEventsWithTimestamp : GatewayStoredProcedure<WindowsSessionGetEventsWithTimestamp, WindowsSessionGetEventsWithTimestamp.Input, WindowsSessionGetEventsV2_1.Output, WindowsSessionGetEventsWithTimestamp.Variables>
    {
        [SqlProcedure(Name = "WindowsSessionGetEventsWithTimestamp")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, long timestamp)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // The timestamp filter is a strict greater-than on WashEvent.TimeStamp. With timestamp
            // 500, an event stamped 500 is left out and one stamped 501 is returned.
            string sql = Build(
                "SELECT", AllColumns, ",[DesktopInfo].[DesktopName],[DesktopInfo].[RoleUsed]",
                "FROM", typeof(WashEvent),
                "LEFT OUTER JOIN ", typeof(DesktopInfo), "WITH (NOLOCK)",
                "ON [WashEvent].[DesktopGuid] = [DesktopInfo].[DesktopGuid]",
                "WHERE", "[WashEvent].[SessionId]", "=", Variables.SessionId,
                "AND", WashEvent.TimeStamp, ">", Variables.Timestamp,
                "ORDER BY", "[WashEvent].[SequenceNumber]");

            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var command = CreateCommand(conn, sql))
                    {
                        // Parameters maps the three Input fields by their InputMapping indexes 0
                        // to 2.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, timestamp)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException exp)
            {
                // Only SqlException is handed to RaiseError, and any other exception propagates.
                RaiseError(exp);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            /// <summary>
            /// This value is compared against the Int64 TimeStamp column of WashEvent.
            /// </summary>
            [InputMapping(2)]
            public long Timestamp;

            public Input(Guid sessionId, int auditDatabaseId, long timestamp)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
                this.Timestamp = timestamp;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            Timestamp
        }
    }
}
