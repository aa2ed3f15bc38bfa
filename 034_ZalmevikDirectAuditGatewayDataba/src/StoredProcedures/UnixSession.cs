/*
 * Two SQL CLR stored procedures serve replay of a recorded Unix session from an audit store
 * database. UnixSessionGetSnapshot returns the newest snapshot at or before a target timestamp,
 * and UnixSessionGetFramesV2 returns frames from a start timestamp onward. Both run the same
 * steps: client version check, replay permission check, lookup of the store's connection string
 * and type, then one query on a new connection to that store. The store type picks the tables:
 * Snapshot and RawData compared on TimeStamp, or URawData compared on CapturedTime with
 * conversions, so both branches return the same column shape.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetSnapshot : GatewayStoredProcedure<UnixSessionGetSnapshot, UnixSessionGetSnapshot.Input, UnixSessionGetSnapshot.Output, UnixSessionGetSnapshot.Variables>
    {
        /// <summary>
        /// Declaration order matches the Input mapping indices: Session_Id 0, AuditDatabaseId 1,
        /// TargetTimeStamp 2.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,

            [Variable(Direction.Input)]
            AuditDatabaseId,

            [Variable(Direction.Input)]
            TargetTimeStamp,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            [InputMapping(2)]
            public long TargetTimeStamp;

            public Input(
                Guid sessionId,
                int auditDatabaseId,
                long targetTimeStamp
            )
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                TargetTimeStamp = targetTimeStamp;
            }
        }

        /// <summary>
        /// Field order follows both SELECT lists: sequence, captured time, timestamp, terminal
        /// data. Moving a field means reordering the queries too.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(RawData), 2)]
            public int Sequence;

            [ColumnMapping(typeof(RawData), 3)]
            public DateTime CapturedTime;

            [ColumnMapping(typeof(RawData), 4)]
            public long TimeStamp;

            [ColumnMapping(typeof(RawData), 10)]
            public byte[] Snapshot;
        }

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "UnixSessionGetSnapshot")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditDatabaseId,
            long targetTimeStamp
        )
        {
            CheckVersion(clientVersion);

            // Permission is checked per session and audit database before the store's connection
            // string is looked up.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                // The audit database id picks which store the query runs against, through a
                // separate connection opened from this string.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var targetDatabaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                if (targetDatabaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    using (var connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        // TOP(1) with Sequence DESC picks the latest snapshot not after the
                        // target. For example, snapshots with sequences 3, 7 and 9 at timestamps
                        // 100, 250 and 400 with a target of 300 leave 3 and 7, and 7 is returned.
                        var sql = Build(
                            "SELECT TOP(1)", List(
                                Snapshot.Sequence,
                                Snapshot.CapturedTime,
                                Snapshot.TimeStamp,
                                Snapshot.TerminalData),
                            "FROM", typeof(Snapshot),
                            "WITH (NOLOCK)",
                            "WHERE", Snapshot.SessionId, "= ", Variables.Session_Id,
                            "AND", Snapshot.TimeStamp, "<=", Variables.TargetTimeStamp,
                            "ORDER BY", Snapshot.Sequence, "DESC");

                        using (var command = CreateCommand(connection, sql))
                        {
                            command.Parameters.AddRange(Parameters(
                                new Input(sessionId, auditDatabaseId, targetTimeStamp)));

                            Execute(command);
                        }
                    }
                }
                else if (targetDatabaseType == AuditStoreDatabaseType.Unix)
                {
                    using (var connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        // This branch compares on CapturedTime, so the bigint target becomes a
                        // datetime through BigIntToDateTime, and CapturedTime becomes a bigint
                        // through DateTimeToBigInt for the timestamp column. This keeps the same
                        // four columns as the other branch, and Type = 0 restricts rows to that
                        // type.
                        var sql = Build(
                            "SELECT TOP(1)", URawData.Sequence, ",", URawData.CapturedTime, ",",
                            DateTimeToBigInt(URawData.CapturedTime), ",",
                            URawData.TerminalData,
                            "FROM", typeof (URawData),
                            "WITH (NOLOCK)",
                            "WHERE", URawData.Session_Id, "=", Variables.Session_Id,
                            "AND", URawData.CapturedTime, "<=", BigIntToDateTime(Variables.TargetTimeStamp),
                            "AND", URawData.Type, "= 0",
                            "ORDER BY", URawData.Sequence, "DESC");
                        using (var command = CreateCommand(connection, sql))
                        {
                            command.Parameters.AddRange(Parameters(
                                new Input(sessionId, auditDatabaseId, targetTimeStamp)));

                            Execute(command);
                        }
                    }
                }
                else
                {
                    // Any other store type ends here. This is not a SqlException, so the catch
                    // below does not pass it to RaiseError.
                    throw new Exception("Unknown Audit Store type");
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }

    public class UnixSessionGetFramesV2 : GatewayStoredProcedure<UnixSessionGetFramesV2, UnixSessionGetFramesV2.Input, UnixSessionGetFramesV2.Output, UnixSessionGetFramesV2.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,

            [Variable(Direction.Input)]
            AuditDatabaseId,

            [Variable(Direction.Input)]
            StartTimeStamp,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            [InputMapping(2)]
            public long StartTimeStamp;

            public Input(
                Guid sessionId,
                int auditDatabaseId,
                long startTimeStamp
            )
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                StartTimeStamp = startTimeStamp;
            }
        }

        /// <summary>
        /// Field order follows both SELECT lists: time, timestamp, type, data, sequence, height,
        /// width, skipped. The ColumnMapping numbers run out of order, so check both when moving a
        /// field or column.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof (RawData), 3)]
            public DateTime CapturedTime;

            [ColumnMapping(typeof (RawData), 4)]
            public long TimeStamp;

            [ColumnMapping(typeof (RawData), 5)]
            public PacketType Type;

            [ColumnMapping(typeof (RawData), 10)]
            public byte[] Data;

            [ColumnMapping(typeof (RawData), 2)]
            public int Sequence;

            [ColumnMapping(typeof (RawData), 7)]
            public int ScreenHeight;

            [ColumnMapping(typeof (RawData), 6)]
            public int ScreenWidth;

            [ColumnMapping(typeof (RawData), 14)]
            public int IsSkipped;
        }

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "UnixSessionGetFramesV2")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditDatabaseId,
            Int64 startTimeStamp
        )
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var targetDatabaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                // The statement is built before any connection is opened, so an unknown store type
                // throws without connecting.
                var sql = string.Empty;
                if (targetDatabaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    // Snapshot rows get Type 0 and zeros for height, width and skipped so they
                    // line up with the RawData columns in the UNION ALL. Snapshots use >= and raw
                    // rows use >, so a snapshot exactly at the start is returned while a raw row
                    // there is not. Sorting by Sequence, then Type DESC, puts higher types first
                    // within one sequence; for example, a raw type 2 row at sequence 5 precedes
                    // the snapshot at sequence 5.
                    sql = Build(
                        "SELECT", 
                        Snapshot.CapturedTime, ",",
                        Snapshot.TimeStamp, ",",
                        0, "AS [TYPE],",
                        Snapshot.TerminalData, ",",
                        Snapshot.Sequence, "AS [Sequence], 0, 0, 0", 
                        "FROM", typeof(Snapshot), 
                        "WITH (NOLOCK)", 
                        "WHERE", 
                        Snapshot.SessionId, "=", Variables.Session_Id, 
                        "AND", Snapshot.TimeStamp, ">=", Variables.StartTimeStamp,

                        "UNION ALL",

                        "SELECT", List(RawData.CapturedTime, RawData.TimeStamp, RawData.Type, RawData.TerminalData, RawData.Sequence, RawData.ScreenHeight, RawData.ScreenWidth, RawData.IsSkipped), 
                        "FROM", typeof(RawData), 
                        "WITH (NOLOCK)", 
                        "WHERE", 
                        RawData.SessionId, "=", Variables.Session_Id, 
                        "AND", RawData.TimeStamp, ">", Variables.StartTimeStamp, 
                        "ORDER BY [Sequence] ASC, [Type] DESC"
                        );
                }
                else if (targetDatabaseType == AuditStoreDatabaseType.Unix)
                {
                    // No union here: one URawData query returns every type, derives the timestamp
                    // from CapturedTime, and supplies IsSkipped as a literal 0. The start bound is
                    // >= on the converted datetime.
                    sql = Build(
                        "SELECT ",
                        URawData.CapturedTime, ",", DateTimeToBigInt(URawData.CapturedTime), "AS [TimeStamp]," ,
                        List(URawData.Type, URawData.TerminalData, URawData.Sequence, URawData.ScreenHeight, URawData.ScreenWidth, 0),
                        "FROM", typeof (URawData),
                        "WITH (NOLOCK)",
                        "WHERE",
                        URawData.Session_Id, "=", Variables.Session_Id,
                        "AND", URawData.CapturedTime, ">=", BigIntToDateTime(Variables.StartTimeStamp),
                        "ORDER BY", URawData.Sequence, "ASC,", URawData.Type, "DESC"
                        );
                }
                else
                {
                    throw new Exception("Unknown Audit Store type");
                }

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Traces the generated statement on the store connection before it runs,
                    // whichever branch built it.
                    SqlTrace.Trace(connection, "sql = {0}", sql);

                    using (var command = CreateCommand(connection, sql))
                    {
                        // Input's mapping indices 0, 1 and 2 line up with Session_Id,
                        // AuditDatabaseId and StartTimeStamp in Variables' declaration order.
                        command.Parameters.AddRange(Parameters(
                            new Input(sessionId, auditDatabaseId, startTimeStamp)));

                        Execute(command);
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
