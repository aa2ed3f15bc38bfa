/*
 * Maps the Publication table as an enum, with one member per column, each tagged with its SQL type
 * and Location serving as the key.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	/// <summary>
	/// The key is given by the member's ordinal, so (int) Publication.Location is 0.
	/// </summary>
	[Table( "Publication" )]
	[PrimaryConstraint( (int) Publication.Location )]
	public enum Publication
	{
		[Column( SqlDbType.NVarChar, 255 )]
		Location,
		[Column( SqlDbType.DateTime )]
		LastPublishedTime,
		[Column( SqlDbType.VarBinary, 85 )]
		LastPublishedBy
	}
}
