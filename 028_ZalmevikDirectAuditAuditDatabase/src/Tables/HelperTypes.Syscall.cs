/*
 * Describes two tables of captured system calls as enums whose members are columns: one for
 * commands and one for file access. Both share the leading identity, session, time and user
 * columns. Their Index and constraint attributes refer to columns by member value. Unlike the
 * other audit tables, SessionId here carries only its SQL type, without the extra typeof(Session)
 * and number arguments.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// Index arrays name columns by member value, and the trailing comments give the names.
    /// SyscallFilemon numbers its columns differently (Command is 10 there), so arrays cannot be
    /// copied between the two enums.
    /// </summary>
    [Table("SyscallCommand")]
    [PrimaryConstraint(new[] { 0 })]
    [Index(new[] { 1 })]
    [Index(new[] { 2 })]
    [Index(new[] { 3, 4, 5 })]  // MachineName, UserName, RunAsUserName
    [Index(new[] { 9, 10, 17})] // Command, IsMonitored, Succeeded
    [Index(new[] { 15, 1, 10})] // ParentProcessId, SessionId, IsMonitored
    [Index(new[] { 14, 1, 10})] // ProcessId, SessionId, IsMonitored
    public enum SyscallCommand
    {
        // Member 0. The member order below fixes every number used in the attributes above, up to
        // Thumbprint at 19.
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,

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
    /// Indexes the same leading columns as SyscallCommand. It inserts AccessType at 9 and drops
    /// IsMonitored, NumberOfArguments and Arguments, so later columns sit at different values:
    /// FileName is 11 and Succeeded is 16.
    /// </summary>
    [Table("SyscallFilemon")]
    [PrimaryConstraint(new[] { 0 })]
    [Index(new[] { 1 })]
    [Index(new[] { 2 })]
    [Index(new[] { 3, 4, 5 })]  // MachineName, UserName, RunAsUserName
    [Index(new[] { 11, 16 })]   // FileName, Succeeded
    public enum SyscallFilemon
    {
        // Thumbprint ends at 18 here, one below its value in SyscallCommand.
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,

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
}
