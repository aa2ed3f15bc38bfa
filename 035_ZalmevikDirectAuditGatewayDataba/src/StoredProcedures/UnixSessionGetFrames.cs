/*
 * Streams the recorded frames of a Unix session, from a start timestamp onward, out of the audit
 * store database that the given id selects. The procedure checks the client version, then checks
 * that the caller may replay the session, and only then contacts the audit store. The query is
 * built by Build from table column constants and the Variables names. It merges snapshot rows with
 * raw data rows in one ordered result, and its parameters are bound from an Input value. A
 * SqlException raised while resolving the connection string, connecting or executing is passed to
 * RaiseError.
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

    public class UnixSessionGetFrames : GatewayStoredProcedure<UnixSessionGetFrames, UnixSessionGetFrames.Input, UnixSessionGetFrames.Output, UnixSessionGetFrames.Variables>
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
            /// <summary>
            /// Input positions 0, 1 and 2 follow the order of the Variables enum members.
            /// </summary>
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
            /// Fields follow the SELECT column order. Snapshot rows fill Type, ScreenHeight and
            /// ScreenWidth with the literal 0.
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
        }

        [SqlProcedure(Name = "UnixSessionGetFrames")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, Int64 startTimeStamp)
        {
            // check version compability
            CheckVersion(clientVersion);

            // The permission check uses the session and audit database ids before any connection
            // to the audit store is opened.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                // This lookup sits inside the try, so a SqlException it raises also reaches
                // RaiseError.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                // Snapshots use >= while raw data uses >. With a start of 500, a snapshot at 500
                // is returned but a raw row at 500 is not, and a raw row at 501 is. The [TYPE] and
                // [Sequence] aliases name the union columns used by ORDER BY. When Sequence values
                // are equal, snapshot rows, whose Type is 0, sort after any row with a higher
                // Type.
                string sql =
                    Build("SELECT",
                          Snapshot.CapturedTime, ",",
                          Snapshot.TimeStamp, ",",
                          0, "AS [TYPE],", 
                          Snapshot.TerminalData, ",",
                          Snapshot.Sequence, "AS [Sequence], 0, 0",
                          "FROM", typeof(Tables.Snapshot), "WITH (NOLOCK)",
                          "WHERE",
                          Snapshot.SessionId, "=", Variables.Session_Id, "AND",
                          Snapshot.TimeStamp, ">=", Variables.StartTimeStamp,
                          "UNION ALL",
                          "SELECT",
                          List(RawData.CapturedTime, RawData.TimeStamp, RawData.Type, RawData.TerminalData, RawData.Sequence, RawData.ScreenHeight, RawData.ScreenWidth),
                          "FROM", typeof(Tables.RawData), "WITH (NOLOCK)",
                          "WHERE",
                          RawData.SessionId, "=", Variables.Session_Id, "AND",
                          RawData.TimeStamp, ">", Variables.StartTimeStamp,
                          "ORDER BY [Sequence] ASC, [Type] DESC");

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, sql))
                    {
                        // Parameters builds the parameter list from the Input struct's mapped
                        // fields.
                        command.Parameters.AddRange(
                            Parameters(new Input(sessionId, auditDatabaseId, startTimeStamp)));

                        Execute(command);
                    }
                }

            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here; other exception types leave the procedure
                // unhandled.
                RaiseError(ex);
            }
        }
    }
}
