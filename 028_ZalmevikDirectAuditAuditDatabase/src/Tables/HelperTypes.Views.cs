/*
 * Describes the columns of four views as enums, one member per column with its SQL type. Unlike
 * the table enums, they carry no key, unique or index attributes.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    using System;
    using System.Data;
    using System.Data.SqlTypes;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// Shares the name Status with the table enum but differs from it. It has Session_Id instead of
    /// SessionId, types State as Int rather than TinyInt, and leaves out Comment and RowVersion.
    /// </summary>
    [View("Status")]
    public enum UStatus
    {
        [Column(SqlDbType.UniqueIdentifier)]
        Session_Id = 0,

        [Column(SqlDbType.NVarChar, 255)]
        Auditor,

        [Column(SqlDbType.Int)]
        State,

        [Column(SqlDbType.DateTime)]
        Time
    }

    [View("Session")]
    public enum USession
    {
        [Column(SqlDbType.UniqueIdentifier)]
        Id,

        [Column(SqlDbType.NVarChar, -1)]
        Comment
    }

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

        [Column(SqlDbType.VarBinary, -1, true)]
        TerminalData,

        [Column(SqlDbType.NVarChar, -1, true)]
        Tag,

        [Column(SqlDbType.Int, true)]
        CommandSequence,

        /// <summary>
        /// Id comes last here, so its value is 11, not 0 as in the tables.
        /// </summary>
        [Column(SqlDbType.Int)]
        Id,
    }

    [View("Command")]
    public enum UCommand
    {
        [Column(SqlDbType.UniqueIdentifier)]
        Session_Id = 0,

        [Column(SqlDbType.NVarChar, 128)]
        Command,

        [Column(SqlDbType.Int)]
        Sequence,

        [Column(SqlDbType.DateTime)]
        Time,

        /// <summary>
        /// As in URawData, Id is the last member, here with value 4.
        /// </summary>
        [Column(SqlDbType.Int)]
        Id,
    }
}
