/*
 * Reports three things for one Unix session through out parameters: the highest RawData sequence
 * with that row's captured time and timestamp, the highest Snapshot sequence with its terminal
 * data, and the highest Command sequence. One three-statement batch assigns six output parameters.
 * Afterwards each out value is first given a default and then read from its parameter with
 * SqlHelper.GetValue. The Output struct and the Variables enum repeat the same names, SQL types
 * and sizes as the parameters declared here.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionGetLastSequences : AuditDatabaseStoredProcedure<UnixSessionGetLastSequences, UnixSessionGetLastSequences.Input, UnixSessionGetLastSequences.Output, UnixSessionGetLastSequences.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security.Database", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Suppress due to CA302 failure. No fix is needed.")]
        public static void StoredProcedure(
            String clientVersion,
            Guid sessionId,
            out Int32 sequence,
            out Int32 snapshotSequence,
            out Byte[] snapshotData,
            out Int32 commandSequence,
            out DateTime dataCapturedTime,
            out Int64 dataTimeStamp)
        {
            CheckVersion(clientVersion);

            // Each SELECT TOP 1 ordered by Sequence DESC picks the latest row; for example,
            // RawData sequences 3, 7 and 5 give @Sequence 7 with that row's CapturedTime and
            // TimeStamp. If no row matches, an assignment SELECT assigns nothing, so those outputs
            // keep their initial value. ISNULL(MAX(...), 0) makes @CommandSequence 0 when the
            // session has no commands. NOLOCK avoids shared locks but can read uncommitted rows.
            String sql =
                " SELECT TOP 1  @Sequence  =  [RawData].[Sequence] " +
                " ,  @DataCapturedTime  =  [RawData].[CapturedTime] " +
                " ,  @DataTimeStamp  =  [RawData].[TimeStamp] " +
                " FROM  [RawData]  WITH(NOLOCK)  WHERE " +
                "  [RawData].[SessionId]  =  @SessionId " +
                " ORDER BY  [RawData].[Sequence]  DESC " +

                " SELECT TOP 1  @SnapshotSequence  =  [Snapshot].[Sequence] " +
                " ,  @SnapshotData  =  [Snapshot].[TerminalData] " +
                " FROM  [Snapshot]  WITH(NOLOCK)  WHERE " +
                "  [Snapshot].[SessionId]  =  @SessionId " +
                " ORDER BY  [Snapshot].[Sequence]  DESC " +

                " SELECT  @CommandSequence  = ISNULL(MAX(" +
                "  [Command].[Sequence] " +
                " ), 0)  FROM  [Command]  WITH(NOLOCK)  WHERE " +
                "  [Command].[SessionId]  =  @SessionId ";

            using (SqlCommand command = CreateCommand(sql))
            {
                // A size of -1 declares varbinary(max), so snapshot terminal data of any length
                // fits in the output parameter.
                command.Parameters.AddRange(
                    new SqlParameter[]{
                        InputParameter("@"+Variables.SessionId, typeof(Guid), sessionId),
                        OutputParameter("@"+Variables.Sequence, SqlDbType.Int),
                        OutputParameter("@"+Variables.SnapshotSequence, SqlDbType.Int),
                        OutputParameter("@"+Variables.SnapshotData, SqlDbType.VarBinary, -1),
                        OutputParameter("@"+Variables.CommandSequence, SqlDbType.Int),
                        OutputParameter("@"+Variables.DataCapturedTime, SqlDbType.DateTime),
                        OutputParameter("@"+Variables.DataTimeStamp, SqlDbType.BigInt)
                    }
                    );

                // The batch contains only variable-assignment SELECTs, which return no result set,
                // so nothing but messages reaches the client and all data comes back through the
                // output parameters.
                SqlContext.Pipe.ExecuteAndSend(command);

                // Initialize output values to default
                sequence = 0;
                snapshotSequence = 0;
                // The snapshot data default is taken from
                // UnixSessionProperty.DEFAULT_DATA_TERMINALDATA rather than left null.
                snapshotData = UnixSessionProperty.DEFAULT_DATA_TERMINALDATA;
                commandSequence = 0;
                // SqlDateTime.MinValue is the earliest value a SQL datetime can hold, converted
                // here to a DateTime.
                dataCapturedTime = (DateTime)SqlDateTime.MinValue;
                // The default timestamp is derived from the default captured time's Ticks, so the
                // two defaults describe the same moment.
                dataTimeStamp = dataCapturedTime.Ticks;

                // Query the results
                SqlHelper.GetValue<Int32>(command, Variables.Sequence, ref sequence);
                // The snapshot values come from the second statement, independent of whether any
                // RawData rows were found.
                SqlHelper.GetValue<Int32>(command, Variables.SnapshotSequence, ref snapshotSequence);
                SqlHelper.GetValue<Byte[]>(command, Variables.SnapshotData, ref snapshotData);
                // Because of ISNULL in the batch, this parameter always holds either 0 or the real
                // maximum Command sequence.
                SqlHelper.GetValue<Int32>(command, Variables.CommandSequence, ref commandSequence);
                SqlHelper.GetValue<DateTime>(command, Variables.DataCapturedTime, ref dataCapturedTime);
                SqlHelper.GetValue<Int64>(command, Variables.DataTimeStamp, ref dataTimeStamp);
            }
        }

        /// <summary></summary>
        public struct Input
        {
            /// <summary></summary>
            [InputMapping((Int32)Variables.SessionId)]
            public Guid SessionId;

            /// <summary></summary>
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary></summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "sequence", Justification = "It's not a type name.")]
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        public struct Output
        {
            /// <summary></summary>
            [OutputMapping((Int32)Variables.Sequence, SqlDbType.Int)]
            public Int32 Sequence;

            /// <summary></summary>
            [OutputMapping((Int32)Variables.SnapshotSequence, SqlDbType.Int)]
            public Int32 SnapshotSequence;

            /// <summary></summary>
            [OutputMapping((Int32)Variables.SnapshotData, SqlDbType.VarBinary, -1)]
            public Byte[] SnapshotData;

            /// <summary></summary>
            [OutputMapping((Int32)Variables.CommandSequence, SqlDbType.Int)]
            public Int32 CommandSequence;

            /// <summary></summary>
            [OutputMapping((Int32)Variables.DataCapturedTime, SqlDbType.DateTime)]
            public DateTime DataCapturedTime;

            /// <summary></summary>
            [OutputMapping((Int32)Variables.DataTimeStamp, SqlDbType.BigInt)]
            public Int64 DataTimeStamp;
        }

        /// <summary></summary>
        public enum Variables
        {
            /// <summary></summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary></summary>
            [Variable(Direction.Output)]
            Sequence,

            /// <summary></summary>
            [Variable(Direction.Output)]
            SnapshotSequence,

            /// <summary></summary>
            [Variable(Direction.Output)]
            SnapshotData,

            /// <summary></summary>
            [Variable(Direction.Output)]
            CommandSequence,

            /// <summary></summary>
            [Variable(Direction.Output)]
            DataCapturedTime,

            /// <summary></summary>
            [Variable(Direction.Output)]
            DataTimeStamp
        }
    }
}
