/*
 * Maps the Command view as UCommand, with a session GUID, the command text, its Sequence and Time,
 * and an Int Id.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "Command" )]
	public enum UCommand
	{
		[Column( SqlDbType.UniqueIdentifier )]
		Session_Id,
		[Column( SqlDbType.NVarChar, 128 )]
		Command,
		[Column( SqlDbType.Int )]
		Sequence,
		[Column( SqlDbType.DateTime )]
		Time,
		[Column( SqlDbType.Int )]
		Id
	}
}
