/*
 * Streams the recorded screen frames of one Windows session, starting from a requested point in
 * time, out of the audit store database chosen by id. After the client version and replay
 * permission checks, it builds one batch of two statements, opens a connection to that store and
 * sends the rows to the caller through Execute. The batch backs up to the last frame stored before
 * the start point, so the frame preceding that point is returned as well as those after it.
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
        /// Get screen frames from the specified timestamp in the AuditDataStore database
        /// </summary>
        /// <input>
        /// <para name="SessionId">The requested session id</para>
        /// <para name="AuditDatabaseId">The Audit Database Id</para>
        /// <para name="StartFrom">The start from time stamp</para>
        /// </input>
        /// <output>
        /// <para name="SystemTime">The system time</para>
        /// <para name="TimeStamp">The time spot (relative to current video) to display this screen (in 100 nanoseconds = 0.1 microseconds)</para>
        /// <para name="Data">The frame</para>
        /// </output>
        public class WindowsSessionGetFrameSets : GatewayStoredProcedure<WindowsSessionGetFrameSets, WindowsSessionGetFrameSets.Input, WindowsSessionGetFrameSets.Output, WindowsSessionGetFrameSets.Variables>
        {
            [SqlProcedure(Name = "WindowsSessionGetFrameSets")]
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, long startFrom)
            {
                CheckVersion(clientVersion);

                // Checked before the query is built or any connection opened. The same session and
                // database ids are used for the query.
                if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
                {
                    RaiseUnauthorizedException("You have no permission to replay this Windows session");
                }

                // The first statement finds the latest TimeStamp strictly below StartFrom for the
                // session, and ISNULL falls back to StartFrom when there is none. The second
                // statement returns every frame at or after that time in ascending order. For
                // example, frames at 100, 200 and 300 with StartFrom 250 give @time 200 and return
                // frames 200 and 300. With StartFrom 50 no earlier frame exists, so @time stays 50
                // and all three frames come back.
                string cmd = Build
                    ("DECLARE @time BIGINT;",
                    "SELECT TOP(1)",
                    "@time=",
                    WashData.TimeStamp,
                    "FROM",
                    typeof(WashData),
                    "WITH (NOLOCK)",
                    "WHERE",
                    WashData.SessionId,
                    "=",
                    Variables.SessionId,
                    "AND",
                    WashData.TimeStamp,
                    "<",
                    Variables.StartFrom,
                    "ORDER BY",
                    WashData.TimeStamp,
                    "DESC;",
                    "SET @time = ISNULL(@time,",
                    Variables.StartFrom,
                    ");",
                    "SELECT",
                    List(WashData.SystemTime, WashData.TimeStamp, WashData.Data),
                    "FROM",
                    typeof(WashData),
                    "WITH (NOLOCK)",
                    "WHERE",
                    "(",
                    WashData.SessionId,
                    "=",
                    Variables.SessionId,
                    "AND",
                    WashData.TimeStamp,
                    ">=@time)",
                    "ORDER BY",
                    WashData.TimeStamp,
                    "ASC");

                // Building the SQL sits outside the try, and only SqlException is caught, so other
                // failures reach the caller unchanged.
                try
                {
                    string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        conn.Open();

                        using (SqlCommand command = CreateCommand(conn, cmd))
                        {
                            // The Input struct supplies SessionId, AuditDatabaseId and StartFrom
                            // as parameters 0 to 2. StartFrom is used twice in the batch, once for
                            // the backward search and once as the ISNULL default.
                            command.Parameters.AddRange(
                                Parameters(new Input(sessionId, auditDatabaseId, startFrom)));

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
                public long StartFrom;

                public Input(Guid sessionId, int auditDatabaseId, long startFrom)
                {
                    SessionId = sessionId;
                    AuditDatabaseId = auditDatabaseId;
                    StartFrom = startFrom;
                }
            }

            public struct Output
            {
                /// <summary>
                /// Each output field is tied to a WashData column by the index given. Data is a
                /// SqlBytes, so the frame contents are returned as binary.
                /// </summary>
                [ColumnMapping(typeof(WashData), 3)]
                public long SystemTime;

                [ColumnMapping(typeof(WashData), 4)]
                public long TimeStamp;

                [ColumnMapping(typeof(WashData), 5)]
                public SqlBytes Data;
            }

            public enum Variables
            {
                [Variable(Direction.Input)]
                SessionId,

                [Variable(Direction.Input)]
                AuditDatabaseId,

                [Variable(Direction.Input)]
                StartFrom
            }
        }
    }
}
