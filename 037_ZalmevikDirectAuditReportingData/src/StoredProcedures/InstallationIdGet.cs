/*
 * Reads the installation GUID kept as the database extended property named
 * Zalmevik.InstallationId, using the caller's context connection, and returns it through the out
 * parameter. When no such property exists, the caller gets Guid.Empty. InstallationIdSet in this
 * document writes the value that this procedure reads.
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
    public class InstallationIdGet : ReportingStoredProcedure<InstallationIdGet, InstallationIdGet.Input, InstallationIdGet.Output, InstallationIdGet.Variables>
    {
        public struct Input { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, out Guid installationId)
        {
            CheckVersion(clientVersion);
            // Set first so that a missing property leaves Guid.Empty, because ExecuteScalar gives
            // null when the query returns no row.
            installationId = Guid.Empty;
            var sql = Build(
                "SELECT value FROM sys.extended_properties WHERE name =", QuoteCharUnicode("Zalmevik.InstallationId"));
            using (var connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                using (var command = CreateCommand(connection, sql))
                {
                    var o = command.ExecuteScalar();
                    // The cast expects the stored value to be a GUID, which is the form
                    // InstallationIdSet writes.
                    if (o != null)
                        installationId = (Guid)o;
                }
            }
        }

        public struct Output
        {
            [OutputMapping(0, SqlDbType.UniqueIdentifier)]
            public Guid InstallationId;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            InstallationId,
        }
    }
}
