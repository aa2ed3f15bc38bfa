/*
 * Stores the installation GUID as the database extended property Zalmevik.InstallationId, but only
 * when that property is not yet present. The first value written is kept, and later calls with
 * another GUID change nothing. The GUID goes in as the @installationId parameter, while the
 * property name is quoted into the statement text. Nothing is returned to the caller;
 * InstallationIdGet reads the value back.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Tables=Zalmevik.DirectAudit.ReportingDatabase.Tables;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class InstallationIdSet : ReportingStoredProcedure<InstallationIdSet, InstallationIdSet.Input, InstallationIdSet.Output, InstallationIdSet.Variables>
    {
        public struct Output { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, Guid installationId)
        {
            CheckVersion(clientVersion);
            var sql = Build(
                "IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name =", QuoteCharUnicode("Zalmevik.InstallationId"), ")",
                    "BEGIN",
                        "EXEC sp_addextendedproperty @name=", QuoteCharUnicode("Zalmevik.InstallationId"), ", @value= @installationId",
                    "END");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.Add(new SqlParameter("@installationId", installationId) { Direction = ParameterDirection.Input });
                // Runs the batch and sends any results to the caller. On a repeat call the IF NOT
                // EXISTS test finds the property and skips sp_addextendedproperty.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid InstallationId;

            public Input(Guid installationId)
            {
                InstallationId = installationId;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            InstallationId,
        }
    }
}
