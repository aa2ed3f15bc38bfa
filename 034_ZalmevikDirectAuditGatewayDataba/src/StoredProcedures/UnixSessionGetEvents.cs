/*
 * Returns a Unix session's recorded command events from an audit store database as a result set,
 * in sequence order. The caller's client version is checked first, then replay permission for the
 * session. The audit database id gives both the connection string and the store type. The store
 * type picks the session id column and how the TimeStamp column is produced. The query runs over a
 * new connection to that store, with its parameters built from Input.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{   
    public class UnixSessionGetEvents : GatewayStoredProcedure<UnixSessionGetEvents, UnixSessionGetEvents.Input, UnixSessionGetEvents.Output, UnixSessionGetEvents.Variables>
    {
        public enum Variables
        {
            /// <summary>
            /// Each member is a named query variable. Only SessionId appears in the WHERE clause
            /// below.
            /// </summary>
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] AuditDatabaseId
        }
        /// <summary>
        /// InputMapping indices 0 and 1 follow the order of the Variables members SessionId and
        /// AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }
        /// <summary>
        /// Fields follow the SELECT list below: command text, sequence, time, id, then the
        /// timestamp expression, which is output column 5.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Command), 2)]
            public String CommandString;
            [ColumnMapping(typeof(Command), 3)]
            public Int32 Sequence;
            [ColumnMapping(typeof(Command), 4)]
            public DateTime Time;
            [ColumnMapping(typeof(Command), 0)]
            public Int64 Id;
            [ColumnMapping(typeof(Command), 5)]
            public Int64 TimeStamp;
        }

        [SqlProcedure(Name = "UnixSessionGetEvents"), StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            // The version check comes before the permission check and before any database access.
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var databaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                // This starting value is replaced in both known branches. An unknown type throws a
                // plain Exception, which the SqlException handler below does not catch.
                Enum sesionIdEnum = Command.SessionId;
                string timeStamp;
                // Combined stores have a real TimeStamp column. Unix-only stores derive it from
                // Time with DateTimeToBigInt and alias it [TimeStamp], so Output.TimeStamp gets a
                // value either way.
                if (databaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    sesionIdEnum = Command.SessionId;
                    timeStamp = Build(Command.TimeStamp);
                }
                else if (databaseType == AuditStoreDatabaseType.Unix)
                {
                    sesionIdEnum = UCommand.Session_Id;
                    timeStamp = Build(DateTimeToBigInt(Command.Time), "AS [TimeStamp]");
                }
                else
                {
                    throw new Exception("Unknown Audit Store type");
                }

                // WITH (NOLOCK) reads without shared locks, so rows still being written can
                // appear. ORDER BY Sequence gives events in replay order.
                string query = Build("SELECT",
                    List(Command.Command, Command.Sequence, Command.Time, Command.Id), ",", 
                    timeStamp, 
                    "FROM", typeof(Command), "WITH (NOLOCK)",
                    "WHERE", sesionIdEnum, "=", Variables.SessionId, "ORDER BY", Command.Sequence);

                // The connection goes to the audit store, not the gateway database, and is
                // disposed when the block exits.
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, query))
                    {
                        command.Parameters.AddRange(
                            Parameters(new Input(sessionId, auditDatabaseId)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException se)
            {
                // Only SqlException from the query path is handed to RaiseError.
                RaiseError(se);
            }
        }
    }
}
