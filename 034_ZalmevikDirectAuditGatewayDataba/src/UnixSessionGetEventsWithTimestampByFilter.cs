/*
 * Returns the recorded commands of one UNIX session that come after a given timestamp and match an
 * optional command filter, read from the audit store database chosen by id. The caller's client
 * version and replay permission are checked first. The store type then decides which session-id
 * column and which timestamp expression the query uses, so both store layouts yield the same
 * columns. The query runs with the session, filter and timestamp as parameters, and its rows go to
 * the caller through Execute, shaped by the output struct shared with UnixSessionGetEvents.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    namespace StoredProcedures
    {
        /// <summary>
        /// Get the UNIX session events after the specified timestamp that match the query filter in the AuditDataStore database
        /// </summary>
        /// <input>
        /// <para name="SessionId">The requested UNIX session id</para>
        /// <para name="AuditDatabaseId">Audit Database Id</para>
        /// <para name="Command">The command keyword as a query filter</para>
        /// <para name="Timestamp">The event start timestamp</para>
        /// </input>
        /// <output>
        /// <para name="Command">The command</para>
        /// <para name="Sequence">The event Sequence in the session</para>
        /// <para name="Time">The event Time</para>
        /// <para name="Id">The event ID</para>
        /// <para name="TimeStamp">The event timestamp</para>
        /// </output>
        public class UnixSessionGetEventsWithTimestampByFilter : GatewayStoredProcedure<UnixSessionGetEventsWithTimestampByFilter, UnixSessionGetEventsWithTimestampByFilter.Input, UnixSessionGetEvents.Output, UnixSessionGetEventsWithTimestampByFilter.Variables>
        {
            [SqlProcedure(Name = "UnixSessionGetEventsWithTimestampByFilter")]
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string strCommand, long timestamp)
            {
                CheckVersion(clientVersion);

                // Permission is checked against the same session and database id used by the query
                // below, before any connection to the audit store is opened.
                if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
                {
                    RaiseUnauthorizedException("You have no permission to replay this Unix session");
                }

                try
                {
                    string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                    // The store type drives the column choice below. Any type other than
                    // WindowsAndUnix or Unix ends in an exception.
                    AuditStoreDatabaseType type = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                    Enum sessionIdColumn = Tables.Command.SessionId;
                    string timeStampColumn;
                    if (type == AuditStoreDatabaseType.WindowsAndUnix)
                    {
                        sessionIdColumn = Tables.Command.SessionId;
                        timeStampColumn = Build(Tables.Command.TimeStamp);
                    }
                    else if (type == AuditStoreDatabaseType.Unix)
                    {
                        sessionIdColumn = UCommand.Session_Id;
                        // For Unix stores the timestamp is computed from Time with
                        // DateTimeToBigInt and aliased TimeStamp, giving the same column name as
                        // the WindowsAndUnix case.
                        timeStampColumn = Build(DateTimeToBigInt(Tables.Command.Time), "AS [TimeStamp]");
                    }
                    else
                    {
                        // This is a plain Exception, not a SqlException, so the catch below does
                        // not handle it and it reaches the caller directly.
                        throw new Exception("Unknown Audit Store type");
                    }

                    var commandColumn = Tables.Command.Command;
                    Variables commandFilter = Variables.Command;

                    // isnull(@Command,'%') makes a null filter match every non-null command, while
                    // a filter with no wildcard must equal the command exactly. The timestamp test
                    // is strict: with a timestamp of 500, an event stamped 500 is left out and one
                    // stamped 501 is returned. The expression that produces the TimeStamp column
                    // is repeated in this comparison for the matching store type, so the filter
                    // and the returned value agree.
                    string cmd = Build(
                        "SELECT",
                        List(Tables.Command.Command, Tables.Command.Sequence, Tables.Command.Time, Tables.Command.Id),
                        ",",
                        timeStampColumn,
                        "FROM", typeof(Tables.Command),
                        "WITH (NOLOCK)",
                        "WHERE",
                        sessionIdColumn,
                        "=",
                        Variables.SessionId,
                        "AND",
                        commandColumn,
                        "like",
                        "isnull(",
                        commandFilter,
                        ",'%')",
                        "AND",
                        type == AuditStoreDatabaseType.Unix ? Build(DateTimeToBigInt(Tables.Command.Time)) : Build(Tables.Command.TimeStamp),
                        ">",
                        Variables.Timestamp,
                        "ORDER BY",
                        Tables.Command.Sequence);

                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        conn.Open();

                        using (SqlCommand command = CreateCommand(conn, cmd))
                        {
                            // Parameter values come from the Input struct, whose mapping order 0
                            // to 3 follows SessionId, AuditDatabaseId, Command and Timestamp.
                            command.Parameters.AddRange(
                                Parameters(new Input(sessionId, auditDatabaseId, strCommand, timestamp)));

                            Execute(command);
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
                [Variable(Direction.Input)]
                SessionId,

                [Variable(Direction.Input)]
                AuditDatabaseId,

                [Variable(Direction.Input)]
                Command,

                [Variable(Direction.Input)]
                Timestamp
            }
        }
    }
}
