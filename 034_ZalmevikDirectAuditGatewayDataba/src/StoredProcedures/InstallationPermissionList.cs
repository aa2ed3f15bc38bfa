using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Enumerates tine list of very important permissions like Installation, Manage
	/// </summary>
	public class InstallationPermissionList : GatewayStoredProcedure<InstallationPermissionList, InstallationPermissionList.Input, InstallationPermissionList.Output, InstallationPermissionList.Variables>
	{
		/// <summary>
		/// Enumerates all the rows in the InstallationPermission table
		/// </summary>
		/// <returns>
		///    <para>Retval=0 : Succeeded.</para>
		///    <para>Retval=-n: Unknown error occurs in SQL Server.  '-n' is the error number.</para>
		/// </returns>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion)
		{
			// Confirm this SQLClr component is compatible with the installed version of DirectAudit
			CheckVersion(clientVersion);

			// Check permission
			// No verification required here because no one can get information form this table.

			string sql = Build(
				"SELECT", AllColumns, "FROM", typeof(Tables.InstallationPermission));
			// Returns every row with no filtering; the version check is the only gate here.
			using (var command = CreateCommand(sql))
			{
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}

		/// <summary>Output values mapping to all columns in stored procedure</summary>
		public struct Output
		{
			/// <summary>
			/// Each mapping ties an output field to a named table column, so columns added to the
			/// table but not mapped here are not described by Output.
			/// </summary>
			[ColumnMapping(typeof(Tables.InstallationPermission), Tables.InstallationPermission.TrusteeSid)]
			public byte[] TrusteeSid;
			[ColumnMapping(typeof(Tables.InstallationPermission), Tables.InstallationPermission.TrusteeType)]
			public int TrusteeType;
			[ColumnMapping(typeof(Tables.InstallationPermission), Tables.InstallationPermission.AccessRight)]
			public int AccessRight;
		}
	    public struct Input { }
	    public enum Variables { }
	}
}
