/*
 * Returns the earliest recorded frame of one Unix session for replay, once the client version and
 * the caller's replay permission have been checked. The audit store's type, looked up by
 * auditDatabaseId, decides which query is built: a union of snapshot and raw-data rows for a
 * combined store, or raw data alone for a Unix-only store. The query runs on a new connection to
 * that store, with its parameters built from an Input value, and Execute is handed the command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetFirstFrame : GatewayStoredProcedure<UnixSessionGetFirstFrame, UnixSessionGetFirstFrame.Input, UnixSessionGetFirstFrame.Output, UnixSessionGetFirstFrame.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetFirstFrame")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            // First lets see if we have access to this session
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            // Only SqlException is caught here and passed to RaiseError; the Exception thrown for
            // an unknown store type leaves this method unchanged.
            try
            {
                string connectionString = 
                    GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                AuditStoreDatabaseType auditStoreDatabaseType =
                    GetAuditStoreDatabaseTypeById(auditDatabaseId);

                // Stays empty only until one of the branches below assigns it; the final else
                // throws instead of running an empty command.
                string commandText = string.Empty;

                if (auditStoreDatabaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    // Snapshot rows are given the Full packet type and zero screen height and
                    // width, so their columns line up with RawData rows in the UNION ALL. Both
                    // halves drop rows whose TimeStamp is not above the tick count of
                    // UNKNOWN_SESSION_DATE_TIME. The outer query takes the lowest Sequence; when a
                    // snapshot and a raw row share that Sequence, the row with the larger Type
                    // value is the one TOP(1) returns.
                    commandText = Build(
                        "SELECT TOP(1)",
                        FirstFrame.CapturedTime, ",", FirstFrame.TimeStamp, ",", FirstFrame.Type, ",", FirstFrame.TerminalData, ",",
                        FirstFrame.Sequence, ",", FirstFrame.ScreenHeight, ",", FirstFrame.ScreenWidth,
                        "FROM", "(",
                            "SELECT", Snapshot.CapturedTime, ",", Snapshot.TimeStamp, ",", (int)PacketType.Full, "AS", FirstFrame.Type.ToString(), ",", Snapshot.TerminalData, ",", 
                            Snapshot.Sequence, "AS", FirstFrame.Sequence.ToString(), ", 0 AS", FirstFrame.ScreenHeight.ToString(), 
                            ", 0 AS", FirstFrame.ScreenWidth.ToString(),
                            "FROM", typeof(Snapshot), "WITH (NOLOCK)",
                            "WHERE", Snapshot.SessionId, "=", Variables.Session_Id,
                            "AND", Snapshot.TimeStamp, ">", SessionProperty.UNKNOWN_SESSION_DATE_TIME.Ticks,
                            "UNION ALL",
                            "SELECT", List(
                                RawData.CapturedTime, RawData.TimeStamp, RawData.Type, RawData.TerminalData, RawData.Sequence, RawData.ScreenHeight, RawData.ScreenWidth
                            ), "FROM", typeof(RawData), "WITH (NOLOCK)",
                            "WHERE", RawData.SessionId, "=", Variables.Session_Id,
                            "AND", RawData.TimeStamp, ">", SessionProperty.UNKNOWN_SESSION_DATE_TIME.Ticks,
                        ") AS", typeof(FirstFrame),
                        "ORDER BY", FirstFrame.Sequence, "ASC,", FirstFrame.Type, "DESC");
                }
                else if (auditStoreDatabaseType == AuditStoreDatabaseType.Unix)
                {
                    // URawData has no TimeStamp column here, so one is computed from CapturedTime
                    // with DateTimeToBigInt to keep the same result shape. The cutoff tick count
                    // is turned back into a date with BigIntToDateTime so it can be compared with
                    // CapturedTime. Ordering here uses Sequence alone.
                    commandText = Build(
                        "SELECT TOP(1)", URawData.CapturedTime, ",", DateTimeToBigInt(URawData.CapturedTime), "AS [TimeStamp],",
                        List(
                            URawData.Type, URawData.TerminalData, URawData.Sequence, URawData.ScreenHeight, URawData.ScreenWidth
                        ), "FROM", typeof(URawData), "WITH (NOLOCK)",
                        "WHERE", URawData.Session_Id, "=", Variables.Session_Id,
                        "AND", URawData.CapturedTime, ">", BigIntToDateTime(SessionProperty.UNKNOWN_SESSION_DATE_TIME.Ticks),
                        "ORDER BY", URawData.Sequence, "ASC");
                }
                else
                {
                    throw new Exception("Unknown Audit Store type");
                }

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, commandText))
                    {
                        // Parameters builds the command's parameters from the Input fields, which
                        // supply the value the query text refers to as Variables.Session_Id.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));

                        Execute(command);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }

        #region Input/Output/Variables
        /// <summary>
        /// Describes the derived table that the WindowsAndUnix query names with typeof(FirstFrame).
        /// Its members serve as the column names in the outer SELECT and ORDER BY, and as the
        /// aliases given to the snapshot columns.
        /// </summary>
        [Table("FirstFrame", true)]
        private enum FirstFrame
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
        /// Carries the procedure arguments into Parameters; each InputMapping number gives the
        /// field's position.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(
                Guid sessionId, int auditDatabaseId)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
            }
        }
        /// <summary>
        /// Field layout of a returned frame, with each ColumnMapping pointing at a RawData column
        /// by number.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(RawData), 3)]
            public DateTime CapturedTime;
            [ColumnMapping(typeof(RawData), 4)]
            public Int64 TimeStamp;
            [ColumnMapping(typeof(RawData), 5)]
            public PacketType Type;
            [ColumnMapping(typeof(RawData), 10)]
            public Byte[] Data;
            [ColumnMapping(typeof(RawData), 2)]
            public Int32 Sequence;
            [ColumnMapping(typeof(RawData), 7)]
            public Int32 ScreenHeight;
            [ColumnMapping(typeof(RawData), 6)]
            public Int32 ScreenWidth;
        }
        /// <summary>
        /// Names the variables that the built query text refers to, such as Session_Id in both
        /// WHERE clauses.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId
        };
        #endregion
    }
}
