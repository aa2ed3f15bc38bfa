/*
 * Describes three tables for X11 capture as enums: captured data, the capture format and events.
 * Each member is a column whose Column attribute gives its SQL type. The table attributes refer to
 * columns by member value, so members must keep their current order.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// Key is Id (0), and SessionId (1) with TimeStamp (4), not SequenceNumber, must be unique
    /// together.
    /// </summary>
    [Table("X11Data")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 4 })]
    public enum X11Data
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,

        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,

        [Column(SqlDbType.Int)]
        SequenceNumber,

        [Column(SqlDbType.BigInt)]
        SystemTime,

        [Column(SqlDbType.BigInt)]
        TimeStamp,

        [Column(SqlDbType.VarBinary, -1)]
        Data,

        [Column(SqlDbType.BigInt, true)]
        Size,

        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }

    /// <summary>
    /// SessionId (1) is unique alone, so a session has at most one format row.
    /// </summary>
    [Table("X11CaptureFormat")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1 })]
    public enum X11CaptureFormat
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,

        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,

        [Column(SqlDbType.SmallInt)]
        PixelFormat,

        [Column(SqlDbType.VarBinary, 2048, true)]
        ColorMap
    }

    /// <summary>
    /// Key is Id (0), and SessionId (1) with SequenceNumber (2) must be unique together.
    /// </summary>
    [Table("X11Event")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 2 })]
    [FullTextColumn(new[] { 8, 7 })] // 'Text', 'Module'
    public enum X11Event
    {
        // Members keep this order because the full-text list above names Text as 8 and Module as
        // 7.
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,

        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,

        [Column(SqlDbType.Int)]
        SequenceNumber,

        [Column(SqlDbType.BigInt)]
        SystemTime,

        [Column(SqlDbType.BigInt)]
        TimeStamp,

        [Column(SqlDbType.TinyInt)]
        Event,

        [Column(SqlDbType.Int)]
        Pid,

        [Column(SqlDbType.NVarChar, 512, true)]
        Module,

        [Column(SqlDbType.NVarChar, -1, true)]
        Text,

        [Column(SqlDbType.BigInt, true)]
        Size,

        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }
}
