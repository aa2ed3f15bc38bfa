/*
 * Maps the Query table as an enum whose members, in declaration order, stand for its columns, each
 * tagged with a SQL type.
 */
using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[Table( "Query" )]
	[PrimaryConstraint( (int) Query.Id )]
	public enum Query
	{
		/// <summary>
		/// Id is ordinal 0, and both the key below and QueryPermission.QueryId refer to it by that
		/// number.
		/// </summary>
		[Column( SqlDbType.Int, false, true )]
		Id,
		[Column( SqlDbType.VarBinary, 85 )]
		OwnerSid,
		[Column( SqlDbType.NVarChar, 128 )]
		Name,
		[Column( SqlDbType.NVarChar, 1024 )]
		Description,
		[Column( SqlDbType.NVarChar, -1 )]
		Definition,
		[Column( SqlDbType.Bit )]
		IsPredefined
	}
}
