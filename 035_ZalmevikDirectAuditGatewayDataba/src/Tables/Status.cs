/*
 * Declares two enums over the Status view. Status has State as TinyInt plus Comment and
 * RowVersion. UStatus names the session column Session_Id, types State as Int, and stops after
 * Time.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "Status" )]
	public enum Status
	{
		[Column( SqlDbType.UniqueIdentifier )]
		SessionId,
		[Column( SqlDbType.NVarChar, 255 )]
		Auditor,
		[Column( SqlDbType.TinyInt )]
		State,
		[Column( SqlDbType.DateTime )]
		Time,
		[Column( SqlDbType.NVarChar, -1, true )]
		Comment,
		[Column( SqlDbType.Timestamp )]
		RowVersion
	}

	/// <summary>
	/// Its first four ordinals match Status's columns in position, but the first name and State's
	/// type differ.
	/// </summary>
	[View( "Status" )]
	public enum UStatus
	{
		[Column( SqlDbType.UniqueIdentifier )]
		Session_Id,
		[Column( SqlDbType.NVarChar, 255 )]
		Auditor,
		[Column( SqlDbType.Int )]
		State,
		[Column( SqlDbType.DateTime )]
		Time
	}
}
