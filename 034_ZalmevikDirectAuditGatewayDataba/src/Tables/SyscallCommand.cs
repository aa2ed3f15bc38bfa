using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables {
    // SyscallCommand for database maintenance.
    [View("SyscallCommand")]
    public enum SyscallCommand {
        #region Identity
        /// <summary>
        /// The unique ID number of the syscall command record.  ID are allocated sequentially and uniquely for every syscall command in the audited zone.
        /// </summary>
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        #endregion

        #region Indexing
        /// <summary>
        /// The unique ID number of the user session.  ID numbers are allocated sequentially and uniquely for every user session in the audited zone.
        /// </summary>

        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,

        /// <summary>
        /// The time that the syscall command was captured in the session.
        /// </summary>
        [Column(SqlDbType.DateTime)]
        CapturedTime,
        #endregion

        #region Metadata
        /// <summary>
        /// The DNS name of the machine on which Audit Trail Gateway is running
        /// </summary>
        [Column(SqlDbType.NVarChar, 255)]
        MachineName,

        /// <summary>Account name of the user to whom the event
        /// applies. 
        /// </summary>
        [Column(SqlDbType.NVarChar, 511)]
        UserName,

        /// <summary>
        /// The associated run as account name of the user that performed the captured system call event if any.
        /// </summary>
        [Column(SqlDbType.NVarChar, 511, true)]
        RunAsUserName,

        /// <summary>
        /// The Group ID of the user that performed the captured system call event.
        /// </summary>
        /// <remarks>
        /// This is compatibile with Audit Trail 5.1 64-bit GUIDs.
        /// </remarks>
        [Column(SqlDbType.NVarChar, 511, true)]
        GroupId,

        /// <summary>
        /// The effective User ID of the user that performed the captured system call event.
        /// </summary>
        /// <remarks>
        /// This is compatibile with Audit Trail 5.1 64-bit GUIDs.
        /// </remarks>
        [Column(SqlDbType.NVarChar, 511, true)]
        EffectiveUserId,

        /// <summary>
        /// The operating system based name of the system call event which was captured.
        /// </summary>
        [Column(SqlDbType.NVarChar, 256)]
        SyscallName,
        
        /// <summary>
        /// The name of the command that was invoked.
        /// </summary>
        [Column(SqlDbType.NVarChar, 2048)]
        Command,

        /// <summary>
        /// A boolean flag indicating whether the command is defined within the monitored scope of either the session or the agent.
        /// </summary>
        [Column(SqlDbType.Bit)]
        IsMonitored,

        /// <summary>
        /// The number of arguments in the <see cref="Tables.SyscallCommand.Arguments"/>.
        /// </summary>
        [Column(SqlDbType.Int, false, "0", false)]
        NumberOfArguments,

        /// <summary>
        /// The arguments on the command line of command.
        /// </summary>
        [Column(SqlDbType.NVarChar, 2048, true)]
        Arguments,

        /// <summary>
        /// The directory when the command is executed.
        /// </summary>
        [Column(SqlDbType.NVarChar, 2048)]
        WorkingDirectory,

        /// <summary>
        /// The ID of the process that performed the task.
        /// </summary>
        [Column(SqlDbType.Int)]
        ProcessId,

        /// <summary>
        /// The ID of the parent process, which may be 0, that performed the task.
        /// </summary>
        [Column(SqlDbType.Int, true)]
        ParentProcessId,

        /// <summary>
        /// The exit code of process that executed the command.
        /// </summary>
        [Column(SqlDbType.Int, false, "0", false)]
        ExitCode,

        /// <summary>
        /// A boolean flag indicating whether the command executed successfully.
        /// </summary>
        [Column(SqlDbType.Bit, false, "1", false)]
        Succeeded,

        /// <summary>
        /// The size of this SyscallCommand record.
        /// </summary>
        [Column(SqlDbType.BigInt)]
        Size,

        /// <summary>
        /// The thumbprint of this SyscallCommand record.
        /// </summary>
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint

        #endregion
    }
}
