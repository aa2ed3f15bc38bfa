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
    /// Stored procedure T_Unix_Session_AddData.
    /// </summary>
    public partial class UnixSessionAddData : AuditDatabaseStoredProcedure<UnixSessionAddData, UnixSessionAddData.Input, UnixSessionAddData.Output, UnixSessionAddData.Variables>
    {
        public struct Output { }
        /// <summary>
        /// Synopsis.
        /// <para>SprocName: T_Unix_Session_AddData.</para>
        /// [RecordType] Procedure.
        /// [Description] Unix session add raw data.
        /// [IsReadOnly] No.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="sessionId">Unix session identify ..</param>
        /// <param name="sequence">Packet sequence ..</param>
        /// <param name="capturedTime">Packet captured time ..</param>
        /// <param name="timeStamp">Packet time stamp ..</param>
        /// <param name="type">Packet type ..</param>
        /// <param name="screenWidth">Screen width ..</param>
        /// <param name="screenHeight">Screen height ..</param>
        /// <param name="pixelWidth">Pixel width ..</param>
        /// <param name="pixelHeight">Pixel height ..</param>
        /// <param name="terminalData">Terminal data ..</param>
        /// <param name="tag">Tag.</param>
        /// <param name="lineNumber">Line number.</param>
        /// <param name="isEnterCommand">Is enter command.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequence, DateTime capturedTime, long timeStamp, byte type, [SqlFacet(IsNullable = true)] SqlInt32 screenWidth, [SqlFacet(IsNullable = true)] SqlInt32 screenHeight, [SqlFacet(IsNullable = true)] SqlInt32 pixelWidth, [SqlFacet(IsNullable = true)] SqlInt32 pixelHeight, [SqlFacet(IsNullable = true)] SqlBinary terminalData, [SqlFacet(IsNullable = true)] SqlString tag, [SqlFacet(IsNullable = true)] SqlInt32 lineNumber, bool isEnterCommand)
        {
            // The version check runs first, so a rejected client never reaches the hash
            // computation or the insert.
            CheckVersion(clientVersion);

            // The hash covers the packet fields but not the four screen and pixel dimensions, so
            // those values do not affect the thumbprint. A null hash is still inserted, and it
            // also selects the smaller size base below.
            var hash = SqlInstance.Current.ComputeHash(sessionId, sequence, capturedTime, timeStamp, type, terminalData, tag, lineNumber, isEnterCommand, null);

            const string sqlFormat = @"INSERT INTO 
  [RawData] 
  (
   [RawData].[SessionId] ,
  [RawData].[Sequence] ,
  [RawData].[CapturedTime] ,
  [RawData].[TimeStamp] ,
  [RawData].[Type] ,
  [RawData].[ScreenWidth] ,
  [RawData].[ScreenHeight] ,
  [RawData].[PixelWidth] ,
  [RawData].[PixelHeight] ,
  [RawData].[TerminalData] ,
  [RawData].[Tag] ,
  [RawData].[LineNumber] ,
  [RawData].[IsEnterCommand] ,
  [RawData].[Size] , [RawData].[Thumbprint]   ) VALUES (   @SessionId ,
  @Sequence ,
  @CapturedTime ,
  @TimeStamp ,
  @Type ,
  @ScreenWidth ,
  @ScreenHeight ,
  @PixelWidth ,
  @PixelHeight ,
  @TerminalData ,
  @Tag ,
  @LineNumber ,
  @IsEnterCommand ,
  {0} , @Thumbprint  ); ";

            // The size is a fixed overhead plus the payload. The overhead is 155 with a hash and
            // 75 without, so the hash is counted as 80. Terminal data adds one per byte and the
            // tag adds two per character. For example, a hash, 1,000 data bytes and a 10-character
            // tag give 155 + 1000 + 20 = 1175.
            var size = (hash == null ? 75 : 155) + (terminalData.IsNull ? 0 : terminalData.Value.Length) + (tag.IsNull ? 0 : tag.Value.Length*2);

            // The size is formatted into the SQL text as a literal, not passed as a parameter. It
            // comes from integer arithmetic only, so no caller-supplied text reaches the
            // statement.
            var insertSql = string.Format(sqlFormat, size);
            try
            {
                // The insert goes through the context connection, so it joins the caller's
                // transaction.
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (var cmd = CreateCommand(connection, insertSql))
                    {
                        // SqlInt32 and SqlBinary nulls are converted to CLR null before binding,
                        // so missing screen or pixel values are stored as database NULLs.
                        cmd.Parameters.AddRange(
                            new[]
                                {
                                    InputParameter("@SessionId", typeof(Guid), sessionId),
InputParameter("@Sequence", typeof(int), sequence),
InputParameter("@CapturedTime", typeof(DateTime), capturedTime),
InputParameter("@TimeStamp", typeof(long), timeStamp),
InputParameter("@Type", typeof(PacketType), (PacketType) type),
InputParameter("@ScreenWidth", typeof(int?), screenWidth.IsNull ? (int?)null : screenWidth.Value),
InputParameter("@ScreenHeight", typeof(int?), screenHeight.IsNull ? (int?)null : screenHeight.Value),
InputParameter("@PixelWidth", typeof(int?), pixelWidth.IsNull ? (int?)null : pixelWidth.Value),
InputParameter("@PixelHeight", typeof(int?), pixelHeight.IsNull ? (int?)null : pixelHeight.Value),
InputParameter("@TerminalData", typeof(byte[]), terminalData.IsNull ? null : terminalData.Value),
InputParameter("@Tag", typeof(string), tag.IsNull ? null : tag.Value),
InputParameter("@LineNumber", typeof(int?), lineNumber.IsNull ? (int?)null : lineNumber.Value),
InputParameter("@IsEnterCommand", typeof(bool), isEnterCommand), 
InputParameter("@Thumbprint", typeof(string), hash), });

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // SqlExceptions are passed to the session handler and tagged as Unix; other
                // exception types propagate unchanged.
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
            /// <param name="sequence">Packet sequence.</param>
            /// <param name="capturedTime">Packet captured time.</param>
            /// <param name="timeStamp">Packet time stamp.</param>
            /// <param name="type">Packet type.</param>
            /// <param name="screenWidth">Screen width.</param>
            /// <param name="screenHeight">Screen height.</param>
            /// <param name="pixelWidth">Pixel width.</param>
            /// <param name="pixelHeight">Pixel height.</param>
            /// <param name="terminalData">Terminal data.</param>
            /// <param name="tag">Tag.</param>
            /// <param name="lineNumber">Line number.</param>
            /// <param name="isEnterCommand">Is enter command.</param>
            public Input(Guid sessionId, int sequence, DateTime capturedTime, long timeStamp, PacketType type, int? screenWidth, int? screenHeight, int? pixelWidth, int? pixelHeight, byte[] terminalData, string tag, int? lineNumber, bool isEnterCommand)
            {
                // The constructor takes a PacketType, while the procedure receives a byte and
                // casts it, so both paths carry the same value.
                this.SessionId = sessionId;
                this.Sequence = sequence;
                this.CapturedTime = capturedTime;
                this.TimeStamp = timeStamp;
                this.Type = type;
                this.ScreenWidth = screenWidth;
                this.ScreenHeight = screenHeight;
                this.PixelWidth = pixelWidth;
                this.PixelHeight = pixelHeight;
                this.TerminalData = terminalData;
                this.Tag = tag;
                this.LineNumber = lineNumber;
                this.IsEnterCommand = isEnterCommand;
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
            /// Packet sequence.
            /// </summary>
            [InputMapping(1)]
            public int Sequence;

            /// <summary>
            /// CapturedTime.
            /// Packet captured time.
            /// </summary>
            [InputMapping(2)]
            public DateTime CapturedTime;

            /// <summary>
            /// TimeStamp.
            /// Packet time stamp.
            /// </summary>
            [InputMapping(3)]
            public long TimeStamp;

            /// <summary>
            /// Type.
            /// Packet type.
            /// </summary>
            [InputMapping(4)]
            public PacketType Type;

            /// <summary>
            /// ScreenWidth.
            /// Screen width.
            /// </summary>
            [InputMapping(5)]
            public int? ScreenWidth;

            /// <summary>
            /// ScreenHeight.
            /// Screen height.
            /// </summary>
            [InputMapping(6)]
            public int? ScreenHeight;

            /// <summary>
            /// PixelWidth.
            /// Pixel width.
            /// </summary>
            [InputMapping(7)]
            public int? PixelWidth;

            /// <summary>
            /// PixelHeight.
            /// Pixel height.
            /// </summary>
            [InputMapping(8)]
            public int? PixelHeight;

            /// <summary>
            /// TerminalData.
            /// Terminal data.
            /// </summary>
            [InputMapping(9)]
            public byte[] TerminalData;

            /// <summary>
            /// Tag.
            /// Tag.
            /// </summary>
            [InputMapping(10)]
            public string Tag;

            /// <summary>
            /// LineNumber.
            /// Line number.
            /// </summary>
            [InputMapping(11)]
            public int? LineNumber;

            /// <summary>
            /// IsEnterCommand.
            /// Is enter command.
            /// </summary>
            [InputMapping(12)]
            public bool IsEnterCommand;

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
            /// @Sequence,Packet sequence..
            /// </summary>
            [Variable(Direction.Input)]
            Sequence,

            /// <summary>
            /// @CapturedTime,Packet captured time..
            /// </summary>
            [Variable(Direction.Input)]
            CapturedTime,

            /// <summary>
            /// @TimeStamp,Packet time stamp..
            /// </summary>
            [Variable(Direction.Input)]
            TimeStamp,

            /// <summary>
            /// @Type,Packet type..
            /// </summary>
            [Variable(Direction.Input)]
            Type,

            /// <summary>
            /// @ScreenWidth,Screen width ..
            /// </summary>
            [Variable(Direction.Input)]
            ScreenWidth,

            /// <summary>
            /// @ScreenHeight,Screen height ..
            /// </summary>
            [Variable(Direction.Input)]
            ScreenHeight,

            /// <summary>
            /// @PixelWidth,Pixel width ..
            /// </summary>
            [Variable(Direction.Input)]
            PixelWidth,

            /// <summary>
            /// @PixelHeight,Pixel height ..
            /// </summary>
            [Variable(Direction.Input)]
            PixelHeight,

            /// <summary>
            /// @TerminalData,Terminal data ..
            /// </summary>
            [Variable(Direction.Input)]
            TerminalData,

            /// <summary>
            /// @Tag,Tag.
            /// </summary>
            [Variable(Direction.Input)]
            Tag,

            /// <summary>
            /// @LineNumber,Line number.
            /// </summary>
            [Variable(Direction.Input)]
            LineNumber,

            /// <summary>
            /// @IsEnterCommand,Is enter command.
            /// </summary>
            [Variable(Direction.Input)]
            IsEnterCommand,
        }

        #endregion
    }
}
