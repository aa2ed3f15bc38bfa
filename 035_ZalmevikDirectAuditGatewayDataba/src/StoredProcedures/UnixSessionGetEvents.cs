/*
 * Defines three SQL CLR procedures that return the recorded commands of one Unix session from an
 * audit store database as a result set. Each entry point passes the client version to CheckVersion
 * and asks CanReplayAuditTrail whether the session may be replayed. It then opens a connection
 * built from the audit database id, runs a SELECT on the Command table filtered by session and
 * ordered by Sequence, and hands the prepared command to Execute. UnixSessionGetEventsV2 writes
 * its SQL and parameters as literal strings and adds the IsSkipped column. The other two build
 * their SQL through Build, List and Parameters, and the timestamp variant returns only rows newer
 * than a given timestamp.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System;
using System.Data.SqlTypes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Runs the same query as UnixSessionGetEvents plus the IsSkipped column, but spells out the
    /// SQL and parameter names as strings. Column names come from nameof on the Tables.Command
    /// members, so renaming any of those members changes the SQL text.
    /// </summary>
    public class UnixSessionGetEventsV2 : GatewayStoredProcedure<UnixSessionGetEventsV2, UnixSessionGetEventsV2.Input, UnixSessionGetEventsV2.Output, UnixSessionGetEventsV2.Variables>
    {
        public enum Variables
        {     
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

         /// <summary>
         /// Parameter values in InputMapping order: index 0 is the session, index 1 the audit
         /// database.
         /// </summary>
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
        /// Shape of one result row, in the same order as the SELECT list: Command, Sequence, Time,
        /// Id, TimeStamp, IsSkipped, with the Command column landing in CommandString.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Command)]
            public String CommandString;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Sequence)]
            public int Sequence;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Time)]
            public DateTime Time;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Id)]
            public long Id;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.TimeStamp)]
            public long TimeStamp;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.IsSkipped)]
            public bool IsSkipped;
        }

        [SqlProcedure(Name = "UnixSessionGetEventsV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            // The version and permission checks sit before the try, so a SqlException raised by
            // them is not routed through the catch below.
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }
 
            try
            {
                // Rows are read from the audit store chosen by auditDatabaseId, not from the
                // database this procedure runs in.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                // For Summary Database: SessionId of Session table and Command table are different
                var srCol = $" [{nameof(Tables.Command)}].[{nameof(Tables.Command.SessionId)}] ";
                // Below is using explicit db column query instead of placeholder because ExecuteReader can not
                // fully support SQL server local variable.
                var tsCol = $" [{nameof(Tables.Command)}].[{nameof(Tables.Command.TimeStamp)}] ";

                // nameof yields only the member name, so nameof(Tables.Command.Sequence) becomes
                // [Command].[Sequence], and the SQL is correct only while each enum member name
                // equals its column name. NOLOCK reads without taking shared locks, so rows not
                // yet committed can appear. ORDER BY Sequence returns the commands in recorded
                // order.
                var getEvents = $" SELECT "
                                + $"  [{nameof(Tables.Command)}].[{nameof(Tables.Command.Command)}]"
                                + $" ,  [{nameof(Tables.Command)}].[{nameof(Tables.Command.Sequence)}]"
                                + $" ,  [{nameof(Tables.Command)}].[{nameof(Tables.Command.Time)}]"
                                + $" ,  [{nameof(Tables.Command)}].[{nameof(Tables.Command.Id)}]  "
                                + $" ,  {tsCol} "
                                + $" ,  [{nameof(Tables.Command)}].[{nameof(Tables.Command.IsSkipped)}]"
                                + $" FROM [{nameof(Tables.Command)}]"
                                + $" WITH (NOLOCK)"
                                + $" WHERE {srCol} = @SessionId "
                                + $" ORDER BY [{nameof(Tables.Command)}].[{nameof(Tables.Command.Sequence)}]";

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // The rows are not read here; the prepared command is handed to Execute from
                    // the base class.
                    using (var command = CreateCommand(connection, getEvents))
                    {
                        // The first name built here is @SessionId, which has to match the literal
                        // @SessionId in the WHERE clause, so renaming Input.SessionId breaks the
                        // query.
                        command.Parameters.AddRange(new SqlParameter[] {
                            InputParameter($"@{nameof(Input.SessionId)}", typeof(Guid), sessionId),
                            InputParameter($"@{nameof(Input.AuditDatabaseId)}", typeof(int), auditDatabaseId)
                        });

                        Execute(command);
                    }
                }
            }
            catch(SqlException ex)
            {
                // Only SqlException is passed to RaiseError; exceptions of any other type
                // propagate unchanged.
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    /// Returns the V2 columns without IsSkipped, composing the SQL from column enum members and
    /// table types through Build and List instead of literal strings.
    /// </summary>
    public class UnixSessionGetEvents : GatewayStoredProcedure<UnixSessionGetEvents, UnixSessionGetEvents.Input, UnixSessionGetEvents.Output, UnixSessionGetEvents.Variables>
    {
        public enum Variables
        {     
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId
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
        /// Result row layout for this procedure and also for UnixSessionGetEventsWithTimestamp,
        /// which names this struct in its base type arguments.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Command)]
            public String CommandString;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Sequence)]
            public int Sequence;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Time)]
            public DateTime Time;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Id)]
            public long Id;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.TimeStamp)]
            public long TimeStamp;
        }

        [SqlProcedure(Name = "UnixSessionGetEvents")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }
 
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                // For Summary Database: SessionId of Session table and Command table are different
                Enum sessionIdColumn = Tables.Command.SessionId;
                // Below is using explicit db column query instead of @OutputsPlaceholder because ExecuteReader can not
                // fully support SQL server local variable.
                var timeStampQuery = Build(new object[] { Tables.Command.TimeStamp });

                // The timestamp fragment is joined after List with a literal comma, so the select
                // list reads Command, Sequence, Time, Id, TimeStamp. Variables.SessionId stands
                // where V2 writes @SessionId.
                var getEvents = Build(new object[] {
                    "SELECT", List(new object[] { Tables.Command.Command, Tables.Command.Sequence, Tables.Command.Time, Tables.Command.Id }), ",", timeStampQuery,
                    "FROM", typeof(Tables.Command),
                    "WITH (NOLOCK)",
                    "WHERE", sessionIdColumn, "=", Variables.SessionId,
                    "ORDER BY", Tables.Command.Sequence });

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, getEvents))
                    {
                        // Parameters builds the SqlParameter array from the Input struct, so
                        // values flow through the InputMapping indexes rather than through
                        // hand-written names.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));

                        Execute(command);
                    }
                }
            }
            catch(SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    /// Incremental form of UnixSessionGetEvents, with the same columns and order but limited to
    /// commands whose TimeStamp is strictly greater than the caller's value. A caller can pass the
    /// largest TimeStamp it already holds and receive only newer rows.
    /// </summary>
    public class UnixSessionGetEventsWithTimestamp : GatewayStoredProcedure<UnixSessionGetEventsWithTimestamp, UnixSessionGetEventsWithTimestamp.Input, UnixSessionGetEvents.Output, UnixSessionGetEventsWithTimestamp.Variables>
    {
        /// <summary>
        /// The third variable, TimeStamp, supplies the lower bound in the WHERE clause.
        /// </summary>
        public enum Variables
        {     
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            TimeStamp
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            [InputMapping(2)]
            public long TimeStamp;

            public Input(Guid sessionId, int auditDatabaseId, long timestamp)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                TimeStamp = timestamp;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Command)]
            public String CommandString;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Sequence)]
            public int Sequence;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Time)]
            public DateTime Time;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.Id)]
            public long Id;
            [ColumnMapping(typeof(Tables.Command), Tables.Command.TimeStamp)]
            public long TimeStamp;
        }
        
        [SqlProcedure(Name = "UnixSessionGetEventsWithTimestamp")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, long timestamp)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }
 
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                // For Summary Database: SessionId of Session table and Command table are different  
                Enum sessionIdColumn = Tables.Command.SessionId;
                // Below is using explicit db column query instead of placeholder because ExecuteReader can not
                // fully support SQL server local variable.
                var timeStampQuery = Build(new object[] { Tables.Command.TimeStamp });

                // The comparison is strict. With timestamp 500, a row stamped 500 is excluded and
                // one stamped 501 is returned, so the row the caller already holds is not sent
                // again. Passing 0 returns every row with a positive TimeStamp.
                var getEvents = Build(new object[] {
                    "SELECT", List(new object[] { Tables.Command.Command, Tables.Command.Sequence, Tables.Command.Time, Tables.Command.Id }), ",", timeStampQuery,
                    "FROM", typeof(Tables.Command),
                    "WITH (NOLOCK)",
                    "WHERE", sessionIdColumn, "=", Variables.SessionId,
                    "AND", Tables.Command.TimeStamp, ">", Variables.TimeStamp,
                    "ORDER BY", Tables.Command.Sequence });

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, getEvents))
                    {
                        // Input carries all three values, so Parameters supplies both the session
                        // and the TimeStamp lower bound.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, timestamp)));

                        Execute(command);
                    }
                }
            }
            catch(SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
