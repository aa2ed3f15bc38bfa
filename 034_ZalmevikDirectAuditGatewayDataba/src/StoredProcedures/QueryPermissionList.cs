/*
 * Lists the permission rows for one query. After the version check, callers who fail CanReadQuery
 * get an unauthorized error, and the rest run a SELECT on QueryPermission filtered by QueryId
 * whose rows are sent directly to the client.
 */
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	// This stored procedure lists the permissions for a particular query.
	public class QueryPermissionList : GatewayStoredProcedure<
		QueryPermissionList, QueryPermissionList.Input, QueryPermissionList.Output, QueryPermissionList.Variables>
	{
		public struct Input
		{
            [InputMapping(0)]
			public int QueryId;

			public Input(
				int queryId)
			{
				QueryId = queryId;
			}
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
            QueryId
		}

		public struct Output
		{
			/// <summary>
			/// The output columns follow the order of the SELECT list in StoredProcedure.
			/// </summary>
			[ColumnMapping(typeof(QueryPermission), (int)QueryPermission.TrusteeSid)]
			public byte[] TrusteeSid;

			[ColumnMapping(typeof(QueryPermission), (int)QueryPermission.TrusteeType)]
			public int TrusteeType; // 0 - User, 1 - Group, 2 - Public

			[ColumnMapping(typeof(QueryPermission), (int)QueryPermission.QueryId)]
			public int QueryId;

			[ColumnMapping(typeof(QueryPermission), (int)QueryPermission.AccessRight)]
			public int AccessRight; // bitmapped so that each bit means a new permission
		}

		[SqlProcedure(Name = "QueryPermissionList")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
            string clientVersion,
			int queryId)            
		{
            CheckVersion(clientVersion);

			// Read access to the query is checked before any permission row is selected.
			if (!CanReadQuery(queryId))
			{
				RaiseUnauthorizedException("You have no permission to execute QueryPermissionList stored procedure.");
			}

			var cmd = Build(
				"SELECT",
					List(
						QueryPermission.TrusteeSid,
						QueryPermission.TrusteeType,
						QueryPermission.QueryId,
						QueryPermission.AccessRight),
				"FROM", typeof(QueryPermission),
				"WHERE", QueryPermission.QueryId, "=", Variables.QueryId);
			using (var sql = CreateCommand(cmd))
			{
				// The queryId value is bound to the Variables.QueryId placeholder used in the
				// WHERE clause.
				sql.Parameters.AddRange(Parameters(new Input(queryId)));
				// The rows go straight to the client.
				SqlContext.Pipe.ExecuteAndSend(sql);
			}
		}
	}
}
