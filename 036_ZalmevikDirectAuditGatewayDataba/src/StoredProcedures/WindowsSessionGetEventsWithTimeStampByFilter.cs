/*
 * Returns the events of one recorded Windows session together with the desktop name and role used.
 * It applies the same optional text, application, desktop name, audit flag and event type filters
 * as the V2_1 filter procedure. It also keeps only events whose TimeStamp is strictly greater than
 * the given timestamp. The rows use the WindowsSessionGetEventsV2_1.Output shape. Work proceeds in
 * a fixed order: client version check, replay permission check, SQL assembly, then execution
 * against the audit store database selected by auditDatabaseId.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionGetEventsWithTimeStampByFilter : GatewayStoredProcedure
        <
            WindowsSessionGetEventsWithTimeStampByFilter, WindowsSessionGetEventsWithTimeStampByFilter.Input, WindowsSessionGetEventsV2_1.Output, WindowsSessionGetEventsWithTimeStampByFilter.Variables
        >
    {
        /// <summary>
        /// Timestamp is added last, at index 7, after AuditDatabaseId; the Variables enum gains a
        /// matching final member.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public string Application;
            [InputMapping(2)]
            public string Text;
            [InputMapping(3)]
            public string Type;
            [InputMapping(4)]
            public string DesktopName;
            [InputMapping(5)]
            public string Audited;
            [InputMapping(6)]
            public Int32 AuditDatabaseId;
            [InputMapping(7)]
            public Int64 Timestamp;

            public Input(Guid sessionId, string application, string text, string type, string desktopName, string audited, Int32 auditDatabaseId, Int64 timestamp)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Application = application;
                Text = text;
                Type = type;
                DesktopName = desktopName;
                Audited = audited;
                Timestamp = timestamp;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

            [Variable(Direction.Input)]
            Application,

            [Variable(Direction.Input)]
            Text,

            [Variable(Direction.Input)]
            Type,

            [Variable(Direction.Input)]
            DesktopName,

            [Variable(Direction.Input)]
            Audited,

            [Variable(Direction.Input)]
            AuditDatabaseId,

            [Variable(Direction.Input)]
            Timestamp,
        }

        [SqlProcedure(Name = "WindowsSessionGetEventsWithTimeStampByFilter")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string application, string text, string type, string desktopName, string audited, Int32 auditDatabaseId, Int64 timestamp)
        {
            // The version check and the replay permission check come before any SQL work.
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // Unlike the optional filters, the timestamp condition is always present. Given a
            // timestamp of 500, an event stamped 500 is excluded and one stamped 501 is included.
            // Results are still ordered by SequenceNumber, not by timestamp. A null Text or
            // Application becomes '%', so it matches any non-null value. Events without a desktop
            // row keep null desktop columns, unless a desktopName filter is given. With @Audited =
            // 1, events with a null IsAudit also match.
            string sql = Build
            (
                "SELECT", AllColumns, ",", DesktopInfo.DesktopName, ",", DesktopInfo.RoleUsed,
                "FROM", typeof(WashEvent),
                "LEFT OUTER JOIN ", typeof(DesktopInfo), "WITH (NOLOCK)",
                "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                "WHERE", WashEvent.SessionId, "=", Variables.SessionId,
                "AND", WashEvent.Text, "like", "isnull(", Variables.Text, ",'%')",
                "AND", WashEvent.Module, "like", "isnull(", Variables.Application, ",'%')",
                string.IsNullOrEmpty(desktopName) ? string.Empty : Build("AND", DesktopInfo.DesktopName, "like", "isnull(", Variables.DesktopName, ",'%')"),
                string.IsNullOrEmpty(audited) ? string.Empty : Build("AND", "(", Variables.Audited, "=", WashEvent.IsAudit, "OR", "(", Variables.Audited, "= 1", "AND", WashEvent.IsAudit, "is null))"),
                string.IsNullOrEmpty(type) ? string.Empty : Build("AND", WashEvent.Event, "in (", ValidateTypeList(type), ")"),
                "AND", WashEvent.TimeStamp, ">", Variables.Timestamp,
                "ORDER BY", WashEvent.SequenceNumber
            );

            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (SqlCommand cmd = CreateCommand(cn, sql))
                    {
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, application, text, type, desktopName, audited, auditDatabaseId, timestamp)));

                        Execute(cmd);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Each trimmed comma-separated item must parse as a long or an ArgumentException is
        /// thrown. On success the unchanged string is returned for insertion into the IN clause, so
        /// "3,5" yields "in ( 3,5 )"-style text.
        /// </summary>
        private static string ValidateTypeList(string type)
        {
            foreach (string item in type.Split(','))
            {
                long value;
                if (!long.TryParse(item.Trim(), out value))
                {
                    throw new ArgumentException("Invalid event type list", "type");
                }
            }
            return type;
        }
    }
}
