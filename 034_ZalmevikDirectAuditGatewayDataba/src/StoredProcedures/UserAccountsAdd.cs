using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.DataTypes;
using Zalmevik.DirectAudit.Common.SqlClr.Serialization;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Grants user accesses
	/// </summary>
	public class UserAccountsAdd : GatewayStoredProcedure<UserAccountsAdd, UserAccountsAdd.Input, UserAccountsAdd.Output, UserAccountsAdd.Variables>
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
			byte[] userBuffer,
			out int count
			)
		{
			// Confirm this SQLClr component is compatible with the installed version of DirectAudit
			CheckVersion(clientVersion);

			// Check privilege
			if (!CanManageSQLLogin)
				RaiseUnauthorizedException(@"You have no permission to execute UserAccountsAdd stored procedure.");

			count = 0;
			string[] userList = (string[])DeserializeBuffer(userBuffer);

			// Insert new records and return the number of inserted records.
			count = UserAccountsAdd.Process(userList);
		}

		/// <summary>
		/// This procedure is called by SCC in ACE operations done by the Active Directory user interface.
		///		1. Adds ACEs whose TrusteeSids don't exist in the database.
		///		2. If a new ACE is added whose Username is already found in sys.server_principal or sys.database_principal with a different SID, it outputs a warning
		///		   to the trace file.
		///	2012.6.11:	Trace was changed to output warning only.  Setting SIDs could cause login failure if the target user used to exist in the database.
		///				So that only query was added for the future use to find such SQL login and user with mismatched SIDs.
		/// </summary>
		/// <param name="aces">Enumerates all the ACE data.</param>
		/// <returns>The number of created ACEs.</returns>
		internal static int Process(AceEntry[] aces)
		{
			// 2. The following query will enumerate all SQL login and SQL user trustee with invalid SID.  It doesn't refer to the SIDs of the servers in 
			//	  their domains because SQLCLR can only take SIDs of the domain users where the concerned SQL Server instance resides.

			// Generate the WHERE clause filter for SIDs
			if (aces.Length > 0)
			{
				var sqls = new List<string>();
				foreach (AceEntry ace in aces)
				{
					// Single quotes are doubled because the name is embedded as a string literal,
					// e.g. O'Neil becomes O''Neil.
					string userName = (ace.TrusteeUsername ?? string.Empty).Replace("'", "''");
					// Formats the SID as a binary literal, e.g. bytes 01 05 become 0x0105; a null
					// TrusteeSid would throw here.
					string hexSid = "0x" + BitConverter.ToString(ace.TrusteeSid).Replace("-", string.Empty);
					sqls.Add(string.Format("SELECT '{0}' AS UserName FROM sys.server_principals WHERE name ='{0}' AND sid <> {1} UNION SELECT '{0}' AS UserName FROM sys.database_principals WHERE name ='{0}' AND sid <> {1}"
					, userName, hexSid));
				}

				// Do query and output the result as trace message only.
				var sb = new StringBuilder();
				// Starts as an empty string, not NULL, so concatenation does not collapse to NULL.
				sb.Append("SET @mismatchSidUsers = N''");
				sb.AppendLine(@"BEGIN TRY");
				// Each name is prefixed with ", ", so the final step strips the first two
				// characters: ", a, b" becomes "a, b".
				sb.AppendLine("SELECT @mismatchSidUsers = @mismatchSidUsers + N', '+ A.UserName");
				sb.AppendFormat("FROM ({0}) A", string.Join("\r\nUNION\r\n", sqls.ToArray())).AppendLine();
				sb.AppendLine(@"END TRY");
				// Query failures are swallowed; this check only produces a trace warning and never
				// blocks adding the ACEs.
				sb.AppendLine(@"BEGIN CATCH END CATCH");
				// LEN ignores trailing spaces, so a name ending in spaces may be trimmed slightly
				// differently from its stored form.
				sb.Append(@"SET @mismatchSidUsers = CASE WHEN LEN(@mismatchSidUsers) > 0 THEN RIGHT(@mismatchSidUsers, LEN(@mismatchSidUsers) - 2) ELSE '' END");
				string sql = sb.ToString();
				using (var command = CreateCommand(sql))
				{
					// int.MaxValue size maps to NVARCHAR(MAX), so a long list of names is not
					// truncated.
					command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@mismatchSidUsers", SqlDbType.NVarChar, int.MaxValue) { Direction = ParameterDirection.Output });
					SqlContext.Pipe.ExecuteAndSend(command);
					string param = (string)command.Parameters["@mismatchSidUsers"].Value;
					if (!string.IsNullOrEmpty(param))
					{
						SqlTrace.Trace(command.Connection, "One or more SQL login or user has been found with SID mismatched with that from the Active Directory.  The DirectAudit permission assigned to the user would not be effective.  The involved user list: {0}", param);
					}
				}
			}

			// 1. Add DirectAudit ACEs.
			var usernames = new List<string>();
			// Only names are passed on; SIDs are used solely for the mismatch warning above.
			Array.ForEach(aces, delegate(AceEntry ace) { usernames.Add(ace.TrusteeUsername); });

			return Process(usernames.ToArray());
		}

		/// <summary>
		/// Add ACEs for each users whose DirectAudit permission doesn't exists.
		/// </summary>
		/// <param name="users">The list of the SQL login/user to be added.</param>
		/// <returns>The number of added users.</returns>
		internal static int Process(string[] users)
		{
			int count = 0;   // returns the number of enabled ACEs

			var sb = new StringBuilder();

			// Initialize the output value
			sb.AppendLine(ToSql(@"SET", Variables.Count, "=0"));

			// Each user gets three independent TRY blocks so an existing login, existing user or
			// failed role add does not stop the rest of the batch.
			foreach (string userName in users)
			{
				// Two escapings are needed: quotes doubled for the literal in the existence
				// checks, brackets doubled for the identifier in CREATE and sp_addrolemember.
				string literalName = (userName ?? string.Empty).Replace("'", "''");
				string quotedName = (userName ?? string.Empty).Replace("]", "]]");
				sb.AppendLine(ToSql(
					@"BEGIN TRY",
					string.Format(@"IF NOT EXISTS(SELECT name from sys.server_principals WHERE name ='{0}')", literalName),
					string.Format(@"CREATE LOGIN [{0}] FROM WINDOWS", quotedName),
					@"END TRY",
					@"BEGIN CATCH END CATCH",
					@"BEGIN TRY",
					string.Format(@"IF NOT EXISTS(SELECT name from sys.database_principals WHERE name ='{0}')", literalName),
					string.Format(@"CREATE user [{0}]", quotedName),
					@"END TRY",
					@"BEGIN CATCH END CATCH",
					@"BEGIN TRY",
					string.Format(@"EXEC sp_addrolemember 'user', [{0}]", quotedName),
					@"SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT",
					@"END TRY",
					@"BEGIN CATCH END CATCH"
					));
			}
			string sql = sb.ToString();
			using (var command = CreateCommand(sql))
			{
				// Input(null) only declares the parameters; the names are embedded in the SQL
				// text, not passed as values.
				command.Parameters.AddRange(Parameters(new Input(null)));
				SqlContext.Pipe.ExecuteAndSend(command);
				// Count sums @@ROWCOUNT after each successful sp_addrolemember; an empty user list
				// gives 0.
				SqlHelper.GetValue(command, Variables.Count, ref count);
			}

			return count;
		}

		/// <summary>Input parameters</summary>
		public struct Input
		{
			[InputMapping(0)]
			public byte[] UserBuffer;	// byte(n)

			public Input(byte[] userBuffer)
			{
				this.UserBuffer = userBuffer;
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
			UserBuffer,
			[Variable(Direction.Output)]
			Count
		}
	}
}
