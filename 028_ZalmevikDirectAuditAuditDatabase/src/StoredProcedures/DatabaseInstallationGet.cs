/*
 * Reads the installation name stored as a database extended property and returns it through an out
 * parameter. The value is converted to nvarchar(64), matching the size of the Output mapping, and
 * SqlHelper.GetValue copies it out of the InstallationName output parameter.
 */
using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseInstallationGet : AuditDatabaseStoredProcedure<DatabaseInstallationGet, DatabaseInstallationGet.Input, DatabaseInstallationGet.Output, DatabaseInstallationGet.Variables>
    {
        public struct Input { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(out String installationName)
        {
            String stmt =
                Build("SELECT", Variables.InstallationName, "= Convert(nvarchar(64),value) FROM sys.extended_properties WHERE name =",
                      QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Installation"));
            using (var command = CreateCommand(stmt))
            {
                command.Parameters.AddRange(Parameters(default(Input)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // String.Empty is assigned first because the ref call needs an assigned variable.
                // It remains the result if GetValue leaves it unchanged.
                installationName = String.Empty;
                SqlHelper.GetValue(command, Variables.InstallationName, ref installationName);
            }
        }

        public struct Output
        {
            /// <summary>
            /// Size 64 mirrors the Convert(nvarchar(64), value) in the statement, so the converted
            /// value fits the parameter.
            /// </summary>
            [OutputMapping(0, SqlDbType.NVarChar, 64)]
            public String InstallationName;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            InstallationName = 0,
        }
    }
}
