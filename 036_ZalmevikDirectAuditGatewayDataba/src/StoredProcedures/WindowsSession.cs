/*
 * Serves stored Windows session recordings from an audit store database. Each procedure first
 * checks the client version, then asks CanReplayAuditTrail whether replay of the given session in
 * the given audit database is allowed. The permission procedure simply returns that answer. The
 * two frame-set procedures call RaiseUnauthorizedException when it is false, otherwise connect to
 * the audit store chosen by audit database id and run a two-statement batch. The batch picks a
 * starting timestamp and then selects WashData rows from that point, handing the command to
 * Execute. The V2_1 variant also returns the desktop name from DesktopInfo and orders by
 * SequenceNumber before TimeStamp.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionCheckReplayPermission : GatewayStoredProcedure<WindowsSessionCheckReplayPermission, WindowsSessionCheckReplayPermission.Input, WindowsSessionCheckReplayPermission.Output, WindowsSessionCheckReplayPermission.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Variables declares only the two inputs and Output is empty, so the allowed result is
        /// returned only through the out parameter, not through a declared mapping.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "WindowsSessionCheckReplayPermission")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId,
            out bool allowed)
        {
            CheckVersion(clientVersion);
            // The same CanReplayAuditTrail call gates both frame-set procedures, so this reports
            // exactly the decision they apply.
            allowed = CanReplayAuditTrail(sessionId, auditDatabaseId);
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }
        public struct Output { }
    }

    public class WindowsSessionGetFrameSets : GatewayStoredProcedure<WindowsSessionGetFrameSets, WindowsSessionGetFrameSets.Input, WindowsSessionGetFrameSets.Output, WindowsSessionGetFrameSets.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;
            [InputMapping((int)Variables.StartFrom)]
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
            [ColumnMapping(typeof(WashData), (int)WashData.SystemTime)]
            public long SystemTime;
            [ColumnMapping(typeof(WashData), (int)WashData.TimeStamp)]
            public long TimeStamp;
            [ColumnMapping(typeof(WashData), (int)WashData.Data)]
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

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "WindowsSessionGetFrameSets")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, long startFrom)
        {
            CheckVersion(clientVersion);
            // On a denied permission, RaiseUnauthorizedException is called before the query is
            // built or any connection is opened.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // The first statement finds the latest frame timestamp strictly before StartFrom for
            // the session, so the frame in effect at StartFrom is included. If no earlier frame
            // exists, ISNULL falls back to StartFrom itself. The second statement returns all
            // frames at or after that time in ascending timestamp order. Example: frames at 100,
            // 200 and 300 with StartFrom 250 give @time 200 and rows 200 and 300. StartFrom 50
            // finds no earlier frame, so @time is 50 and all three rows are returned. WITH
            // (NOLOCK) reads without taking shared locks.
            string sqlFetchWashdata = Build("DECLARE @time BIGINT;", "SELECT TOP(1)", "@time=", WashData.TimeStamp, "FROM", typeof(WashData),
                "WITH (NOLOCK)", "WHERE", WashData.SessionId, "=", Variables.SessionId, "AND", WashData.TimeStamp, "<", Variables.StartFrom, "ORDER BY",
                WashData.TimeStamp, "DESC;", "SET @time = ISNULL(@time,", Variables.StartFrom, ");", "SELECT", List(WashData.SystemTime, WashData.TimeStamp,
                WashData.Data), "FROM", typeof(WashData), "WITH (NOLOCK)", "WHERE", "(", WashData.SessionId, "=", Variables.SessionId, "AND",
                WashData.TimeStamp, ">=@time)", "ORDER BY", WashData.TimeStamp, "ASC");

            try
            {
                // The connection string is resolved from the audit database id alone, unlike the
                // DbInfo procedures, which take server and database names.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, sqlFetchWashdata))
                    {
                        // Parameters builds the SqlParameters from an Input value, whose mapped
                        // fields correspond to the Variables members named in the batch text.
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, startFrom)));
                        Execute(cmd);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }

    /// <summary>
    /// Reuses WindowsSessionGetFrameSets' Input and Variables types, so only the Output shape
    /// differs: it adds the DesktopName column.
    /// </summary>
    public class WindowsSessionGetFrameSetsV2_1 : GatewayStoredProcedure<WindowsSessionGetFrameSetsV2_1, WindowsSessionGetFrameSets.Input, WindowsSessionGetFrameSetsV2_1.Output, WindowsSessionGetFrameSets.Variables>
    {
        public struct Output
        {
            [ColumnMapping(typeof(WashData), (int)WashData.SystemTime)]
            public long SystemTime;
            [ColumnMapping(typeof(WashData), (int)WashData.TimeStamp)]
            public long TimeStamp;
            [ColumnMapping(typeof(WashData), (int)WashData.Data)]
            public SqlBytes Data;
            [ColumnMapping(typeof(DesktopInfo), (int)DesktopInfo.DesktopName)]
            public string DeskTopName;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "WindowsSessionGetFrameSetsV2_1")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, long startFrom)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // Same two-step batch as WindowsSessionGetFrameSets, written out literally. The
            // starting frame is chosen by highest SequenceNumber and then highest TimeStamp among
            // frames before @StartFrom. Results are ordered by SequenceNumber and then TimeStamp,
            // so sequence order wins when timestamps and sequence numbers disagree. The LEFT OUTER
            // JOIN keeps frames with no matching DesktopInfo row and returns NULL for DesktopName.
            var sqlFetchWashdata = 
                " DECLARE @time BIGINT;" +
                    "  SELECT TOP(1)" +
                    "  @time=" +
                    "  [WashData].[TimeStamp]" +
                    "  FROM" +
                    "  [WashData]" +
                    "  WITH (NOLOCK)" +
                    "  WHERE" +
                    "  [WashData].[SessionId]" +
                    "  =" +
                    "  @SessionId" +
                    "  AND" +
                    "  [WashData].[TimeStamp]" +
                    "  <" +
                    "  @StartFrom" +
                    "  ORDER BY" +
                    "  [WashData].[SequenceNumber]" +
                    "  DESC" +
                    "  ," +
                    "  [WashData].[TimeStamp]" +
                    "  DESC;" +
                    "  SET @time = ISNULL(@time," +
                    "  @StartFrom" +
                    "  );" +
                    "  SELECT " +
                    "  [WashData].[SystemTime]" +
                    " ," +
                    "  [WashData].[TimeStamp]" +
                    " ," +
                    "  [WashData].[Data]" +
                    " ," +
                    "  [DesktopInfo].[DesktopName]" +
                    " " +
                    "  FROM" +
                    "  [WashData]" +
                    "  LEFT OUTER JOIN " +
                    "  [DesktopInfo]" +
                    "  WITH (NOLOCK)" +
                    "  ON" +
                    "  [WashData].[DesktopGuid]" +
                    "  =" +
                    "  [DesktopInfo].[DesktopGuid]" +
                    "  WHERE" +
                    "  (" +
                    "  [WashData].[SessionId]" +
                    "  =" +
                    "  @SessionId" +
                    "  AND" +
                    "  [WashData].[TimeStamp]" +
                    "  >=@time)" +
                    "  ORDER BY" +
                    "  [WashData].[SequenceNumber]" +
                    "  ," +
                    "  [WashData].[TimeStamp]" +
                    "  ASC ";

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, sqlFetchWashdata))
                    {
                        // These names must match the @SessionId and @StartFrom placeholders in the
                        // literal batch text, because here they are written by hand rather than
                        // generated from Variables.
                        cmd.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter("@SessionId",typeof(Guid),sessionId),
                            InputParameter("@AuditDatabaseId",typeof(int),auditDatabaseId),
                            InputParameter("@StartFrom",typeof(long),startFrom)
                        });
                        Execute(cmd);
                    }
                }
            }
            catch (SqlException e)
            {
                // As in the other procedures, only SqlException is routed to RaiseError.
                RaiseError(e);
            }
        }
    }

}
