/*
 * Two SQL CLR stored procedures stream the recorded frames of a Windows session from an audit
 * store database, so a client can replay it from a chosen timestamp. Each one checks the client
 * version and replay permission and builds a two-step query. It then opens a connection to the
 * audit store identified by auditDatabaseId, binds the session id, audit database id and start
 * timestamp as parameters, and returns the rows through Execute. Step one finds the last frame
 * strictly before the start, and step two returns every frame from that point on. The V2_1 variant
 * orders by SequenceNumber first and adds each frame's desktop name.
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
    /// <summary>
    /// Output maps the three WashData columns that the second SELECT returns, in the same order.
    /// </summary>
    public class WindowsSessionGetFrameSets : GatewayStoredProcedure<WindowsSessionGetFrameSets, WindowsSessionGetFrameSets.Input, WindowsSessionGetFrameSets.Output, WindowsSessionGetFrameSets.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            /// <summary>
            /// StartFrom is compared against WashData.TimeStamp with &lt; and &gt;= in the query,
            /// so it uses the same scale as the stored timestamps.
            /// </summary>
            [InputMapping((int)Variables.StartFrom)]
            public Int64 StartFrom;

            public Input(Guid sessionId, Int32 auditDatabaseId, Int64 startFrom)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                StartFrom = startFrom;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(WashData), (int)WashData.Columns.SystemTime)]
            public Int64 SystemTime;

            [ColumnMapping(typeof(WashData), (int)WashData.Columns.TimeStamp)]
            public Int64 TimeStamp;

            [ColumnMapping(typeof(WashData), (int)WashData.Columns.Data)]
            public SqlBytes Data;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]SessionId,
            [Variable(Direction.Input)]AuditDatabaseId,
            [Variable(Direction.Input)]StartFrom,
        }

        // ReSharper disable once InconsistentNaming
        [SqlProcedure(Name = "WindowsSessionGetFrameSets")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, Int32 auditDatabaseId, Int64 startFrom)
        {
            CheckVersion(clientVersion);
            // The permission check comes before the query is built and before any audit store
            // connection is opened.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // ReSharper disable once SuggestVarOrType_Elsewhere
            string cmd = 
            Build(
                // Force SQL interpreter to use integer datatype when comparing TimeStamp
                "DECLARE @time BIGINT;",
                // STEP 1: get closes TimeStamp that is less than the requested timestamp
                "SELECT TOP(1)", "@time=", WashData.TimeStamp, "FROM", typeof(WashData), "WITH (NOLOCK)",
                "WHERE", WashData.SessionId, "=", Variables.SessionId, "AND", WashData.TimeStamp, "<", Variables.StartFrom,
                "ORDER BY", WashData.TimeStamp, "DESC;",
                "SET @time = ISNULL(@time,", Variables.StartFrom, ");",
                // STEP 2: get all frames starting with the closest one
                "SELECT", List(
                    WashData.SystemTime, WashData.TimeStamp, WashData.Data
                    ),
                "FROM", typeof(WashData), "WITH (NOLOCK)",
                "WHERE", "(", WashData.SessionId, "=", Variables.SessionId, "AND", WashData.TimeStamp, ">=@time)",
                "ORDER BY", WashData.TimeStamp, "ASC"
            );
            // Example: frames at TimeStamp 100, 200 and 300 with StartFrom 250 set @time to 200
            // and return 200 and 300. With StartFrom 50 there is no earlier frame, so @time stays
            // NULL, ISNULL sets it to 50, and all three frames are returned.
            try
            {
                // Get the database connection string to database specified by managementdb
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, cmd))
                    {
                        // The parameters come from an Input value built from the same three
                        // arguments, whose fields are mapped to the Variables members the query
                        // text refers to.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, startFrom)));
                        // Both statements run on the audit store connection, but the first SELECT
                        // only assigns @time, so the second SELECT supplies the rows the caller
                        // receives.
                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // A SqlException from opening the connection or running the query goes to
                // RaiseError.
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    /// Reuses WindowsSessionGetFrameSets.Input and Variables, so both procedures share the same
    /// inputs; only Output is declared separately.
    /// </summary>
    public class WindowsSessionGetFrameSetsV2_1 : GatewayStoredProcedure<WindowsSessionGetFrameSetsV2_1, WindowsSessionGetFrameSets.Input, WindowsSessionGetFrameSetsV2_1.Output, WindowsSessionGetFrameSets.Variables>
    {
        public struct Output
        {
            [ColumnMapping(typeof(WashData), (int)WashData.Columns.SystemTime)]
            public Int64 SystemTime;

            [ColumnMapping(typeof(WashData), (int)WashData.Columns.TimeStamp)]
            public Int64 TimeStamp;

            [ColumnMapping(typeof(WashData), (int)WashData.Columns.Data)]
            public SqlBytes Data;

            /// <summary>
            /// Filled from DesktopInfo through a LEFT OUTER JOIN on DesktopGuid, so a frame with no
            /// matching desktop row is still returned, without a desktop name.
            /// </summary>
            [ColumnMapping(typeof(DesktopInfo), (int)DesktopInfo.Columns.DesktopName)]
            public string DeskTopName;
        }
        
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "WindowsSessionGetFrameSetsV2_1")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, Int32 auditDatabaseId, Int64 startFrom)
        {
            CheckVersion(clientVersion);
            // As in the first class, permission is checked before the query runs or a connection
            // is opened.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // ReSharper disable once SuggestVarOrType_Elsewhere
            string cmd = 
            @" DECLARE @time BIGINT;
                SELECT TOP(1)
				@time=
				[WashData].[TimeStamp]
				FROM
				[WashData]
				WITH (NOLOCK)
				WHERE
				[WashData].[SessionId]
				=
				@SessionId
				AND
				[WashData].[TimeStamp]
				<
				@StartFrom
				ORDER BY
				[WashData].[SequenceNumber]
				DESC
				,
				[WashData].[TimeStamp]
				DESC;
                SET @time = ISNULL(@time,
				@StartFrom
				);
                SELECT
				[WashData].[SystemTime]
				,
				[WashData].[TimeStamp]
				,
				[WashData].[Data]
				,
				[DesktopInfo].[DesktopName]
				FROM
				[WashData]
				LEFT OUTER JOIN
				[DesktopInfo]
				WITH (NOLOCK)
				ON
				[WashData].[DesktopGuid]
				=
				[DesktopInfo].[DesktopGuid]
				WHERE
				(
				[WashData].[SessionId]
				=
				@SessionId
				AND
				[WashData].[TimeStamp]
				>=@time)
				ORDER BY
				[WashData].[SequenceNumber]
				,
				[WashData].[TimeStamp]
				ASC ";
            // Step one picks the earlier frame with the highest SequenceNumber, taking the latest
            // TimeStamp on ties. Step two orders by SequenceNumber and then TimeStamp. Example:
            // earlier frames (seq 1, ts 200) and (seq 2, ts 150) with StartFrom 250 set @time to
            // 150. Both frames are then returned, seq 1 first, even though its timestamp is later.
            try
            {				
                // Get the database connection string to database specified by managementdb
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, cmd))
                    {                        
                        // These parameter names are written by hand and must match @SessionId and
                        // @StartFrom in the query text above.
                        command.Parameters.AddRange(new[]
                        {
                        InputParameter("@SessionId", typeof (Guid), sessionId),
                        InputParameter("@AuditDatabaseId", typeof (Int32), auditDatabaseId),
                        InputParameter("@StartFrom", typeof (Int64), startFrom),
                        });
                        // Only the second SELECT produces rows for the caller; the first only
                        // assigns @time.
                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
