using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Deletes user accesses
	/// </summary>
	public class UserAccountRemove : GatewayStoredProcedure<UserAccountRemove, UserAccountRemove.Input, UserAccountRemove.Output, UserAccountRemove.Variables>
	{
		/// <summary>
		/// Deletes user accesses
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
				RaiseUnauthorizedException(@"You have no permission to execute UserAccountRemove stored procedure.");

			// raiseError is true here, so failures in the drop surface to the caller and removing
			// the database owner raises an error instead of being skipped.
			count = UserAccountRemove.Process(username, true);
		}

		/// <summary>Remove the user with the specified SID and return the number of rows removed.</summary>
		/// <param name="trusteeSid">The target user or group SID</param>
		/// <returns>The number of rows removed.</returns>
		internal static int Process(byte[] trusteeSid)
		{
			int count = 0;

			// Resole the user name from the sid
			string username = null;
			// The hex text is only for trace messages; the SQL itself embeds the raw SID through
			// Build.
			string hexSid = List(trusteeSid);
			string sql = Build(
				@"SET @username = CAST(SUSER_SNAME(", trusteeSid, @") AS sysname)");

			// SQLCLR procedure isn't allowed to use DataTable.Load so that the following using SqlDataAdapter was replaced with the SqlCommand.
			using (var command = CreateCommand(sql))
			{
				// 128 matches the sysname length returned by SUSER_SNAME.
				var param = new System.Data.SqlClient.SqlParameter("@username", SqlDbType.NVarChar, 128);
				param.Direction = ParameterDirection.Output;
				command.Parameters.Add(param);
				SqlContext.Pipe.ExecuteAndSend(command);
				// Value is DBNull when the SID has no login, which becomes null here, so an
				// unresolved SID leads to the else branch below.
				username = command.Parameters["@username"].Value as string;

				SqlTrace.Trace(command.Connection, @"User name of {0}: {1}", hexSid, username);
			}

			if (!string.IsNullOrEmpty(username))
			{
				count = Process(username, false);
			}
			else
			{
				// No command connection is in scope here, so a new unopened connection object is
				// passed only to satisfy the trace signature.
				SqlTrace.Trace(new System.Data.SqlClient.SqlConnection(), @"Failure in remove user account with SID {0} because the username cannot be resolved.", hexSid);
			}

			return count;
		}

		/// <summary>Remove the user with the specified name and return the number of rows removed.</summary>
		/// <param name="username">The target user name</param>
		/// <param name="raiseError">whether unexpected removal of a user entry is an error or not.</param>
		/// <returns>The number of rows removed.</returns>
		internal static int Process(string username, bool raiseError)
		{
			int count = 0;

			// The whole drop is skipped when the name maps to the database owner; @dbOwner reports
			// that case. With raiseError false, TRY/CATCH swallows failures from the role drop and
			// DROP USER, leaving Count at whatever was set before the error.
			string sql = Build(
				@"SET", Variables.Count, @"= 0"
				, @"SET @dbOwner = 0"
				, "IF NOT EXISTS(SELECT owner_sid FROM sys.databases WHERE name = DB_NAME() AND owner_sid = suser_sid(", Variables.UserName, "))"
				, "BEGIN"
				, raiseError ? string.Empty : @"BEGIN TRY"
				, @"EXEC sp_droprolemember 'user',", Variables.UserName
				, @"SET", Variables.Count, "= @@ROWCOUNT"
				, string.Format(@"DROP USER [{0}]", (username ?? string.Empty).Replace("]", "]]"))
				, raiseError ? string.Empty : @"END TRY BEGIN CATCH END CATCH"
				, "END"
				, "ELSE"
				, "BEGIN"
				, "SET @dbOwner = 1"
				, "END"
				);
			using (var command = CreateCommand(sql))
			{
				var param = new System.Data.SqlClient.SqlParameter("@dbOwner", SqlDbType.Int);
				param.Direction = ParameterDirection.Output;
				command.Parameters.Add(param);
				command.Parameters.AddRange(Parameters(new Input(username)));
				SqlContext.Pipe.ExecuteAndSend(command);
				// Read after execution because output parameters are populated only once the batch
				// completes.
				int dbOwner = (int)command.Parameters["@dbOwner"].Value;
				// Only the caller-facing path reports the owner case; the SID path returns 0
				// silently.
				if (raiseError && dbOwner == 1)
					RaiseInvalidDatabaseOwnerRemoveException();

				SqlHelper.GetValue(command, Variables.Count, ref count);
			}

			return count;
		}

		/// <summary>Input parameters</summary>
		public struct Input
		{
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
