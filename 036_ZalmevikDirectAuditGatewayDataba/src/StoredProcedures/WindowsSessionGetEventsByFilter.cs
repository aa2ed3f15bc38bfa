/*
 * Returns the events of one recorded Windows session from the audit store database. Events are
 * filtered by text, by application module and by an optional list of event type numbers, and
 * ordered by sequence number. The entry point first checks the client version and then the
 * caller's replay permission for the session. It then builds the SELECT text, opens a connection
 * to the audit store chosen by auditDatabaseId, and runs the command with parameters built from
 * the Input struct.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.35.0.0")]
    public class WindowsSessionGetEventsByFilter : GatewayStoredProcedure
        <
            WindowsSessionGetEventsByFilter, WindowsSessionGetEventsByFilter.Input, WindowsSessionGetEvents.Output, WindowsSessionGetEventsByFilter.Variables
        >
    {
        /// <summary>
        /// Holds the call's arguments; each InputMapping index gives the field's position and
        /// matches the order of the Variables members.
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
            public Int32 AuditDatabaseId;

            public Input(Guid sessionId, string application, string text, string type, Int32 auditDatabaseId)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Application = application;
                Text = text;
                Type = type;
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
            AuditDatabaseId,
        }

        [SqlProcedure(Name = "WindowsSessionGetEventsByFilter")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string application, string text, string type, Int32 auditDatabaseId)
        {
            // The version check and the permission check both come before any SQL is built or any
            // connection is opened.
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // A null Text or Application parameter becomes '%' through isnull, so that filter
            // matches any non-null column value, while rows whose column is null never satisfy
            // LIKE. The type list is pasted into the SQL text rather than passed as a parameter.
            // For that reason it is checked by ValidateTypeList first and left out entirely when
            // empty.
            string sql = Build
            (
                "SELECT", AllColumns,
                "FROM", typeof(WashEvent), "WITH (NOLOCK)",
                "WHERE", WashEvent.SessionId, "=", Variables.SessionId,
                "AND", WashEvent.Text, "like", "isnull(", Variables.Text, ",'%')",
                "AND", WashEvent.Module, "like", "isnull(", Variables.Application, ",'%')",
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
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, application, text, type, auditDatabaseId)));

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
        /// Accepts a comma-separated list only if every trimmed item parses as a long, and returns
        /// the input unchanged. For example "4, 7" passes, while "4,,7" or "4;7" throws
        /// ArgumentException.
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
