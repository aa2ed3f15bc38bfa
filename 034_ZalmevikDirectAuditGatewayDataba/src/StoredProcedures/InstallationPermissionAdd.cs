using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Adds a row to the InstallationPermission table.
	/// </summary>
	public class InstallationPermissionAdd : GatewayStoredProcedure<InstallationPermissionAdd, InstallationPermissionAdd.Input, InstallationPermissionAdd.Output, InstallationPermissionAdd.Variables>
	{
		/// <summary>
		/// Adds a row to the InstallationPermission table.
		/// </summary>
		/// <returns>
		///    <para>Retval=0 : Succeeded.</para>
		///    <para>Retval=1 : Caller doesn't have enough permission. This error will happen although the calling user is a member of [role].[user] and is mapped to the member of [aceTrustee] via exe_AsUser.</para>
		///    <para>Retval=-n: Unknown error occurs in SQL Server.  '-n' is the error number.</para>
		/// </returns>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion,
			byte[] trusteeSid,
			int trusteeType,
			int accessRight,
			out int count
			)
		{
			// Confirm this SQLClr component is compatible with the installed version of DirectAudit
			CheckVersion(clientVersion);

			// Check privilege 
			if (!CanChangeInstallationPermission)
				RaiseUnauthorizedException(@"You have no permission to execute InstallationPermissionAdd stored procedure.");

			// No duplicate check is made; a repeated SID and right inserts another row or fails on
			// any table constraint.
			string sql = Build(
				"INSERT INTO", typeof(Tables.InstallationPermission),
				"(", List(
					Tables.InstallationPermission.TrusteeSid,
					Tables.InstallationPermission.TrusteeType,
					Tables.InstallationPermission.AccessRight), ") VALUES (",
				List(Variables.TrusteeSid, Variables.TrusteeType, Variables.AccessRight), ")",
				"SET", Variables.Count, "=@@ROWCOUNT");
			using (var command = CreateCommand(sql))
			{
				command.Parameters.AddRange(Parameters(new Input(trusteeSid, trusteeType, accessRight)));
				SqlContext.Pipe.ExecuteAndSend(command);
				// Set only after execution succeeds; if the insert throws, the out value is never
				// assigned here.
				count = 0;
				SqlHelper.GetValue(command, Variables.Count, ref count);
			}
		}

		/// <summary>Input parameters</summary>
		public struct Input
		{
			[InputMapping(0)]
			public byte[] TrusteeSid;
			[InputMapping(1)]
			public int TrusteeType;
			[InputMapping(2)]
			public int AccessRight;

			public Input(byte[] trusteeSid, int trusteeType, int accessRight)
			{
				this.TrusteeSid = trusteeSid;
				this.TrusteeType = trusteeType;
				this.AccessRight = accessRight;
			}
		}

		/// <summary>Output values</summary>
		public struct Output
		{
			/// <summary>
			/// Output index 3 follows the three inputs at 0 to 2.
			/// </summary>
			[OutputMapping(3, SqlDbType.Int)]
			public int Count;
		}

		/// <summary>Declared variables</summary>
		public enum Variables
		{
			[Variable(Direction.Input)]
			TrusteeSid,
			[Variable(Direction.Input)]
			TrusteeType,
			[Variable(Direction.Input)]
			AccessRight,
			[Variable(Direction.Output)]
			Count
		}
	}
}
