using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Grants user accesses
	/// </summary>
	public class UserAccountAdd : GatewayStoredProcedure<UserAccountAdd, UserAccountAdd.Input, UserAccountAdd.Output, UserAccountAdd.Variables>
	{
		/// <summary>
		/// Grants user accesses
		/// </summary>
		/// <returns>
		///    <para>Retval=0 : Succeeded.</para>
		///    <para>Retval=1 : Caller doesn't have enough permission. This error will happen although the calling user is a member of [role].[user] and is mapped to the member of [aceTrustee] via exe_AsUser.</para>
		///    <para>Retval=2 : Caller does not have permission to manage SQL Logins or users.</para>
		///    <para>Retval=-n: Unknown error occurs in SQL Server.  '-n' is the error number.</para>
		/// </returns>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion,
			string username,
			out int count
			)
		{
			// Confirm this SQLClr component is compatible with the installed version of DirectAudit
			CheckVersion(clientVersion);

			// Check privilege
			if (!CanManageSQLLogin)
				RaiseUnauthorizedException(@"You have no permission to execute UserAccountAdd stored procedure.");

			// Wraps the single name in a one-element array so the batch path handles it; count is
			// the number of role additions that succeeded, not the number of names.
			count = UserAccountsAdd.Process(new[] { username });
		}

		/// <summary>Input parameters</summary>
		public struct Input
		{
			/// <summary>
			/// Index 0 is the first argument after clientVersion; count is index 1 as an output.
			/// </summary>
			[InputMapping(0)]
			public string UserName; // nvarchar(128)

			public Input(string username)
			{
				this.UserName = username;
			}
		}

		/// <summary>Output values</summary>
		public struct Output
		{
			/// <summary>
			/// Output index 1 follows UserName at 0, so the pair must stay in step with Input.
			/// </summary>
			[OutputMapping(1, SqlDbType.Int)]
			public int Count;	// the number of enabled ACEs
		}

		/// <summary>Declared variables</summary>
		public enum Variables
		{
			[Variable(Direction.Input)]
			UserName,
			[Variable(Direction.Output)]
			Count
		}
	}
}
