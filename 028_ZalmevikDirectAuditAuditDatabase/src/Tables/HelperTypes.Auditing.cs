/*
 * Describes the Status, Snapshot and Trace tables as enums, one member per column, with attributes
 * carrying each column's SQL type and the table's keys. Key arrays list member values, so
 * inserting or reordering members changes which columns they name.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    using System;
    using System.Data;
    using System.Data.SqlTypes;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// Composite key of members 0 and 3, which are SessionId and Time.
    /// </summary>
    [Table("Status")]
    [PrimaryConstraint(new[] { 0, 3 })]
    public enum Status
    {
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId = 0,

        [Column(SqlDbType.NVarChar, 255)]
        Auditor,

        [Column(SqlDbType.TinyInt)]
        State,

        [Column(SqlDbType.DateTime)]
        Time,

        [Column(SqlDbType.NVarChar, -1, true)]
        Comment,

        [Column(SqlDbType.Timestamp)]
        RowVersion
    }

    /// <summary>
    /// Key is Id (0), and SessionId (1) with Sequence (2) must be unique together.
    /// </summary>
    [Table("Snapshot")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 2 })]
    public enum Snapshot
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,

        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,

        [Column(SqlDbType.Int)]
        Sequence,

        [Column(SqlDbType.DateTime)]
        CapturedTime,

        [Column(SqlDbType.BigInt)]
        TimeStamp,

        [Column(SqlDbType.VarBinary, -1, true)]
        TerminalData,

        [Column(SqlDbType.BigInt, true)]
        Size,
    }

    /// <summary>
    /// TraceFile is member 0 and the only column, and it is also the key.
    /// </summary>
    [Table("Trace")]
    [PrimaryConstraint(new[] { 0 })]
    public enum Trace
    {
        [Column(SqlDbType.NVarChar, 245)]
        TraceFile = 0,
    }
}
