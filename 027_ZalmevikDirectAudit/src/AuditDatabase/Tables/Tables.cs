/*
 * Describes the audit database schema in code: each enum stands for one table or view, and each
 * member stands for one column whose SQL type and size are given in its Column attribute. Members
 * have no explicit values, so C# numbers them from zero in declaration order, and the arrays in
 * the constraint, index and full-text attributes match those numbers. Child tables pass
 * typeof(Session) and 5 for SessionId, and 5 is the value of Session.SessionId. Inserting,
 * removing or reordering a member shifts every later value, so any literal array or reference
 * naming that enum must be renumbered with it.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    // Internal tables
    [Table("Trace")]
    [PrimaryConstraint(new[] { 0 })]
    public enum Trace
    {
        // The primary constraint value 0 is TraceFile itself, the only member.
        [Column(SqlDbType.NVarChar, 245)]
        TraceFile,
    }

    // Exposed tables
    [Table("Session")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 5 })]
    [Index(new[] {4, 19}, new[] {5})]
    [Index(new[] {27}, new[] {5})]
    [Index(new[] {21, 9}, new[] {5})]
    [Index(new[] {11, 2}, new[] {5})]
    [Index(new[] {13}, new[] {5})]
    public enum Session
    {
        // By value, the unique constraint 5 is SessionId. The Index arrays pair MachinePrincipal
        // (4) with State (19), SessionType (21) with StartTime (9), and UserName (11) with
        // MachineName (2), and list IsDuplicated (27) and DisplayName (13) alone. Each Index gives
        // SessionId (5) as its second array.
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier)]
        Zone,
        [Column(SqlDbType.NVarChar, 255)]
        MachineName,
        [Column(SqlDbType.BigInt)]
        MachineAddress,
        [Column(SqlDbType.NVarChar, 255)]
        MachinePrincipal,
        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,
        [Column(SqlDbType.Bit)]
        IsHeadRecord,
        [Column(SqlDbType.VarBinary, 85)]
        AgentSid,
        [Column(SqlDbType.NVarChar, 64, true)]
        TimeZone,
        [Column(SqlDbType.DateTime)]
        StartTime,
        [Column(SqlDbType.BigInt)]
        TimeStampOffset,
        [Column(SqlDbType.NVarChar, 511)]
        UserName,
        [Column(SqlDbType.NVarChar, 50)]
        UnixName,
        [Column(SqlDbType.NVarChar, 255)]
        DisplayName,
        [Column(SqlDbType.Bit)]
        IsAdUser,
        [Column(SqlDbType.VarBinary, 85)]
        AdUserSid,
        [Column(SqlDbType.NVarChar, 128)]
        Tty,
        [Column(SqlDbType.NVarChar, 255)]
        ClientName,
        [Column(SqlDbType.BigInt)]
        ClientAddress,
        [Column(SqlDbType.SmallInt)]
        State,
        [Column(SqlDbType.DateTime, true)]
        EndTime,
        [Column(SqlDbType.TinyInt, false)]
        SessionType,
        [Column(SqlDbType.Bit, true)]
        DiscardMode,
        [Column(SqlDbType.BigInt, true)]
        Size,
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint,
        [Column(SqlDbType.NVarChar, 255, true)]
        Signature,
        [Column(SqlDbType.Timestamp)]
        RowVersion,
        [Column(SqlDbType.Bit, true)] 
        IsDuplicated
    }

    /// <summary>
    /// Used on replicated Session to prevent inserting duplicated Session.
    /// A duplicated Session has same AgentSessionId but different CpsSessionId.
    /// </summary>
    [Table("DuplicatedSession")]
    [Index(new[] { 1 })]
    [PrimaryConstraint(new[] { 0 })]
    public enum DuplicatedSession
    {
        // Value 0, AgentSessionId, is the primary constraint, and Index value 1 is CpsSessionId.
        [Column(SqlDbType.UniqueIdentifier)]
        AgentSessionId,

        [Column(SqlDbType.UniqueIdentifier)]
        CpsSessionId
    }

    /// <summary>
    /// Unique value 1 is SessionId, so each session has at most one detail row. The full-text value
    /// 2 is Comment.
    /// </summary>
    [Table("SessionDetail")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1 })]
    [FullTextColumn(new[] { 2 })]
    public enum SessionDetail
    {
        // The arguments typeof(Session) and 5 point at Session.SessionId, whose value is 5.
        // SqlDbType.Timestamp on RowVersion is the SQL Server rowversion type, which the server
        // changes on each update of the row.
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,
        [Column(SqlDbType.NVarChar, -1)]
        Comment,
        [Column(SqlDbType.Timestamp)]
        RowVersion
    }

    /// <summary>
    /// The index puts ReviewerSid (2) before SessionId (1). Unlike SessionDetail, this table
    /// declares no unique constraint on the session column.
    /// </summary>
    [Table("SessionReviewer")]
    [PrimaryConstraint(new[] { 0 })]
    [Index(new[] { 2, 1 })]
    public enum SessionReviewer
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,
        [Column(SqlDbType.VarBinary, 85)]
        ReviewerSid,
        [Column(SqlDbType.Int)]
        TrusteeType
    }

    /// <summary>
    /// Unique values 1 and 2 pair SessionId with Sequence, so two snapshots of one session may not
    /// both use, for example, Sequence 3.
    /// </summary>
    [Table("Snapshot")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 2 })]
    public enum Snapshot
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,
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
        Size
    }

    /// <summary>
    /// Status has no generated Id. Its primary constraint is SessionId (0) with Time (3), so two
    /// status rows for one session must differ in Time.
    /// </summary>
    [Table("Status")]
    [PrimaryConstraint(new[] { 0, 3 })]
    public enum Status
    {
        // State here is TinyInt (0 to 255), while Session.State is SmallInt (-32768 to 32767).
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,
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
    /// The unique pair is SessionId (1) and Sequence (2). The index covers SessionId, Sequence,
    /// TimeStamp (4), LineNumber (12) and IsEnterCommand (13), and the full-text value 11 is Tag.
    /// </summary>
    [Table("RawData")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 2 })]
    [Index(new[] { 1, 2, 4, 12, 13 })]
    [FullTextColumn(new[] { 11 })]
    public enum RawData
    {
        // A length of -1, as on TerminalData and Tag, is the value SqlClient uses to mean MAX.
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,
        [Column(SqlDbType.Int)]
        Sequence,
        [Column(SqlDbType.DateTime)]
        CapturedTime,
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
        [Column(SqlDbType.VarBinary, -1, true)]
        TerminalData,
        [Column(SqlDbType.NVarChar, -1, true)]
        Tag,
        [Column(SqlDbType.Int, true)]
        LineNumber,
        [Column(SqlDbType.Bit)]
        IsEnterCommand,
        [Column(SqlDbType.Bit, true)]
        IsSkipped,
        [Column(SqlDbType.BigInt, true)]
        Size,
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }

    /// <summary>
    /// Unique value 1 is SessionId, so each session has at most one row holding its PixelFormat and
    /// ColorMap.
    /// </summary>
    [Table("WashSession")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1 })]
    public enum WashSession
    {
        // ColorMap is capped at 2048 bytes rather than -1.
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
        SessionId,
        [Column(SqlDbType.SmallInt)]
        PixelFormat,
        [Column(SqlDbType.VarBinary, 2048, true)]
        ColorMap
    }

    /// <summary>
    /// SessionId (1) and SequenceNumber (2) are unique together. The full-text values 9 and 8 are
    /// Text and Module, with Text listed first.
    /// </summary>
    [Table("WashEvent")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 2 })]
    [FullTextColumn(new[] { 9, 8 })]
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
        IsAudit,
        [Column(SqlDbType.BigInt, true)]
        Size,
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }

    /// <summary>
    /// Here the unique pair is SessionId (1) with TimeStamp (4), not with SequenceNumber (2) as in
    /// WashEvent. Two rows of one session may therefore share a sequence number but not a
    /// TimeStamp.
    /// </summary>
    [Table("WashData")]
    [PrimaryConstraint(new[] { 0 })]
    [UniqueConstraint(new[] { 1, 4 })]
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
        DesktopGuid,
        [Column(SqlDbType.BigInt, true)]
        Size,
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }

    /// <summary>
    /// The Index values map to SessionId (1), CapturedTime (2), MachineName, UserName and
    /// RunAsUserName (3 to 5), and Command, IsMonitored and Succeeded (9, 10, 17). The last two
    /// indexes are ParentProcessId (15) and ProcessId (14), each followed by SessionId and
    /// IsMonitored.
    /// </summary>
    [Table("SyscallCommand")]
    [PrimaryConstraint(new[] { 0 })]
    [Index(new[] { 1 })]
    [Index(new[] { 2 })]
    [Index(new[] {3, 4, 5})]
    [Index(new[] { 9, 10, 17 })]
    [Index(new[] { 15, 1, 10 })]
    [Index(new[] { 14, 1, 10 })]
    public enum SyscallCommand
    {
        // Unlike the session child tables above, SessionId here gets no typeof(Session) and 5
        // arguments. NumberOfArguments, ExitCode and Succeeded are the members that pass a string,
        // "0" or "1".
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,
        [Column(SqlDbType.DateTime)]
        CapturedTime,
        [Column(SqlDbType.NVarChar, 150)]
        MachineName,
        [Column(SqlDbType.NVarChar, 150)]
        UserName,
        [Column(SqlDbType.NVarChar, 150, true)]
        RunAsUserName,
        [Column(SqlDbType.NVarChar, 511, true)]
        GroupId,
        [Column(SqlDbType.NVarChar, 511, true)]
        EffectiveUserId,
        [Column(SqlDbType.NVarChar, 256)]
        SyscallName,
        [Column(SqlDbType.NVarChar, 449)]
        Command,
        [Column(SqlDbType.Bit)]
        IsMonitored,
        [Column(SqlDbType.Int, false, "0", false)]
        NumberOfArguments,
        [Column(SqlDbType.NVarChar, 2048, true)]
        Arguments,
        [Column(SqlDbType.NVarChar, 2048)]
        WorkingDirectory,
        [Column(SqlDbType.Int)]
        ProcessId,
        [Column(SqlDbType.Int, true)]
        ParentProcessId,
        [Column(SqlDbType.Int, false, "0", false)]
        ExitCode,
        [Column(SqlDbType.Bit, false, "1", false)]
        Succeeded,
        [Column(SqlDbType.BigInt)]
        Size,
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }

    /// <summary>
    /// The first nine members match SyscallCommand, but AccessType takes value 9, so Command is 10
    /// here and 9 there. Index values must therefore be read per enum: 11 and 16 here are FileName
    /// and Succeeded.
    /// </summary>
    [Table("SyscallFilemon")]
    [PrimaryConstraint(new[] { 0 })]
    [Index(new[] { 1 })]
    [Index(new[] { 2 })]
    [Index(new[] { 3, 4, 5 })]
    [Index(new[] { 11, 16 })]
    public enum SyscallFilemon
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,
        [Column(SqlDbType.DateTime)]
        CapturedTime,
        [Column(SqlDbType.NVarChar, 150)]
        MachineName,
        [Column(SqlDbType.NVarChar, 150)]
        UserName,
        [Column(SqlDbType.NVarChar, 150, true)]
        RunAsUserName,
        [Column(SqlDbType.NVarChar, 511, true)]
        GroupId,
        [Column(SqlDbType.NVarChar, 511, true)]
        EffectiveUserId,
        [Column(SqlDbType.NVarChar, 256)]
        SyscallName,
        [Column(SqlDbType.Int)]
        AccessType,
        [Column(SqlDbType.NVarChar, 449)]
        Command,
        [Column(SqlDbType.NVarChar, 449, true)]
        FileName,
        [Column(SqlDbType.NVarChar, 2048)]
        WorkingDirectory,
        [Column(SqlDbType.Int)]
        ProcessId,
        [Column(SqlDbType.Int, true)]
        ParentProcessId,
        [Column(SqlDbType.Int, false, "0", false)]
        ExitCode,
        [Column(SqlDbType.Bit, false, "1", false)]
        Succeeded,
        [Column(SqlDbType.BigInt)]
        Size,
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
    }

    // Exposed views
    [View("Command")]
    public enum UCommand
    {
        /// <summary>
        /// Views declare no constraint or index attributes. Id here is Int, while the Id columns of
        /// the tables above are BigInt, so an id above 2,147,483,647 does not fit.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier)]
        Session_Id,
        [Column(SqlDbType.NVarChar, 128)]
        Command,
        [Column(SqlDbType.Int)]
        Sequence,
        [Column(SqlDbType.DateTime)]
        Time,
        [Column(SqlDbType.Int)] 
        Id
    }

    /// <summary>
    /// View("Session") reuses the name of Table("Session"), and only the attribute kind and the
    /// enum tell them apart.
    /// </summary>
    [View("Session")]
    public enum USession
    {
        /// <summary>
        /// Id here is a UniqueIdentifier, the type of Session.SessionId rather than the BigInt
        /// Session.Id.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier)]
        Id,
        [Column(SqlDbType.NVarChar, -1)]
        Comment
    }

    /// <summary>
    /// Some names differ from the RawData table: Session_Id, PixelsWidth, PixelsHeight and
    /// CommandSequence. Type is Int here against TinyInt in the table.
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
        [Column(SqlDbType.VarBinary, -1, true)]
        TerminalData,
        [Column(SqlDbType.NVarChar, -1, true)]
        Tag,
        [Column(SqlDbType.Int, true)]
        CommandSequence,
        [Column(SqlDbType.Int)]
        Id
    }

    /// <summary>
    /// State is Int here, wider than the TinyInt State of the Status table.
    /// </summary>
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
}
