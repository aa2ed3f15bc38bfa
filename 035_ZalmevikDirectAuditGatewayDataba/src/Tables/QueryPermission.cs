/*
 * Maps the QueryPermission table, keyed on a trustee and a query together, with QueryId pointing
 * back at Query's Id column.
 */
using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[Table( "QueryPermission" )]
	[PrimaryConstraint( (int) QueryPermission.TrusteeSid, (int) QueryPermission.QueryId )]
	public enum QueryPermission
	{
		[Column( SqlDbType.VarBinary, 85 )]
		TrusteeSid,
		[Column( SqlDbType.Int )]
		TrusteeType,
		/// <summary>
		/// (int) Query.Id evaluates to 0, so moving Id within Query would change which column this
		/// refers to.
		/// </summary>
		[Column( SqlDbType.Int, false, false, typeof( Query ), (int) Query.Id )]
		QueryId,
		[Column( SqlDbType.Int )]
		AccessRight,
	}
}
