/*
 * Three SQL CLR stored procedures that return the recorded commands of one Unix session from an
 * audit store database. The first keeps rows after a given timestamp, and the other two keep rows
 * whose command text matches a LIKE pattern. Each follows the same sequence: check the client
 * version, check replay permission, look up the store's connection string and type, choose column
 * expressions that fit that store's schema, build the SELECT text, then open a connection, bind
 * parameters from its Input struct and pass the command to Execute. The generic base class
 * supplies these helpers and receives each class's own Input and Variables types plus an Output
 * type. SqlExceptions raised inside the try block go to RaiseError, while other exceptions
 * propagate to the caller.
 */
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Transactions;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Returns a session's commands whose timestamp is strictly greater than the caller's value,
    /// ordered by sequence, so a client can fetch only rows newer than the last one it holds.
    /// </summary>
    public class UnixSessionGetEventsWithTimestamp : GatewayStoredProcedure<UnixSessionGetEventsWithTimestamp, UnixSessionGetEventsWithTimestamp.Input, UnixSessionGetEvents.Output, UnixSessionGetEventsWithTimestamp.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetEventsWithTimestamp")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, long timestamp)
        {
            // The version check runs before the permission check and before any audit store
            // lookup, outside the try block, so its failures are not routed through RaiseError.
            CheckVersion(clientVersion);
            // Permission is judged per session and per audit database, so the same session id
            // under a different auditDatabaseId is checked again.
            if (!CanReplayAuditTrail(sessionId,auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }
            try
            {
                // The connection string and store type both come from auditDatabaseId; the query
                // then runs against that audit store rather than the gateway database.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var dbType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                // These defaults match the combined Windows and Unix schema; the Unix branch below
                // replaces both the session column and the timestamp expression.
                object sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.SessionId;
                object timestampColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.TimeStamp;
                string otherColumn;
                if (dbType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.SessionId;
                    otherColumn = Build(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.TimeStamp);
                }
                else if (dbType == AuditStoreDatabaseType.Unix)
                {
                    sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.UCommand.Session_Id;
                    // A Unix-only store is given no TimeStamp column here, so one is derived from
                    // Time through DateTimeToBigInt and aliased [TimeStamp], making the result
                    // column carry the same name for both store types.
                    otherColumn = Build(DateTimeToBigInt(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time), "AS [TimeStamp]");
                    // The filter must compare against the same derived expression, because the
                    // alias from the select list cannot be used in the WHERE clause.
                    timestampColumn = DateTimeToBigInt(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time);
                }
                else
                {
                    // This is a plain Exception, not a SqlException, so the catch block below does
                    // not handle it and it reaches the caller unchanged.
                    throw new Exception("Unknown Audit Store type");
                }
                // Because the comparison is a strict greater-than, passing 1000 returns rows with
                // timestamps 1001 and above but not 1000 itself, so the last row already held is
                // not sent again.
                var command = Build("SELECT", List(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Command, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Id), ",", otherColumn, "FROM", typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), "WITH (NOLOCK)", "WHERE", sessionIdColumn, "=", Variables.SessionId, "AND", timestampColumn, ">", Variables.TimeStamp, "ORDER BY", Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence);
                // The using blocks dispose the connection and the command even when Execute or
                // parameter binding throws.
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var query = CreateCommand(connection, command))
                    {
                        // Parameter values come only from the Input struct, while the query text
                        // refers to Variables members, so the user-supplied timestamp is never
                        // written into the SQL string.
                        query.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, timestamp)));
                        Execute(query);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SQL errors from the lookups, the connection or the query reach this
                // handler.
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Holds the values for the query parameters; the InputMapping attribute gives each field a
        /// fixed position from 0 to 2.
        /// </summary>
        public struct Input
        {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
            public Guid SessionId;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)]
            public int AuditDatabaseId;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)]
            public long TimeStamp;

            public Input(Guid sessionId, int auditDatabaseId, long timestamp)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
                this.TimeStamp = timestamp;
            }
        }

        /// <summary>
        /// Each field is tied through ColumnMapping to a column of the Command table by that
        /// column's enum value, including the TimeStamp column selected or aliased above.
        /// </summary>
        public struct Output
        {
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), (int)Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Command)]
            public string CommandString;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), (int)Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence)]
            public int Sequence;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), (int)Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time)]
            public DateTime Time;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), (int)Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Id)]
            public long Id;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), (int)Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.TimeStamp)]
            public Int64 TimeStamp;
        }

        /// <summary>
        /// Names the query parameters referenced in the built SQL text; the members are kept in the
        /// same order and with the same names as Input's fields.
        /// </summary>
        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            SessionId,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AuditDatabaseId,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            TimeStamp
        }
    }


    /// <summary>
    /// Filters a session's commands by a LIKE pattern and returns five columns, the fifth being the
    /// IsSkipped flag for combined stores or a constant 0 for Unix-only stores.
    /// </summary>
    public class UnixSessionGetEventsByFilterV2 : GatewayStoredProcedure<UnixSessionGetEventsByFilterV2, UnixSessionGetEventsByFilterV2.Input, UnixSessionGetEventsV2.Output, UnixSessionGetEventsByFilterV2.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetEventsByFilterV2")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string strCommand)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var dbType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                object sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.SessionId;
                string otherColumn;
                if (dbType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.SessionId;
                    otherColumn = Build(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.TimeStamp);
                }
                else if (dbType == AuditStoreDatabaseType.Unix)
                {
                    sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.UCommand.Session_Id;
                    // The alias keeps the result column named [TimeStamp] even though Unix-only
                    // stores derive it from Time.
                    otherColumn = Build(DateTimeToBigInt(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time), "AS [TimeStamp]");
                }
                else
                {
                    throw new Exception("Unknown Audit Store type");
                }
     
                // This version, whose fifth column is the literal 0, serves Unix-only stores. A
                // null pattern falls back to '%', which matches every non-null command. A pattern
                // such as 'sudo%' keeps only commands starting with sudo.
                var command = Build("SELECT", List(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Command, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Id), ",", otherColumn, ", 0", "FROM", typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), "WITH (NOLOCK)", "WHERE", sessionIdColumn, "=", Variables.SessionId, "AND", Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Command, "like", "isnull(", Variables.Command, ",'%')", "ORDER BY", Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence);
                // Combined stores rebuild the query with the real IsSkipped column as the fifth
                // field, so both branches return the same number of columns in the same order.
                if (dbType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    command = Build("SELECT", List(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Command, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Id), ",", otherColumn, ",", Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.IsSkipped, "FROM", typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), "WITH (NOLOCK)", "WHERE", sessionIdColumn, "=", Variables.SessionId, "AND", Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Command, "like", "isnull(", Variables.Command, ",'%')", "ORDER BY", Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence);
                }
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var query = CreateCommand(connection, command))
                    {
                        // The pattern is bound as a parameter, so its % and _ characters act as
                        // LIKE wildcards but cannot alter the SQL statement itself.
                        query.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, strCommand)));
                        Execute(query);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Carries the session id, the audit database id and the optional LIKE pattern, in the
        /// positions given by InputMapping.
        /// </summary>
        public struct Input
        {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
            public Guid SessionId;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)]
            public int AuditDatabaseId;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)]
            public string Command;

            public Input(Guid sessionId, int auditDatabaseId, string command)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
                this.Command = command;
            }
        }

        /// <summary>
        /// The Command member is the parameter that the isnull(...,'%') fallback wraps in the query
        /// text.
        /// </summary>
        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            SessionId,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AuditDatabaseId,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Command
        }
    }


    /// <summary>
    /// Filters a session's commands by a LIKE pattern and returns the four base columns plus a
    /// timestamp, with no skipped flag.
    /// </summary>
    public class UnixSessionGetEventsByFilter : GatewayStoredProcedure<UnixSessionGetEventsByFilter, UnixSessionGetEventsByFilter.Input, UnixSessionGetEvents.Output, UnixSessionGetEventsByFilter.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetEventsByFilter")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string strCommand)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var dbType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                object sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.SessionId;
                string otherColumn;
                if (dbType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.SessionId;
                    otherColumn = Build(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.TimeStamp);
                }
                else if (dbType == AuditStoreDatabaseType.Unix)
                {
                    sessionIdColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.UCommand.Session_Id;
                    // Unix-only stores keep the session id under a different column and derive the
                    // timestamp from Time, aliased so the result column name is the same for both
                    // store types.
                    otherColumn = Build(DateTimeToBigInt(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time), "AS [TimeStamp]");
                }
                else
                {
                    throw new Exception("Unknown Audit Store type");
                }
                // A null strCommand becomes '%' through isnull, so it returns every command of the
                // session that has non-null text, ordered by sequence.
                var command = Build("SELECT", List(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Command, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Time, Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Id), ",", otherColumn, "FROM", typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command), "WITH (NOLOCK)", "WHERE", sessionIdColumn, "=", Variables.SessionId, "AND", Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Command, "like", "isnull(", Variables.Command, ",'%')", "ORDER BY", Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var query = CreateCommand(connection, command))
                    {
                        // The Input constructor assigns its fields in a different order from its
                        // parameters, but each field receives the matching argument.
                        query.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, strCommand)));
                        Execute(query);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Same layout as the V2 Input: session id, audit database id and the LIKE pattern at
        /// positions 0 to 2.
        /// </summary>
        public struct Input
        {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
            public Guid SessionId;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)]
            public int AuditDatabaseId;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)]
            public string Command;

            public Input(Guid sessionId, int auditDatabaseId, string command)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
                this.Command = command;
            }
        }

        /// <summary>
        /// The parameter names referenced in the query text; AuditDatabaseId is declared as an
        /// input here although the built SQL text refers only to SessionId and Command.
        /// </summary>
        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            SessionId,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AuditDatabaseId,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Command
        }
    }
}
