/*
 * Changes the installation-name extended property that DatabaseInstallationSet creates, after
 * checking the client version. It mirrors that procedure but calls sp_updateextendedproperty,
 * which raises an error if the property does not yet exist, so the Set procedure must have run
 * first.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{    

    public class DatabaseInstallationUpdate : AuditDatabaseStoredProcedure<DatabaseInstallationUpdate, DatabaseInstallationUpdate.Input, DatabaseInstallationUpdate.Output, DatabaseInstallationUpdate.Variables>
    {
        public struct Output { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(string clientVersion, String installationName)
        {
            CheckVersion(clientVersion);
            // Only the system procedure differs from the Set statement. The name and value are
            // passed the same way, with the value as the bound InstallationName variable at Input
            // index 0.
            String stmt =
                Build("EXEC sp_updateextendedproperty @name=",
                      QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Installation"), ", @value=", Variables.InstallationName);
            using (var command = CreateCommand(stmt))
            {
                command.Parameters.AddRange(Parameters(new Input(installationName)));
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            public Input(String installationName)
            {
                InstallationName = installationName;
            }

            [InputMapping(0)]
            public String InstallationName;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            InstallationName = 0,
        }
    }
}
