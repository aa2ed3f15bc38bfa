/*
 * Maps the SyscallFilemon view. Its columns mostly follow SyscallCommand's, but it has AccessType
 * and FileName in place of IsMonitored, NumberOfArguments and Arguments. Ordinals therefore match
 * SyscallCommand only up to SyscallName, at 8.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "SyscallFilemon" )]
	public enum SyscallFilemon
	{
		[Column( SqlDbType.BigInt, false, true )]
		Id,
		[Column( SqlDbType.UniqueIdentifier )]
		SessionId,
		[Column( SqlDbType.DateTime )]
		CapturedTime,
		[Column( SqlDbType.NVarChar, 255 )]
		MachineName,
		[Column( SqlDbType.NVarChar, 511 )]
		UserName,
		[Column( SqlDbType.NVarChar, 511, true )]
		RunAsUserName,
		[Column( SqlDbType.NVarChar, 511, true )]
		GroupId,
		[Column( SqlDbType.NVarChar, 511, true )]
		EffectiveUserId,
		[Column( SqlDbType.NVarChar, 256 )]
		SyscallName,
		/// <summary>
		/// From here on, positions differ from SyscallCommand: Command is 10 here but 9 there.
		/// </summary>
		[Column( SqlDbType.Int )]
		AccessType,
		[Column( SqlDbType.NVarChar, 2048 )]
		Command,
		[Column( SqlDbType.NVarChar, 2048, true )]
		FileName,
		[Column( SqlDbType.NVarChar, 2048 )]
		WorkingDirectory,
		[Column( SqlDbType.Int )]
		ProcessId,
		[Column( SqlDbType.Int, true )]
		ParentProcessId,
		[Column( SqlDbType.Int, false, "0", false )]
		ExitCode,
		[Column( SqlDbType.Bit, false, "1", false )]
		Succeeded,
		[Column( SqlDbType.BigInt )]
		Size,
		[Column( SqlDbType.NVarChar, 40, true )]
		Thumbprint
	}
}
