#region Using directives

using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

#endregion

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure T_Unix_Session_AddSnapshot.
    /// </summary>
    public partial class UnixSessionAddSnapshot : AuditDatabaseStoredProcedure<UnixSessionAddSnapshot, UnixSessionAddSnapshot.Input, UnixSessionAddSnapshot.Output, UnixSessionAddSnapshot.Variables>
    {
        public struct Output { }
        /// <summary>
        /// Synopsis.
        /// <para>SprocName: T_Unix_Session_AddSnapshot.</para>
        /// [RecordType] Procedure.
        /// [Description] Unix session add shapshot.
        /// [IsReadOnly] No.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="sessionId">Unix session identify ..</param>
        /// <param name="sequence">Snapshot sequence ..</param>
        /// <param name="capturedTime">Snapshot captured time ..</param>
        /// <param name="timeStamp">Snapshot time stamp ..</param>
        /// <param name="terminalData">Snapshot terminal data.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequence, DateTime capturedTime, long timeStamp, [SqlFacet(IsNullable = true)] SqlBinary terminalData)
        {
            // The version check happens before any size calculation or insert.
            CheckVersion(clientVersion);

            const string sqlFormat = @"INSERT INTO 
  [Snapshot] 
  (
   [Snapshot].[SessionId] ,
  [Snapshot].[Sequence] ,
  [Snapshot].[CapturedTime] ,
  [Snapshot].[TimeStamp] ,
  [Snapshot].[TerminalData] ,
  [Snapshot].[Size] 
  ) VALUES (   @SessionId ,
  @Sequence ,
  @CapturedTime ,
  @TimeStamp ,
  @TerminalData ,
  {0}   ); ";
            // The fixed overhead here is 52 and there is no thumbprint, so only the terminal bytes
            // are added. A null snapshot records a size of 52, and 4,096 bytes record 4,148.
            var size = 52 + (terminalData.IsNull ? 0 : terminalData.Value.Length);
            // The size is placed into the SQL text as an integer literal; all caller-supplied
            // values go through parameters.
            var insertSql = string.Format(sqlFormat, size);

            try
            {
                // The context connection keeps the insert inside the calling transaction.
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (var cmd = CreateCommand(connection, insertSql))
                    {
                        cmd.Parameters.AddRange(
                            new[]
                                {
                                    InputParameter("@SessionId", typeof(Guid), sessionId),
InputParameter("@Sequence", typeof(int), sequence),
InputParameter("@CapturedTime", typeof(DateTime), capturedTime),
InputParameter("@TimeStamp", typeof(long), timeStamp),
InputParameter("@TerminalData", typeof(byte[]), terminalData.IsNull ? null : terminalData.Value), 
                                });

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Insert failures are reported against the Unix session; only SqlException is
                // handled here.
                HandleSessionOperationException(ex, sessionId, SessionType.Unix);
            }
        }

        #region Input

        /// <summary>
        /// Input.
        /// </summary>
        public struct Input
        {
            #region Constructors.

            /// <summary>
            /// Initializes a new instance of the Input struct.
            /// </summary>
            /// <param name="sessionId">Unix session identify.</param>
            /// <param name="sequence">Snapshot sequence.</param>
            /// <param name="capturedTime">Snapshot captured time.</param>
            /// <param name="timeStamp">Snapshot time stamp.</param>
            /// <param name="terminalData">Snapshot terminal data.</param>
            public Input(Guid sessionId, int sequence, DateTime capturedTime, long timeStamp, byte[] terminalData)
            {
                // The fields follow the InputMapping order from 0 to 4, which matches the
                // procedure parameters after clientVersion.
                this.SessionId = sessionId;
                this.Sequence = sequence;
                this.CapturedTime = capturedTime;
                this.TimeStamp = timeStamp;
                this.TerminalData = terminalData;
            }

            #endregion

            #region Properties.

            /// <summary>
            /// SessionId.
            /// Unix session identify.
            /// </summary>
            [InputMapping(0)]
            public Guid SessionId;

            /// <summary>
            /// Sequence.
            /// Snapshot sequence.
            /// </summary>
            [InputMapping(1)]
            public int Sequence;

            /// <summary>
            /// CapturedTime.
            /// Snapshot captured time.
            /// </summary>
            [InputMapping(2)]
            public DateTime CapturedTime;

            /// <summary>
            /// TimeStamp.
            /// Snapshot time stamp.
            /// </summary>
            [InputMapping(3)]
            public long TimeStamp;

            /// <summary>
            /// TerminalData.
            /// Snapshot terminal data.
            /// </summary>
            [InputMapping(4)]
            public byte[] TerminalData;

            #endregion
        }

        #endregion

        #region Variables.

        /// <summary>
        /// Procedure variable.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// @SessionId,Unix session identify..
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary>
            /// @Sequence,Snapshot sequence..
            /// </summary>
            [Variable(Direction.Input)]
            Sequence,

            /// <summary>
            /// @CapturedTime,Snapshot captured time..
            /// </summary>
            [Variable(Direction.Input)]
            CapturedTime,

            /// <summary>
            /// @TimeStamp,Snapshot time stamp..
            /// </summary>
            [Variable(Direction.Input)]
            TimeStamp,

            /// <summary>
            /// @TerminalData,Snapshot terminal data.
            /// </summary>
            [Variable(Direction.Input)]
            TerminalData,
        }

        #endregion
    }
}
