/*
 * Describes three Wash tables as enums: events, per-session capture format and captured data.
 * Their shapes follow the X11 tables, with extra columns such as window geometry, a desktop GUID
 * and an audit flag. Constraint and full-text attributes pick columns by member value.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// Key is Id (0), and SessionId (1) with SequenceNumber (2) is unique. WindowId at 7 pushes
    /// Module to 8 and Text to 9, one past their X11Event values.
    /// </summary>
    [Table("WashEvent")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 2 })]
    [FullTextColumn(new[] { 9, 8 })] // 'Text', 'Module'
    public enum WashEvent
    {
        // Id is 0 and must stay first, because all numbers in the attributes above count from it.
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
        IsAudit,

        [Column(SqlDbType.BigInt, true)]
        Size,

        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }

    /// <summary>
    /// Same columns as X11CaptureFormat. SessionId (1) is unique, so a session has at most one row.
    /// </summary>
    [Table("WashSession")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1 })]
    public enum WashSession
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
    /// Key is Id (0), and SessionId (1) with TimeStamp (4) is unique, as in X11Data, with
    /// DesktopGuid added after Data.
    /// </summary>
    [Table("WashData")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 4 })]
    public enum WashData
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

        [Column(SqlDbType.UniqueIdentifier, true, false)]
        DesktopGuid,

        [Column(SqlDbType.BigInt, true)]
        Size,

        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }
}
