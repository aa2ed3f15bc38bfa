/*
 * Reads the latest stored positions of a Unix session through output parameters filled by one
 * batch of three SELECTs. The first SELECT gives the newest RawData row's sequence, captured time
 * and timestamp. The second gives the newest Snapshot's sequence and terminal data, and the third
 * gives the highest Command sequence. After the batch runs, each out argument gets a starting
 * value, and SqlHelper.GetValue then reads the matching output parameter into it. All three reads
 * use NOLOCK, so uncommitted rows may be counted.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionGetLastSequences :
        AuditDatabaseStoredProcedure<UnixSessionGetLastSequences, UnixSessionGetLastSequences.Input, UnixSessionGetLastSequences.Output, UnixSessionGetLastSequences.Variables>
    {
        #region Stored Procedure

        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int sequence, out int snapshotSequence,
                                           out Byte[] snapshotData, out int commandSequence, out DateTime dataCapturedTime, out long dataTimeStamp)
        {
            CheckVersion(clientVersion);

            // TOP 1 with ORDER BY Sequence DESC picks the highest sequence: with RawData sequences
            // 1, 2 and 5, the variables take values from the row with 5. When RawData or Snapshot
            // has no rows for the session, the assignment SELECT assigns nothing. MAX over no
            // Command rows yields NULL, which ISNULL turns into 0.
            string sql =
                " SELECT TOP 1 " +
                " @Sequence  =  [RawData].[Sequence] " +
                " ,  @DataCapturedTime  =  [RawData].[CapturedTime] " +
                " ,  @DataTimeStamp  =  [RawData].[TimeStamp] " +
                " FROM  [RawData]  WITH(NOLOCK) " +
                " WHERE  [RawData].[SessionId]  =  @SessionId " +
                " ORDER BY  [RawData].[Sequence]  DESC " +
                " " +
                "SELECT TOP 1 " +
                " @SnapshotSequence  =  [Snapshot].[Sequence] " +
                " ,  @SnapshotData  =  [Snapshot].[TerminalData] " +
                " FROM  [Snapshot]  WITH(NOLOCK) " +
                " WHERE  [Snapshot].[SessionId]  =  @SessionId " +
                " ORDER BY  [Snapshot].[Sequence]  DESC " +
                " " +
                "SELECT " +
                " @CommandSequence  = ISNULL(MAX( " + " [Command].[Sequence]  " + "), 0) " +
                " FROM  [Command]  WITH(NOLOCK) " +
                " WHERE  [Command].[SessionId]  =  @SessionId" +
                " ";

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                OutputParameter("@Sequence", SqlDbType.Int, 0),
                                OutputParameter("@SnapshotSequence", SqlDbType.Int, 0),
                                OutputParameter("@SnapshotData", SqlDbType.VarBinary, -1),
                                OutputParameter("@CommandSequence", SqlDbType.Int, 0),
                                OutputParameter("@DataCapturedTime", SqlDbType.DateTime, 0),
                                OutputParameter("@DataTimeStamp", SqlDbType.BigInt, 0)
                            });

                SqlContext.Pipe.ExecuteAndSend(command);

                // C# requires each out argument to be assigned before it is passed by ref, so
                // every output gets a starting value before the GetValue calls.
                sequence = 0;
                snapshotSequence = 0;
                snapshotData = UnixSessionProperty.DEFAULT_DATA_TERMINALDATA;
                commandSequence = 0;
                // SqlDateTime.MinValue is the earliest value the SQL datetime type can hold, so
                // this default also fits the DateTime output parameter.
                dataCapturedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                // The timestamp default is the tick count of that same minimum time, which keeps
                // the two time defaults consistent.
                dataTimeStamp = dataCapturedTime.Ticks;

                // Each GetValue call reads by Variables member. The member names and their order
                // must stay in step with the parameter names added above and with the
                // OutputMapping indices 1 to 6.
                SqlHelper.GetValue(command, Variables.Sequence, ref sequence);
                SqlHelper.GetValue(command, Variables.SnapshotSequence, ref snapshotSequence);
                SqlHelper.GetValue(command, Variables.SnapshotData, ref snapshotData);
                SqlHelper.GetValue(command, Variables.CommandSequence, ref commandSequence);
                SqlHelper.GetValue(command, Variables.DataCapturedTime, ref dataCapturedTime);
                SqlHelper.GetValue(command, Variables.DataTimeStamp, ref dataTimeStamp);
            }
        }

        #endregion

        #region Arguments

        public struct Input
        {
            [Common.SqlClr.InputMapping(0)]
            public Guid SessionId;

            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            [Common.SqlClr.OutputMapping(1, SqlDbType.Int)]
            public int Sequence;
            [Common.SqlClr.OutputMapping(2, SqlDbType.Int)]
            public int SnapshotSequence;
            [Common.SqlClr.OutputMapping(3, SqlDbType.VarBinary, -1)]
            public Byte[] SnapshotData;
            [Common.SqlClr.OutputMapping(4, SqlDbType.Int)]
            public int CommandSequence;
            [Common.SqlClr.OutputMapping(5, SqlDbType.DateTime)]
            public DateTime DataCapturedTime;
            [Common.SqlClr.OutputMapping(6, SqlDbType.BigInt)]
            public long DataTimeStamp;
        }

        #endregion

        #region Variables

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Output)]
            Sequence,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Output)]
            SnapshotSequence,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Output)]
            SnapshotData,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Output)]
            CommandSequence,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Output)]
            DataCapturedTime,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Output)]
            DataTimeStamp
        }

        #endregion
    }
}
