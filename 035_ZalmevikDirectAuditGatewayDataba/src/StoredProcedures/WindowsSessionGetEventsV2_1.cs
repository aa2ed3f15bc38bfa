/*
 * Returns every event row of one Windows session from its audit store database, ordered by
 * sequence number, together with the name and role of the desktop each event belongs to. As in the
 * older procedure, StoredProcedure checks the client version and replay permission first. It then
 * opens a connection chosen by auditDatabaseId and runs the query through Execute. Here the SQL is
 * a fixed string, and the parameters are created directly with InputParameter instead of from the
 * Input struct. Output adds the desktop Guid, the audit flag and two DesktopInfo columns to the
 * thirteen WashEvent fields.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class WindowsSessionGetEventsV2_1 : GatewayStoredProcedure<WindowsSessionGetEventsV2_1, WindowsSessionGetEventsV2_1.Input, WindowsSessionGetEventsV2_1.Output, WindowsSessionGetEventsV2_1.Variables>
    {
        [SqlProcedure(Name = "WindowsSessionGetEventsV2_1")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // The LEFT OUTER JOIN on DesktopGuid keeps an event even when no DesktopInfo row
            // matches, and the desktop columns are then null. The WITH (NOLOCK) hint sits on
            // DesktopInfo only, so WashEvent is read with normal locking.
            string sql = " SELECT "
                + " [WashEvent].[SessionId], [WashEvent].[SequenceNumber], [WashEvent].[SystemTime], [WashEvent].[TimeStamp],"
                + " [WashEvent].[Event], [WashEvent].[Pid], [WashEvent].[WindowId], [WashEvent].[Module], [WashEvent].[Text],"
                + " [WashEvent].[X], [WashEvent].[Y], [WashEvent].[Width], [WashEvent].[Height], [WashEvent].[DesktopGuid],"
                + " [WashEvent].[IsAudit], [DesktopInfo].[DesktopName], [DesktopInfo].[RoleUsed] "
                + " ,[DesktopInfo].[DesktopName],[DesktopInfo].[RoleUsed] "
                + " FROM  [WashEvent] "
                + " LEFT OUTER JOIN   [DesktopInfo]  WITH (NOLOCK) "
                + " ON [WashEvent].[DesktopGuid] = [DesktopInfo].[DesktopGuid] "
                + " WHERE  [WashEvent].[SessionId]  =  @SessionId "
                + " ORDER BY  [WashEvent].[SequenceNumber] ";

            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var command = CreateCommand(conn, sql))
                    {
                        // The name @SessionId must match the placeholder typed into the query
                        // string above, because nothing derives one from the other.
                        command.Parameters.AddRange(
                            new SqlParameter[] {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId),
                            });

                        Execute(command);
                    }
                }
            }
            catch (SqlException exp)
            {
                // Only SqlException is routed to RaiseError, and other exceptions propagate as
                // they are.
                RaiseError(exp);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// WindowsSessionGetEventsWithTimestamp also names this struct as its output type, so a
        /// change here alters the rows of both procedures.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(WashEvent), 1)]
            public Guid SessionId;

            [ColumnMapping(typeof(WashEvent), 2)]
            public Int32 SequenceNumber;

            [ColumnMapping(typeof(WashEvent), 3)]
            public Int64 SystemTime;

            [ColumnMapping(typeof(WashEvent), 4)]
            public Int64 TimeStamp;

            [ColumnMapping(typeof(WashEvent), 5)]
            public WashEventType Event;

            [ColumnMapping(typeof(WashEvent), 6)]
            public Int32 Pid;

            [ColumnMapping(typeof(WashEvent), 7)]
            public Int64 WindowId;

            [ColumnMapping(typeof(WashEvent), 8)]
            public String Module;

            [ColumnMapping(typeof(WashEvent), 9)]
            public String Text;

            [ColumnMapping(typeof(WashEvent), 10)]
            public Int32 X;

            [ColumnMapping(typeof(WashEvent), 11)]
            public Int32 Y;

            [ColumnMapping(typeof(WashEvent), 12)]
            public Int32 Width;

            [ColumnMapping(typeof(WashEvent), 13)]
            public Int32 Height;
            
            /// <summary>
            /// The same DesktopGuid column is the join key that links the event to its DesktopInfo
            /// row.
            /// </summary>
            [ColumnMapping(typeof(WashEvent), 14)]
            public Guid DesktopGuid;

            /// <summary>
            /// The field is nullable, so a row whose IsAudit column holds NULL can still be mapped.
            /// </summary>
            [ColumnMapping(typeof(WashEvent), 15)]
            public bool? IsAudit;

            /// <summary>
            /// DesktopName and RoleUsed map DesktopInfo columns 2 and 3, and they stay null when
            /// the left join finds no matching desktop.
            /// </summary>
            [ColumnMapping(typeof(DesktopInfo), 2)]
            public string DesktopName;

            [ColumnMapping(typeof(DesktopInfo), 3)]
            public string RoleUsed;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }
    }
}
