/*
 * Creates the installation-name extended property on the current database after checking the
 * client version, passing the name as a parameter instead of putting it into the SQL text.
 * DatabaseInstallationGet reads the same property name, and DatabaseInstallationUpdate changes a
 * value that already exists.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseInstallationSet : AuditDatabaseStoredProcedure<DatabaseInstallationSet, DatabaseInstallationSet.Input, DatabaseInstallationSet.Output, DatabaseInstallationSet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(string clientVersion, string installationName)
        {
            CheckVersion(clientVersion);
			// sp_addextendedproperty fails if the property already exists, so a database that
			// already has an installation name has to go through the update procedure instead.
			string sql = Build
            (
                "EXEC sp_addextendedproperty @name=", QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Installation"), ", @value=", Variables.InstallationName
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
