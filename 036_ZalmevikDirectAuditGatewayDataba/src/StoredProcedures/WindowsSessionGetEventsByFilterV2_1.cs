/*
 * Returns the events of one recorded Windows session from the audit store, filtered by text,
 * application module and optional event types as before. Each event is also joined to its desktop
 * record, which adds the desktop name and role used, and optional filters on desktop name and
 * audit flag are available. The order of work is the same: version check, replay permission check,
 * SQL assembly, then a connection to the audit store picked by auditDatabaseId where the
 * parameterised command runs. Each optional filter adds SQL only when its argument is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionGetEventsByFilterV2_1 : GatewayStoredProcedure
        <
            WindowsSessionGetEventsByFilterV2_1, WindowsSessionGetEventsByFilterV2_1.Input, WindowsSessionGetEventsV2_1.Output, WindowsSessionGetEventsByFilterV2_1.Variables
        >
    {
        /// <summary>
        /// Field indexes 0 to 6 follow the Variables member order, with DesktopName and Audited
        /// placed between Type and AuditDatabaseId.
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

            public Input(Guid sessionId, string application, string text, string type, string desktopName, string audited, Int32 auditDatabaseId)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Application = application;
                Text = text;
                Type = type;
                DesktopName = desktopName;
                Audited = audited;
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
        }

        [SqlProcedure(Name = "WindowsSessionGetEventsByFilterV2_1")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string application, string text, string type, string desktopName, string audited, Int32 auditDatabaseId)
        {
            // Both checks run before the SQL is assembled or the audit store is contacted.
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // The LEFT OUTER JOIN keeps events that have no DesktopInfo row and gives them a null
            // desktop name and role. Once a desktopName filter is added, however, LIKE against
            // that null fails and those events drop out. The NOLOCK hint follows DesktopInfo, so
            // it applies to that table only. With @Audited = 1, events whose IsAudit is null match
            // along with those equal to 1. With 0, only events whose IsAudit is 0 match. The type
            // list goes into the text unparameterised, after validation.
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
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, application, text, type, desktopName, audited, auditDatabaseId)));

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
        /// Splits on commas and requires every trimmed item to parse as a long, then returns the
        /// original string. For example " 12,13 " passes and is placed into the IN list as-is,
        /// while an empty item such as in "12," throws ArgumentException.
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
