/*
 * Returns the recorded commands of one Unix session whose text matches a LIKE pattern, ordered by
 * sequence number, together with each row's IsSkipped flag. It checks the client version and the
 * caller's replay permission before opening the audit store. Build composes the query from
 * Tables.Command members and Variables placeholders, and Parameters fills in the values from an
 * Input struct. Input and Variables list session, audit database and command in the same order.
 * Rows take the shape of UnixSessionGetEventsV2.Output rather than UnixSessionGetEvents.Output.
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
    public class UnixSessionGetEventsByFilterV2 : GatewayStoredProcedure<UnixSessionGetEventsByFilterV2, UnixSessionGetEventsByFilterV2.Input, UnixSessionGetEventsV2.Output, UnixSessionGetEventsByFilterV2.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetEventsByFilterV2")]
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string strCommand)
        {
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
                // Matches the non-V2 query except for the trailing IsSkipped column, and that
                // wider row goes with the V2 Output type named in the class header. A null
                // strCommand falls back to '%', which matches any non-NULL Command. NOLOCK may
                // return rows that are not yet committed.
                string SQL = Build(new object[] {
                    "SELECT", columnList, ",", timeStampExpression, ",", Tables.Command.IsSkipped,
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
                        // The command filter is bound as a parameter built from Input, so the SQL
                        // text never contains the caller's pattern.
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
