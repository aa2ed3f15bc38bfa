using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Returns DirectAudit permission membership
	/// </summary>
	public class UserAccountList : GatewayStoredProcedure<UserAccountList, UserAccountList.Input, UserAccountList.Output, UserAccountList.Variables>
	{
		/// <summary>
		/// Returns DirectAudit permission membership
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion)
		{
			// Confirm this SQLClr component is compatible with the installed version of DirectAudit
			CheckVersion(clientVersion);

			// Return the database owner
			string sql = Build(@"DECLARE @sid VARBINARY(85)
                          DECLARE @type CHAR(1)
                          SELECT @sid=owner_sid FROM sys.databases WHERE name = DB_NAME()
                          SELECT @type=type FROM sys.database_principals WHERE sid=@sid
                          SELECT suser_sname(@sid), @sid, @type WHERE @type='U'");

			// The owner row is sent as its own result set first; it is empty when the owner
			// principal is not of type 'U', so callers must accept zero or one row here.
			using (var command = CreateCommand(sql))
			{
				SqlContext.Pipe.ExecuteAndSend(command);
			}

			// Return all the members of the DirectAudit permission(as user)
			sql = Build(@"SELECT Members.name, Members.sid, Members.type FROM sys.database_role_members 
                        LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id
                        LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id
                        WHERE Roles.name = 'user'");

			// The second result set lists role members; a principal can appear in both sets when
			// the owner is also in the 'user' role.
			using (var command = CreateCommand(sql))
			{
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}

		/// <summary>Output values</summary>
		public struct Output
		{
			/// <summary>
			/// Field order matches the column order of both SELECT statements: name, sid, type.
			/// </summary>
			[ColumnMapping]
			public string UserName;
			[ColumnMapping]
			public byte[] Sid;
			[ColumnMapping]
			public string Type;
		}
	}
}
