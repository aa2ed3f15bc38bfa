/*
 * Replaces the installation name held in the database-level extended property after checking the
 * client version. The SQL differs from DatabaseInstallationSet only in calling
 * sp_updateextendedproperty.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseInstallationUpdate : AuditDatabaseStoredProcedure<DatabaseInstallationUpdate, DatabaseInstallationUpdate.Input, DatabaseInstallationUpdate.Output, DatabaseInstallationUpdate.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(string clientVersion, string installationName)
        {
            CheckVersion(clientVersion);
			// sp_updateextendedproperty raises an error when the property does not exist yet, so
			// DatabaseInstallationSet has to run first. The property name literal must stay
			// identical across the get, set and update procedures.
			string sql = Build
            (
                "EXEC sp_updateextendedproperty @name=", QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Installation"), ", @value=", Variables.InstallationName
            );
            using(SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(installationName)));

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public string InstallationName;

            public Input(string installationName)
            {
                InstallationName = installationName;
            }
        }

        public enum Variables
        {
            [Variable(Direction.I)]
            InstallationName
        }
    }
}
