/*
 * Maps the SyscallCommand view: one row per captured command, with user identities, process ids,
 * arguments and outcome. Three columns, NumberOfArguments, ExitCode and Succeeded, use a Column
 * overload that takes a string literal and a second bool. The other columns use the shorter forms.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "SyscallCommand" )]
	public enum SyscallCommand
	{
		/// <summary>
		/// Id is the only column here written with the three-argument form ending in true, the same
		/// form Query.Id uses.
		/// </summary>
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
		[Column( SqlDbType.NVarChar, 2048 )]
		Command,
		[Column( SqlDbType.Bit )]
		IsMonitored,
		/// <summary>
		/// The "0" here, and the "1" on Succeeded, are passed as strings, not numbers, so they must
		/// stay valid literals for the column's SQL type.
		/// </summary>
		[Column( SqlDbType.Int, false, "0", false )]
		NumberOfArguments,
		[Column( SqlDbType.NVarChar, 2048, true )]
		Arguments,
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
