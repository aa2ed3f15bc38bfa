/*
 * Reads the installation name kept in a database-level extended property and returns it as an out
 * string. Like DatabaseGuidGet, it skips the client-version check.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseInstallationGet : AuditDatabaseStoredProcedure<DatabaseInstallationGet, DatabaseInstallationGet.Input, DatabaseInstallationGet.Output, DatabaseInstallationGet.Variables>
    {
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
		public static void StoredProcedure(out string installationName)
		{
            // Converting the value to nvarchar(64) in the query keeps it within the 64-character
            // NVarChar size declared on the output mapping.
            string sql = Build
            (
				"SELECT", Variables.InstallationName, "= Convert(nvarchar(64),value) FROM sys.extended_properties WHERE name =",QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Installation")
			);
			using (SqlCommand command = CreateCommand(sql))
			{
				command.Parameters.AddRange(Parameters(default(Input)));
				SqlContext.Pipe.ExecuteAndSend(command);

				// string.Empty is what the caller gets when GetValue does not overwrite it, and it
				// also satisfies the out parameter rule.
				installationName = string.Empty;
				SqlHelper.GetValue(command, Variables.InstallationName, ref installationName);
			}
		}

		public struct Output
		{
			[OutputMapping(0,SqlDbType.NVarChar,64)]
			public string InstallationName;
		}

		public enum Variables
		{
			[Variable(Direction.O)]
			InstallationName
		}
	}
}
