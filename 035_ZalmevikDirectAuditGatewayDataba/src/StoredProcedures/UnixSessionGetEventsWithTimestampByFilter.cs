/*
 * Returns the commands of one Unix session that match a LIKE pattern and have a TimeStamp strictly
 * greater than a caller-supplied value, ordered by sequence number. As in the other session
 * queries, it first checks the client version and replay permission, then looks up the audit store
 * by id. Build assembles the SQL from Tables.Command members and Variables placeholders, and
 * Parameters supplies the values from an Input struct. Input and Variables keep one order:
 * session, audit database, command, timestamp. Rows take the shape of UnixSessionGetEvents.Output.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetEventsWithTimestampByFilter : GatewayStoredProcedure<UnixSessionGetEventsWithTimestampByFilter, UnixSessionGetEventsWithTimestampByFilter.Input, UnixSessionGetEvents.Output, UnixSessionGetEventsWithTimestampByFilter.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "UnixSessionGetEventsWithTimestampByFilter")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string strCommand, long timestamp)
        {
            // The version check comes first, so an unsupported client never reaches the permission
            // lookup.
            CheckVersion(clientVersion);
            // User must have got permission for this session to replay it
            if (CanReplayAuditTrail(sessionId, auditDatabaseId) == false)
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }
            try
            {
                // Get connection string for auditstore database
                string auditStoreConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                // Build SQL statement dynamically to improve performance.
                var sessionIdColumn = Tables.Command.SessionId;
                var columnList = List(new object[] { Tables.Command.Command, Tables.Command.Sequence, Tables.Command.Time, Tables.Command.Id});
                var timeStampExpression = Build(new object[] { Tables.Command.TimeStamp});
                // The comparison is strict: with timestamp 1000, a row stamped 1000 is left out
                // and one stamped 1001 is returned. Passing the highest TimeStamp already received
                // therefore yields only later rows. Results are still sorted by Sequence, not by
                // TimeStamp. A null strCommand becomes '%', which matches any non-NULL Command.
                string SQL = Build(new object[] {
                    "SELECT", columnList, ",", timeStampExpression,
                    "FROM", typeof(Tables.Command), "WITH (NOLOCK)",
                    "WHERE", sessionIdColumn, "=", Variables.SessionId,
                    "AND", Tables.Command.Command, "like", "isnull(", Variables.Command, ",'%')",
                    "AND", Tables.Command.TimeStamp, ">", Variables.Timestamp,
                    "ORDER BY", Tables.Command.Sequence
                });
                using (SqlConnection connection = new SqlConnection(auditStoreConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, SQL))
                    {
                        // All four values, including timestamp, go in as parameters built from
                        // Input, not as SQL text.
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, strCommand, timestamp)));
                        Execute(cmd);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            [InputMapping(2)]
            public string Command;

            /// <summary>
            /// Index 3 lines up with Timestamp, the fourth Variables member, after the three that
            /// the other session queries share.
            /// </summary>
            [InputMapping(3)]
            public long Timestamp;

            public Input(Guid sessionId, int auditDatabaseId, string command, long timestamp)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Command = command;
                Timestamp = timestamp;
            }
        }

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            AuditDatabaseId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            Command,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            Timestamp
        }
    }
}
