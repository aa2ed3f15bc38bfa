/*
 * Returns the most recent frame set of one Windows session, meaning the WashData row with the
 * highest SequenceNumber, as a result set with at most one row. After the client version check and
 * the replay permission test for the session and audit database, it builds a SELECT TOP(1) ordered
 * by SequenceNumber descending. The query runs on a new connection to the audit store chosen by
 * auditDatabaseId. Input binds the parameter values, Variables names them in the SQL, and Output
 * lists the returned columns.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionGetLastFrameSet : GatewayStoredProcedure<
        WindowsSessionGetLastFrameSet,
        WindowsSessionGetLastFrameSet.Input,
        WindowsSessionGetLastFrameSet.Output,
        WindowsSessionGetLastFrameSet.Variables
    >
    {
        /// <summary>
        /// The InputMapping indices 0 and 1 match the positions of SessionId and AuditDatabaseId in
        /// Variables, so the two declarations have to stay in step.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public Int32 AuditDatabaseId;

            public Input(Guid sessionId, Int32 auditDatabaseId)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// The field order follows the SELECT list, which the sequential-access read below depends
        /// on.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(WashData), 3)]
            public Int64 SystemTime;

            [ColumnMapping(typeof(WashData), 4)]
            public Int64 TimeStamp;

            [ColumnMapping(typeof(WashData), 5)]
            public SqlBytes Data;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        [SqlProcedure(Name = "WindowsSessionGetLastFrameSet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            // Permission is tested before the query text is built or a connection is opened.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            var sql = Build(
                "SELECT TOP(1)",
                List(
                    WashData.SystemTime,
                    WashData.TimeStamp,
                    WashData.Data
                ),
                "FROM", typeof(WashData),
                "WITH (NOLOCK)",
                "WHERE", WashData.SessionId, "=", Variables.SessionId,
                "ORDER BY", WashData.SequenceNumber, "DESC"
                );

            // Only a SqlException, including one from the connection string lookup, is passed to
            // RaiseError; other exceptions are not caught.
            try
            {
                var auditStoreDB = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (var connection = new SqlConnection(auditStoreDB))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, sql))
                    {
                        command.Parameters.AddRange(
                            Parameters(new Input(sessionId, auditDatabaseId))
                        );

                        // SequentialAccess makes the reader return columns in SELECT order and
                        // stream the Data bytes instead of buffering the row. A session with no
                        // frames returns no row.
                        Execute(command, CommandBehavior.SequentialAccess);
                    }
                }
            }

            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
