/*
 * Reads every column of every event stored for one Windows session from the audit store selected
 * by the audit database id, ordered by sequence number. The procedure first checks the client
 * version and that the caller may replay the session. It then builds the query text, binds the
 * values from Input and hands the command to Execute. Unlike the other procedures in this set, it
 * joins no DesktopInfo table and returns no desktop name or role.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    #region Stored Procedures

    // the following sp are kept for backward compatibilty
    [Obsolete("19.35.0.0")]
    public class WindowsSessionGetEvents : GatewayStoredProcedure<WindowsSessionGetEvents,
                                                        WindowsSessionGetEvents.Input,
                                                        WindowsSessionGetEvents.Output,
                                                        WindowsSessionGetEvents.Variables>
    {
        /// <summary>
        /// The procedure is exposed under this name. Both the version check and the
        /// replay-permission check come before any database access.
        /// </summary>
        [SqlProcedure(Name = "WindowsSessionGetEvents")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // WITH (NOLOCK) sits on WashEvent, so rows are read without waiting on locks held by
            // concurrent writers and may include uncommitted events. The WHERE clause compares
            // against the SessionId variable rather than a literal value, so the session id is
            // supplied through the parameters added below.
            string sql = Build(new object[]
                {
                    // Get events for the session ordered by the SequenceNumber
                    "SELECT", AllColumns,
                    "FROM",typeof(WashEvent), "WITH (NOLOCK)",
                    "WHERE", WashEvent.SessionId, "=", Variables.SessionId,
                    "ORDER BY", WashEvent.SequenceNumber
                });

            try
            {
                string connStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                // The connection and the command are both disposed when Execute returns or throws.
                using (SqlConnection connection = new SqlConnection(connStr))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, sql))
                    {
                        // Prepare the input parameter
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));

                        Execute(cmd);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // Only SqlException is handed to RaiseError; exceptions of other types propagate
                // unchanged.
                RaiseError(sqlEx);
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
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Fields follow WashEvent columns 1 to 13 in order. These mapping numbers have to stay
        /// aligned with the columns that the query returns.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(WashEvent), 1)]
            public Guid SessionId;

            [ColumnMapping(typeof(WashEvent), 2)]
            public int SequenceNumber;

            [ColumnMapping(typeof(WashEvent), 3)]
            public long SystemTime;

            [ColumnMapping(typeof(WashEvent), 4)]
            public long TimeStamp;

            [ColumnMapping(typeof(WashEvent), 5)]
            public WashEventType Event;

            [ColumnMapping(typeof(WashEvent), 6)]
            public Int32 Pid;

            [ColumnMapping(typeof(WashEvent), 7)]
            public Int64 WindowId;

            [ColumnMapping(typeof(WashEvent), 8)]
            public string Module;

            [ColumnMapping(typeof(WashEvent), 9)]
            public string Text;

            [ColumnMapping(typeof(WashEvent), 10)]
            public int X;

            [ColumnMapping(typeof(WashEvent), 11)]
            public int Y;

            [ColumnMapping(typeof(WashEvent), 12)]
            public int Width;

            [ColumnMapping(typeof(WashEvent), 13)]
            public int Height;
        }

        public enum Variables
        {
            [VariableAttribute(Direction.Input)]
            SessionId,

            [VariableAttribute(Direction.Input)]
            AuditDatabaseId
        }
    }

    #endregion
}
