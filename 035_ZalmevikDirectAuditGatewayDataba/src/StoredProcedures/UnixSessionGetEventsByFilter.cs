/*
 * Returns the recorded commands of one Unix session whose text matches a LIKE pattern, ordered by
 * sequence number. It first checks the client version and the caller's replay permission. Build
 * assembles the SQL text from Tables.Command members and Variables entries, and the values come
 * from an Input struct turned into parameters. Input fields, their InputMapping indexes and the
 * Variables members therefore share one order: session, audit database, command. Rows take the
 * shape of UnixSessionGetEvents.Output.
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
    public class UnixSessionGetEventsByFilter : GatewayStoredProcedure<UnixSessionGetEventsByFilter, UnixSessionGetEventsByFilter.Input, UnixSessionGetEvents.Output, UnixSessionGetEventsByFilter.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetEventsByFilter")]
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string strCommand)
        {
            // The version is checked before permission, so an unsupported client is turned away
            // before any access check runs.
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
                // The isnull around the Command variable makes a null filter fall back to '%',
                // which matches every row whose Command is not NULL. A filter such as 'ls%' keeps
                // only commands that start with ls. NOLOCK reads without shared locks, so rows
                // that are still being written can appear.
                string SQL = Build(new object[] {
                    "SELECT", columnList, ",", timeStampExpression,
                    "FROM", typeof(Tables.Command), "WITH (NOLOCK)",
                    "WHERE", sessionIdColumn, "=", Variables.SessionId,
                    "AND", Tables.Command.Command, "like", "isnull(", Variables.Command, ",'%')",
                    "ORDER BY", Tables.Command.Sequence
                });
                using (SqlConnection connection = new SqlConnection(auditStoreConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, SQL))
                    {
                        // strCommand reaches the query only as a parameter value added here; the
                        // SQL string holds just the Variables placeholder.
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, strCommand)));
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

            public Input(Guid sessionId, int auditDatabaseId, string command)
            {
                // Fields are assigned by name, so the order of these assignments has no effect on
                // the result.
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Command = command;
            }
        }

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            AuditDatabaseId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            Command
        }
    }

}
