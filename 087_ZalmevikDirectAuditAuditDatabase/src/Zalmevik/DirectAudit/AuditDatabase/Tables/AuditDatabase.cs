/*
 * Describes the columns of an audit database's views and tables as enums. Each enum is tied to a
 * view or table by its type-level attribute, and each member stands for one column whose SQL type
 * and options are given in its Column attribute. The view enums URawData, USession and UStatus
 * carry only column attributes. The table enums also carry constraint, index and full-text
 * attributes whose integer arguments lie within the range of their own members' values.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Members take default values counting from 0, so Session_Id is 0 and Id is 11; adding or
    /// reordering members shifts every later value.
    /// </summary>
    [View("RawData")]
    public enum URawData
    {
        [Column(SqlDbType.UniqueIdentifier)]
        Session_Id,

        [Column(SqlDbType.Int)]
        Sequence,

        [Column(SqlDbType.DateTime)]
        CapturedTime,

        [Column(SqlDbType.Int)]
        Type,

        [Column(SqlDbType.Int, true)]
        ScreenWidth,

        [Column(SqlDbType.Int, true)]
        ScreenHeight,

        [Column(SqlDbType.Int, true)]
        PixelsWidth,

        [Column(SqlDbType.Int, true)]
        PixelsHeight,

        /// <summary>
        /// A size of -1 with VarBinary or NVarChar is the SqlClient convention for the max-length
        /// type.
        /// </summary>
        [Column(SqlDbType.VarBinary, -1, true)]
        TerminalData,

        [Column(SqlDbType.NVarChar, -1, true)]
        Tag,

        [Column(SqlDbType.Int, true)]
        CommandSequence,

        [Column(SqlDbType.Int)]
        Id,
    }

    [View("Session")]
    public enum USession
    {
        [Column(SqlDbType.UniqueIdentifier)]
        Id,

        [Column(SqlDbType.NVarChar, -1)]
        Comment
    }

    [View("Status")]
    public enum UStatus
    {
        [Column(SqlDbType.UniqueIdentifier)]
        Session_Id,

        [Column(SqlDbType.NVarChar, 255)]
        Auditor,

        [Column(SqlDbType.Int)]
        State,

        [Column(SqlDbType.DateTime)]
        Time
    }

    /// <summary>
    /// The numbers 0, 1 and 4 passed to the constraint and index attributes equal the default
    /// values of Id, SessionId and TimeStamp, so they only match those members while the members
    /// stay in this order.
    /// </summary>
    [Table("WashData")]
    [PrimaryConstraint(0)]
    [UniqueConstraint(1, 4)]
    [Index(1)]
    public enum WashData
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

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

        [Column(SqlDbType.UniqueIdentifier, true, false)]
        DesktopGuid
    }

    [Table("WashEvent")]
    [PrimaryConstraint(0)]
    [UniqueConstraint(1, 2)]
    [Index(1)]
    [FullTextColumn(9, 8)]
    public enum WashEvent
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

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

        [Column(SqlDbType.BigInt)]
        WindowId,

        [Column(SqlDbType.NVarChar, 512, true)]
        Module,

        [Column(SqlDbType.NVarChar, -1, true)]
        Text,

        [Column(SqlDbType.Int)]
        X,

        [Column(SqlDbType.Int)]
        Y,

        [Column(SqlDbType.Int)]
        Width,

        [Column(SqlDbType.Int)]
        Height,

        [Column(SqlDbType.UniqueIdentifier, true, false)]
        DesktopGuid,

        [Column(SqlDbType.Bit, true)]
        IsAudit
    }

    [Table("WashSession")]
    [PrimaryConstraint(0)]
    [UniqueConstraint(1)]
    public enum WashSession
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,

        [Column(SqlDbType.SmallInt)]
        PixelFormat,

        /// <summary>
        /// ColorMap is capped at 2048 bytes, unlike the max-length Data column in WashData.
        /// </summary>
        [Column(SqlDbType.VarBinary, 2048, true)]
        ColorMap
    }
}
