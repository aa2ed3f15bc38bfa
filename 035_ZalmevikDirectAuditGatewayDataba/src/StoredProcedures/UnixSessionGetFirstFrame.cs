/*
 * Returns the earliest replayable frame of a Unix session as a one-row result set. After the
 * version and replay permission checks, the stored procedure opens the audit store database chosen
 * by id. It then runs one query there that merges the session's Snapshot and RawData rows and
 * keeps the row with the lowest sequence. The Input, Output and Variables types describe the
 * parameters and result columns that the inherited Parameters and Execute helpers work from.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetFirstFrame : GatewayStoredProcedure<UnixSessionGetFirstFrame, UnixSessionGetFirstFrame.Input, UnixSessionGetFirstFrame.Output, UnixSessionGetFirstFrame.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.Session_Id)]
            public System.Guid SessionId;

            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Lists, with their SQL types, the same seven columns as the FirstFrame derived table the
        /// query builds; a length of -1 on VarBinary means varbinary(max).
        /// </summary>
        [Table("FirstFrame", true)]
        enum FirstFrame
        {
            [Column(SqlDbType.Int)]
            Sequence,

            [Column(SqlDbType.DateTime)]
            CapturedTime,

            [Column(SqlDbType.BigInt)]
            TimeStamp,

            [Column(SqlDbType.TinyInt)]
            Type,

            [Column(SqlDbType.Int, true)]
            ScreenWidth,

            [Column(SqlDbType.Int, true)]
            ScreenHeight,

            [Column(SqlDbType.VarBinary, -1, true)]
            TerminalData
        }

        /// <summary>
        /// Fields follow the SELECT order of s_Query and map by RawData column identifiers, because
        /// the union returns snapshot rows under the same column names.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(RawData), (int)RawData.CapturedTime)]
            public DateTime CapturedTime;

            [ColumnMapping(typeof(RawData), (int)RawData.TimeStamp)]
            public long TimeStamp;

            [ColumnMapping(typeof(RawData), (int)RawData.Type)]
            public PacketType Type;

            [ColumnMapping(typeof(RawData), (int)RawData.TerminalData)]
            public byte[] Data;

            [ColumnMapping(typeof(RawData), (int)RawData.Sequence)]
            public int Sequence;

            [ColumnMapping(typeof(RawData), (int)RawData.ScreenHeight)]
            public int ScreenHeight;

            [ColumnMapping(typeof(RawData), (int)RawData.ScreenWidth)]
            public int ScreenWidth;

        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        /// <summary>
        /// Snapshot rows get Type 0 and a screen size of 0 so that both halves share one column
        /// list. Ordering by Sequence ascending and then Type descending means that when a snapshot
        /// and a raw row share a sequence, the raw row is chosen unless its Type is also 0. For
        /// example, a snapshot and a Type 2 raw row both at Sequence 5 yield the raw row. NOLOCK
        /// reads without shared locks, so rows from uncommitted writes can be seen.
        /// </summary>
        private const string s_Query = @" 
SELECT TOP(1) 
  [FirstFrame].[CapturedTime] 
  , [FirstFrame].[TimeStamp] 
  , [FirstFrame].[Type] 
  , [FirstFrame].[TerminalData] 
  , [FirstFrame].[Sequence] 
  , [FirstFrame].[ScreenHeight] 
  , [FirstFrame].[ScreenWidth] 
FROM 
( 
SELECT  
  [Snapshot].[CapturedTime] 
  , [Snapshot].[TimeStamp] 
  , 0 AS Type 
  , [Snapshot].[TerminalData] 
  , [Snapshot].[Sequence] AS Sequence 
  , 0 AS ScreenHeight 
  , 0 AS ScreenWidth 
FROM 
  [Snapshot] WITH (NOLOCK) 
WHERE 
  [Snapshot].[SessionId] = @Session_Id 
  AND 
  [Snapshot].[TimeStamp] > {0} 
UNION ALL 
SELECT  
  [RawData].[CapturedTime] 
  , [RawData].[TimeStamp] 
  , [RawData].[Type] 
  , [RawData].[TerminalData] 
  , [RawData].[Sequence] 
  , [RawData].[ScreenHeight] 
  , [RawData].[ScreenWidth] 
FROM 
  [RawData] WITH (NOLOCK) 
WHERE 
  [RawData].[SessionId] = @Session_Id 
  AND 
  [RawData].[TimeStamp] > {0} 
) AS [FirstFrame]
ORDER BY [FirstFrame].[Sequence] ASC, [FirstFrame].[Type] DESC ";

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "UnixSessionGetFirstFrame")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            UnixSessionGetFirstFrame.CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                // Rows whose TimeStamp is not greater than the ticks of this date are left out of
                // both halves of the union.
                DateTime emptySessionDateTime = SessionProperty.UNKNOWN_SESSION_DATE_TIME;
                // Get audit database connection
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                // The ticks are a long, so {0} becomes a plain integer literal; any literal brace
                // added to s_Query must be doubled for string.Format.
                var query = string.Format(s_Query, emptySessionDateTime.Ticks);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, query))
                    {
                        // Parameters builds the SqlParameter list from the Input mapping
                        // attributes, and Execute then runs the command.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
                        UnixSessionGetFirstFrame.Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException goes to RaiseError; other exception types propagate unchanged.
                RaiseError(ex);
            }
        }
    }
}
