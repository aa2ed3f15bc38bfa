/*
 * Returns the earliest recorded frame set of one Windows session as a result set with at most one
 * row, read from the audit store database. The caller passes its client version, the session id
 * and the audit database id. The version is checked and replay permission is tested. Then a SELECT
 * TOP(1) over WashData, ordered by SequenceNumber ascending, is built and run on a new connection
 * to the audit store chosen by that id. Input supplies the bound parameter values, Variables names
 * those parameters inside the SQL, and Output describes the three returned columns.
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
    public class WindowsSessionGetFirstFrameSet : GatewayStoredProcedure<
        WindowsSessionGetFirstFrameSet,
        WindowsSessionGetFirstFrameSet.Input,
        WindowsSessionGetFirstFrameSet.Output,
        WindowsSessionGetFirstFrameSet.Variables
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

        public struct Output
        {
            /// <summary>
            /// The field order follows the SELECT list order, which matters because the command is
            /// run with sequential access.
            /// </summary>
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

        [SqlProcedure(Name = "WindowsSessionGetFirstFrameSet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            // Replay permission is tested for both the session and the audit database before any
            // query text is built or any connection is opened.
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
                "ORDER BY", WashData.SequenceNumber, "ASC"
                );

            // The connection string lookup is inside the try, so a SqlException it raises also
            // goes to RaiseError; exceptions of other types are not caught here.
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

                        // With SequentialAccess the reader returns columns in SELECT order and
                        // streams large values such as Data instead of buffering the whole row. A
                        // session with no frames yields an empty result set.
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
