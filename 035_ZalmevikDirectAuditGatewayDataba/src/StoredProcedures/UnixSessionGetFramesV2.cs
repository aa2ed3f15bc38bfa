/*
 * Streams the frames of a recorded Unix session, from a start timestamp onward, out of the audit
 * store database selected by id. Each frame carries an IsSkipped flag. After the client version
 * check and the replay permission check, it resolves the audit store connection string and opens a
 * connection. It traces the literal SQL text, binds three named parameters and executes the
 * command. Snapshot and raw data rows come back as one result ordered by Sequence and then Type. A
 * SqlException from any of these steps is handed to RaiseError.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    using Microsoft.SqlServer.Server;
    using RawDataTable = Zalmevik.DirectAudit.GatewayDatabase.Tables.RawData;

    public class UnixSessionGetFramesV2 : GatewayStoredProcedure<UnixSessionGetFramesV2, UnixSessionGetFramesV2.Input, UnixSessionGetFramesV2.Output, UnixSessionGetFramesV2.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,

            [Variable(Direction.Input)]
            AuditDatabaseId,

            [Variable(Direction.Input)]
            StartTimeStamp
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            [InputMapping(2)]
            public long StartTimeStamp;

            public Input(Guid sessionId, int auditDatabaseId, long startTimeStamp)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                StartTimeStamp = startTimeStamp;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Fields follow the SELECT column order. The snapshot branch supplies 0 for Type,
            /// ScreenHeight, ScreenWidth and IsSkipped.
            /// </summary>
            [ColumnMapping(typeof(RawDataTable), RawData.CapturedTime)]
            public DateTime CapturedTime;

            [ColumnMapping(typeof(RawDataTable), RawData.TimeStamp)]
            public Int64 TimeStamp;

            [ColumnMapping(typeof(RawDataTable), RawData.Type)]
            public PacketType Type;

            [ColumnMapping(typeof(RawDataTable), RawData.TerminalData)]
            public byte[] Data;

            [ColumnMapping(typeof(RawDataTable), RawData.Sequence)]
            public int Sequence;

            [ColumnMapping(typeof(RawDataTable), RawData.ScreenHeight)]
            public int ScreenHeight;

            [ColumnMapping(typeof(RawDataTable), RawData.ScreenWidth)]
            public int ScreenWidth;

            /// <summary>
            /// IsSkipped is the eighth column, so the snapshot branch needs the third trailing
            /// literal 0 to keep both UNION ALL branches the same width.
            /// </summary>
            [ColumnMapping(typeof(RawDataTable), RawData.IsSkipped)]
            public int IsSkipped;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "UnixSessionGetFramesV2")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, Int64 startTimeStamp)
        {
            // check version compability
            CheckVersion(clientVersion);

            // Permission is checked before the audit store connection string is resolved or any
            // connection is made.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                // Snapshots match TimeStamp >= @StartTimeStamp and raw data matches >. With a
                // start of 500, a snapshot at 500 is included, a raw row at 500 is left out, and a
                // raw row at 501 is included. ORDER BY uses the [TYPE] and [Sequence] aliases from
                // the first branch. When Sequence values are equal, snapshot rows, whose Type is
                // 0, follow rows with a higher Type.
                string sql =
                    " SELECT  [Snapshot].[CapturedTime]  ,  [Snapshot].[TimeStamp]  ,  0  AS [TYPE],  [Snapshot].[TerminalData]  ,  [Snapshot].[Sequence]  AS [Sequence], 0, 0, 0  FROM  [Snapshot]  WITH (NOLOCK)  WHERE  [Snapshot].[SessionId]  =  @Session_Id  AND  [Snapshot].[TimeStamp]  >=  @StartTimeStamp  UNION ALL  SELECT   [RawData].[CapturedTime] ,  [RawData].[TimeStamp] ,  [RawData].[Type] ,  [RawData].[TerminalData] ,  [RawData].[Sequence] ,  [RawData].[ScreenHeight] ,  [RawData].[ScreenWidth] ,  [RawData].[IsSkipped]   FROM  [RawData]  WITH (NOLOCK)  WHERE  [RawData].[SessionId]  =  @Session_Id  AND  [RawData].[TimeStamp]  >  @StartTimeStamp  ORDER BY [Sequence] ASC, [Type] DESC ";

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // The trace runs after Open, so it has a live connection to trace through.
                    SqlTrace.Trace(connection, "sql = {0}", sql);

                    using (var command = CreateCommand(connection, sql))
                    {
                        // These names must match the @ placeholders in the literal SQL; renaming
                        // one side only leaves a placeholder unbound.
                        command.Parameters.AddRange(
                            new[] { 
                                InputParameter("@Session_Id", typeof(Guid), sessionId),
                                InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId),  
                                InputParameter("@StartTimeStamp", typeof(long), startTimeStamp)});


                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is routed to RaiseError; other exceptions propagate unchanged.
                RaiseError(ex);
            }
        }
    }
}
