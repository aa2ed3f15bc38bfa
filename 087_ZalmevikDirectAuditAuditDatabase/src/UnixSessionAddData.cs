/*
 * Writes one captured packet of a Unix terminal session into the RawData table. After the client
 * version check, the stored procedure turns each SqlTypes argument into a plain .NET value, using
 * null where the SQL value is NULL. It then inserts all thirteen columns with one parameterized
 * INSERT over the context connection. SQL errors are passed, with the session id, to the shared
 * session error handler. Input mirrors the thirteen inserted values at InputMapping positions 0 to
 * 12, and Variables names them in the same order as input variables.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionAddData : AuditDatabaseStoredProcedure<UnixSessionAddData, UnixSessionAddData.Input, UnixSessionAddData.Output, UnixSessionAddData.Variables>
    {
        /// <summary>
        /// The nullable facets let callers pass NULL for the screen and pixel sizes, terminal data,
        /// tag and line number. The other arguments are plain types that always carry a value.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")] // Power by Unix Session Collector running as collector users
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int sequence,
            DateTime capturedTime,
            long timeStamp,
            Byte type,
            [SqlFacet(IsNullable=true)]SqlInt32 screenWidth,
            [SqlFacet(IsNullable = true)]SqlInt32 screenHeight,
            [SqlFacet(IsNullable = true)]SqlInt32 pixelWidth,
            [SqlFacet(IsNullable = true)]SqlInt32 pixelHeight,
            [SqlFacet(IsNullable = true)]SqlBinary terminalData,
            [SqlFacet(IsNullable = true)]SqlString tag,
            [SqlFacet(IsNullable = true)]SqlInt32 lineNumber,
            bool isEnterCommand)
        {
            // This runs outside the try block, so a failed check stops the call before the SQL is
            // built or anything is written.
            CheckVersion(clientVersion);

            // Only table and column names from the RawData metadata are joined into the text, and
            // every value travels as a parameter. The column list and the VALUES list must stay in
            // the same order as each other, because they pair up by position.
            var sql =
@"INSERT INTO
  [" + RawData.Metadata.Name + @"]
  (
    [" + RawData.Metadata.Name + @"].[" + RawData.SessionId.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.Sequence.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.CapturedTime.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.TimeStamp.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.Type.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.ScreenWidth.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.ScreenHeight.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.PixelWidth.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.PixelHeight.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.TerminalData.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.Tag.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.LineNumber.ColumnName + @"],
    [" + RawData.Metadata.Name + @"].[" + RawData.IsEnterCommand.ColumnName + @"]
  )
VALUES
  (
    @SessionId,
    @Sequence,
    @CapturedTime,
    @TimeStamp,
    @Type,
    @ScreenWidth,
    @ScreenHeight,
    @PixelWidth,
    @PixelHeight,
    @TerminalData,
    @Tag,
    @LineNumber,
    @IsEnterCommand
  );
";
            try
            {
                // The context connection reuses the caller's SQL Server session and transaction
                // rather than opening a new connection.
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, sql))
                    {
                        command.Parameters.AddRange(new SqlParameter[]
                        {
                        InputParameter("@SessionId", typeof(Guid), sessionId),
                        InputParameter("@Sequence", typeof(int), sequence),
                        InputParameter("@CapturedTime", typeof(DateTime), capturedTime),
                        InputParameter("@TimeStamp", typeof(long), timeStamp),
                        InputParameter("@Type", typeof(PacketType), (PacketType)type),
                        InputParameter("@ScreenWidth", typeof(int?), screenWidth.IsNull ? default(int?) : screenWidth.Value),
                        InputParameter("@ScreenHeight", typeof(int?), screenHeight.IsNull ? default(int?) : screenHeight.Value),
                        InputParameter("@PixelWidth", typeof(int?), pixelWidth.IsNull ? default(int?) : pixelWidth.Value),
                        InputParameter("@PixelHeight", typeof(int?), pixelHeight.IsNull ? default(int?) : pixelHeight.Value),
                        InputParameter("@TerminalData", typeof(byte[]), terminalData.IsNull ? default(byte[]) : terminalData.Value),
                        InputParameter("@Tag", typeof(string), tag.IsNull ? default(string) : tag.Value),
                        InputParameter("@LineNumber", typeof(int?), lineNumber.IsNull ? default(int?) : lineNumber.Value),
                        InputParameter("@IsEnterCommand", typeof(bool), isEnterCommand)
                        });

                        // Inserts one row; nothing is read back.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught, and it is handed over with the session id and the
                // Unix session type. Other exceptions propagate.
                HandleSessionOperationException(ex, sessionId, SessionType.Unix);
            }
        }

        /// <summary>
        /// Holds the stored procedure's values without clientVersion. Type is already a PacketType,
        /// and the SqlTypes are replaced by nullable .NET types.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int Sequence;
            [InputMapping(2)]
            public DateTime CapturedTime;
            [InputMapping(3)]
            public long TimeStamp;
            [InputMapping(4)]
            public PacketType Type;
            [InputMapping(5)]
            public int? ScreenWidth;
            [InputMapping(6)]
            public int? ScreenHeight;
            [InputMapping(7)]
            public int? PixelWidth;
            [InputMapping(8)]
            public int? PixelHeight;
            [InputMapping(9)]
            public byte[] TerminalData;
            [InputMapping(10)]
            public string Tag;
            [InputMapping(11)]
            public int? LineNumber;
            [InputMapping(12)]
            public bool IsEnterCommand;            

            public Input(
                Guid sessionId,
                int sequence,
                DateTime capturedTime,
                long timeStamp,
                PacketType type,
                int? screenWidth,
                int? screenHeight,
                int? pixelWidth,
                int? pixelHeight,
                byte[] terminalData,
                string tag,
                int? lineNumber,
                bool isEnterCommand)
            {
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
        }

        /// <summary>
        /// There is one input-direction entry per inserted value, listed in the column order of the
        /// INSERT.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            Sequence,
            [Variable(Direction.Input)]
            CapturedTime,
            [Variable(Direction.Input)]
            TimeStamp,
            [Variable(Direction.Input)]
            Type,
            [Variable(Direction.Input)]
            ScreenWidth,
            [Variable(Direction.Input)]
            ScreenHeight,
            [Variable(Direction.Input)]
            PixelWidth,
            [Variable(Direction.Input)]
            PixelHeight,
            [Variable(Direction.Input)]
            TerminalData,
            [Variable(Direction.Input)]
            Tag,
            [Variable(Direction.Input)]
            LineNumber,
            [Variable(Direction.Input)]
            IsEnterCommand
        }
    }
}
