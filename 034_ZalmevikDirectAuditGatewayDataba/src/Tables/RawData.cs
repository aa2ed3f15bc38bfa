/*
 * Maps the RawData view as fifteen enum members. Seven of them, ScreenWidth through LineNumber,
 * pass a trailing true to Column that the other members omit.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(RawData))]
    public enum RawData
    {
        [Column(SqlDbType.BigInt)]
        Id,

        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,

        [Column(SqlDbType.Int)]
        Sequence,

        [Column(SqlDbType.DateTime)]
        CapturedTime,

        /// <summary>
        /// Is BigInt here, while Command declares TimeStamp as DateTime; in this view CapturedTime
        /// carries the DateTime.
        /// </summary>
        [Column(SqlDbType.BigInt)]
        TimeStamp,

        [Column(SqlDbType.TinyInt)]
        Type,

        [Column(SqlDbType.Int, true)]
        ScreenWidth,

        [Column(SqlDbType.Int, true)]
        ScreenHeight,

        [Column(SqlDbType.Int, true)]
        PixelWidth,

        [Column(SqlDbType.Int, true)]
        PixelHeight,

        /// <summary>
        /// A length of -1 is SqlClient's value for MAX, applied here to a VarBinary rather than an
        /// NVarChar.
        /// </summary>
        [Column(SqlDbType.VarBinary, -1, true)]
        TerminalData,

        [Column(SqlDbType.NVarChar, -1, true)]
        Tag,

        [Column(SqlDbType.Int, true)]
        LineNumber,

        [Column(SqlDbType.Bit)]
        IsEnterCommand,

        [Column(SqlDbType.Bit)]
        IsSkipped
    }
}
