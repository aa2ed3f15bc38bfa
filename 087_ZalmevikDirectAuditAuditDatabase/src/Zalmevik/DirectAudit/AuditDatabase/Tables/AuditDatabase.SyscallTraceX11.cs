/*
 * Each enum here describes one table through attributes: the Table attribute carries a table name,
 * each member carries a Column attribute, and the class-level attributes pass integers. Members
 * take implicit values 0, 1, 2 and so on in declaration order, and every integer passed to
 * PrimaryConstraint, Index, UniqueConstraint and FullTextColumn falls within its enum's member
 * range. Reordering, inserting or removing members therefore changes which members those numbers
 * reach.
 */
using System;

using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    /// <summary>
    /// Counting from Id at 0, Index(3, 4, 5) reaches MachineName, UserName and RunAsUserName, and
    /// Index(9, 10, 17) reaches Command, IsMonitored and Succeeded. Index(15, 1, 10) reaches
    /// ParentProcessId, SessionId and IsMonitored.
    /// </summary>
    [Table("SyscallCommand")]
    [PrimaryConstraint(0)]
    [Index(1)]
    [Index(2)]
    [Index(3, 4, 5)]
    [Index(9, 10, 17)]
    [Index(15, 1, 10)]
    [Index(14, 1, 10)]
    public enum SyscallCommand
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
				Thumbprint, 
    }

    /// <summary>
    /// The first nine members match SyscallCommand, but AccessType at 9 and FileName at 11 shift
    /// the later positions. Index(11, 16) therefore reaches FileName and Succeeded, not the members
    /// that 11 and 16 reach in SyscallCommand.
    /// </summary>
    [Table("SyscallFilemon")]
    [PrimaryConstraint(0)]
    [Index(1)]
    [Index(2)]
    [Index(3, 4, 5)]
    [Index(11, 16)]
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
				Thumbprint, 
    }

    /// <summary>
    /// With TraceFile as the only member, PrimaryConstraint(0) can reach nothing else.
    /// </summary>
    [Table("Trace")]
    [PrimaryConstraint(0)]
    public enum Trace
    {
        [Column(SqlDbType.NVarChar, 245)]
				TraceFile, 
    }

    /// <summary>
    /// UniqueConstraint(1) reaches SessionId, whose Column attribute also names the Session type.
    /// </summary>
    [Table("X11CaptureFormat")]
    [PrimaryConstraint(0)]
    [UniqueConstraint(1)]
    public enum X11CaptureFormat
    {
        [Column(SqlDbType.BigInt, false, true)]
				Id, 
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
				SessionId, 
        [Column(SqlDbType.SmallInt)]
				PixelFormat, 
        [Column(SqlDbType.VarBinary, 2048, true)]
				ColorMap, 
    }

    /// <summary>
    /// UniqueConstraint(1, 4) reaches SessionId and TimeStamp, skipping SequenceNumber at 2 and
    /// SystemTime at 3.
    /// </summary>
    [Table("X11Data")]
    [PrimaryConstraint(0)]
    [UniqueConstraint(1, 4)]
    public enum X11Data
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
        [Column(SqlDbType.BigInt, true)]
				Size, 
        [Column(SqlDbType.NVarChar, 40, true)]
				Thumbprint, 
    }

    /// <summary>
    /// UniqueConstraint(1, 2) reaches SessionId and SequenceNumber, and FullTextColumn(8, 7)
    /// reaches Text and then Module. Moving either of those two members breaks this mapping.
    /// </summary>
    [Table("X11Event")]
    [PrimaryConstraint(0)]
    [UniqueConstraint(1, 2)]
    [FullTextColumn(8, 7)]
    public enum X11Event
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
        [Column(SqlDbType.NVarChar, 512, true)]
				Module, 
        [Column(SqlDbType.NVarChar, -1, true)]
				Text, 
        [Column(SqlDbType.BigInt, true)]
				Size, 
        [Column(SqlDbType.NVarChar, 40, true)]
				Thumbprint, 
    }
}
