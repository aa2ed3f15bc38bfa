/*
 * Returns the frames of one Unix session from a given time stamp onward, for replay, once the
 * client version and the caller's replay permission have been checked. As in
 * UnixSessionGetFirstFrame, the store type found by auditDatabaseId chooses between a union of
 * snapshots and raw data and a raw-data-only query. Here every matching row is returned in order
 * rather than just the first, and startTimeStamp is passed as a third input. The query runs on a
 * new connection to the store, and SqlException errors go to RaiseError.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetFrames : GatewayStoredProcedure<UnixSessionGetFrames, UnixSessionGetFrames.Input, UnixSessionGetFrames.Output, UnixSessionGetFrames.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetFrames")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditDatabaseId,
            long startTimeStamp)
        {
            CheckVersion(clientVersion);

            // First lets see if we have access to this session
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            // Only SqlException is handled; the Exception for an unknown store type is not caught
            // here.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                AuditStoreDatabaseType auditStoreDatabaseType =
                    GetAuditStoreDatabaseTypeById(auditDatabaseId);

                string commandText = string.Empty;

                if (auditStoreDatabaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    // Snapshot rows at exactly startTimeStamp are kept (>=), while raw rows must
                    // be strictly later (>). For example, with a start of 500, a snapshot stamped
                    // 500 is returned but a raw packet stamped 500 is not. Snapshots are labelled
                    // Full with zero screen sizes. The ORDER BY by column name applies to the
                    // whole UNION ALL: it sorts by Sequence, then by the larger Type first.
                    commandText = Build(
                        "SELECT", Snapshot.CapturedTime, ",", Snapshot.TimeStamp, ",", (int)PacketType.Full, "AS [TYPE],", Snapshot.TerminalData, ",", Snapshot.Sequence, "AS [Sequence], 0, 0",
                        "FROM", typeof(Snapshot), "WITH (NOLOCK)",
                        "WHERE", Snapshot.SessionId, "=", Variables.Session_Id,
                        "AND", Snapshot.TimeStamp, ">=", Variables.StartTimeStamp,
                        "UNION ALL",
                        "SELECT", List(
                            RawData.CapturedTime, RawData.TimeStamp, RawData.Type, RawData.TerminalData, RawData.Sequence, RawData.ScreenHeight, RawData.ScreenWidth
                        ), "FROM", typeof(RawData), "WITH (NOLOCK)",
                        "WHERE", RawData.SessionId, "=", Variables.Session_Id,
                        "AND", RawData.TimeStamp, ">", Variables.StartTimeStamp,
                        "ORDER BY [Sequence] ASC, [Type] DESC");
                }
                else if (auditStoreDatabaseType == AuditStoreDatabaseType.Unix)
                {
                    // Here startTimeStamp is converted to a date by BigIntToDateTime and compared
                    // with CapturedTime inclusively. TimeStamp is again derived from CapturedTime,
                    // and equal Sequence values are ordered by Type descending.
                    commandText = Build(
                        "SELECT ", URawData.CapturedTime, ",", DateTimeToBigInt(URawData.CapturedTime), "AS [TimeStamp],",
                        List(
                            URawData.Type, URawData.TerminalData, URawData.Sequence, URawData.ScreenHeight, URawData.ScreenWidth
                        ), "FROM", typeof(URawData), "WITH (NOLOCK)",
                        "WHERE", URawData.Session_Id, "=", Variables.Session_Id,
                        "AND", URawData.CapturedTime, ">=", BigIntToDateTime(Variables.StartTimeStamp),
                        "ORDER BY", URawData.Sequence, "ASC,", URawData.Type, "DESC");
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
                        // StartTimeStamp is the third Input field (mapping 2) and supplies
                        // Variables.StartTimeStamp in the query text.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, startTimeStamp)));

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
        /// Carries the three procedure arguments into Parameters in InputMapping order.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            [InputMapping(2)]
            public long StartTimeStamp;

            public Input(
                Guid sessionId, int auditDatabaseId, long startTimeStamp)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                StartTimeStamp = startTimeStamp;
            }
        }
        /// <summary>
        /// Same column mapping as the Output of UnixSessionGetFirstFrame, so both procedures
        /// describe frames alike.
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
        /// Names the variables used in the query text; StartTimeStamp bounds both the snapshot and
        /// the raw-data filters.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            StartTimeStamp
        };
        #endregion
    }
}
