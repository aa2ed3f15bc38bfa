extern alias audit;
extern alias gateway;
extern alias reporting;
using System;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.SqlClr;

using AuditVersionGet = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.DatabaseVersionGet;
using GatewayVersionGet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.DatabaseVersionGet;
using ReportingVersionGet = reporting::Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.DatabaseVersionGet;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Reads the version a database reports (DatabaseVersionGet of its kind) and builds the
    /// script that upgrades it to the version of this console.
    /// </summary>
    public static class DatabaseVersionControl
    {
        /// <summary>
        /// The version of a database whose version could not be read.
        /// </summary>
        public static readonly Version UnknownVersion = new Version(0, 0, 0, 0);

        /// <summary>
        /// The version of the database info names; a failure to read it gives UnknownVersion,
        /// with the error.
        /// </summary>
        public static DatabaseVersion Load(Connection connection, ImpersonateConnectionInfo info, VersionDatabaseType databaseType)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    Version version = new Version(GetVersion(impersonate.ConnectionString, databaseType));
                    Log.Verbose("Database version of {0} {1} ({2}): {3}", info.Server, info.Database, databaseType, version);
                    return new DatabaseVersion(null, info.Server, info.Database, databaseType, version, true, null);
                }
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Log.Error("Failed to read the database version of {0} {1} ({2}): {3}", info.Server, info.Database, databaseType, e.Message);
                return new DatabaseVersion(null, info.Server, info.Database, databaseType, UnknownVersion, false, e);
            }
        }

        /// <summary>
        /// The script that upgrades an audit store database from its version to this console's.
        /// </summary>
        public static string GenerateUpgradeScript(Connection connection, ImpersonateConnectionInfo info, VersionDatabaseType databaseType)
        {
            DatabaseVersion existing = Load(connection, info, databaseType);
            if (!existing.LoadSucceeded)
            {
                throw existing.ErrorException;
            }
            return AuditStoreDatabase.GetUpgradeScript(info, existing.Version, AvailableDatabaseVersion.Value, connection);
        }

        private static string GetVersion(string connectionString, VersionDatabaseType databaseType)
        {
            switch (databaseType)
            {
                case VersionDatabaseType.AuditServer:
                    foreach (GatewayVersionGet.Output output in StoredProcedure<GatewayVersionGet, GatewayVersionGet.Input, GatewayVersionGet.Output, GatewayVersionGet.Variables>
                        .Execute(connectionString, new GatewayVersionGet.Input()))
                    {
                        return output.Version;
                    }
                    break;
                case VersionDatabaseType.Reporting:
                    foreach (ReportingVersionGet.Output output in StoredProcedure<ReportingVersionGet, ReportingVersionGet.Input, ReportingVersionGet.Output, ReportingVersionGet.Variables>
                        .Execute(connectionString, new ReportingVersionGet.Input()))
                    {
                        return output.Version;
                    }
                    break;
                default:
                    foreach (AuditVersionGet.Output output in StoredProcedure<AuditVersionGet, AuditVersionGet.Input, AuditVersionGet.Output, AuditVersionGet.Variables>
                        .Execute(connectionString, new AuditVersionGet.Input()))
                    {
                        return output.Version;
                    }
                    break;
            }
            throw new DirectAuditException(SafeFormat.Format("The database reports no version ({0})", databaseType));
        }
    }
}
