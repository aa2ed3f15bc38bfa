/*
 * Models one installation service connection point read from Active Directory, and picks the
 * installation and database a machine or connection should use. A private constructor, reached
 * only through Load, reads every attribute once into readonly fields, so an instance is a snapshot
 * of the directory object. The database lists are lazy wrappers over the stored database strings
 * and re-load each entry from the directory on every enumeration. The static helpers find an
 * installation by connection or by configured id. FindSiteDatabase chooses a database by the
 * longest subnet match, then by the current AD site, then by a database bound to no site or
 * subnet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Net;
using System.Net.Sockets;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using System.Runtime.InteropServices;
using System.Linq;

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    /// <summary>
    /// Installation within Active Directory
    /// </summary>
    public class Installation
    {

        /// <summary>
        /// Internal factory and the only way to build an instance, since the constructor is
        /// private.
        /// </summary>
        internal static Installation Load(DirectoryObject directoryObject)
        {
            return new Installation(directoryObject);
        }

        /// <summary>
        /// Each instance has its own schema helper, which maps InstallationAttribute values to
        /// typed reads from the directory object.
        /// </summary>
        readonly InstallationSchema m_schema = new InstallationSchema();

        readonly DirectoryService m_ds;
        readonly Guid m_id;
        readonly Guid m_objectGuid;
        readonly string m_domain;
        readonly string m_name;
        readonly string m_version;
        readonly string m_location;
        readonly string m_containerLocation;
        /// <summary>
        /// Raw database strings as stored on the SCP; both lazy collections below parse the same
        /// array.
        /// </summary>
        readonly string[] m_crammedDatabases;
        readonly ManagementDatabaseCollection m_mgntdbs;
        readonly AuditDatabaseCollection m_auditdbs;
        readonly bool m_allowPublish;

        private readonly string m_reportingDatabaseServer;
        private readonly string m_reportingDatabaseName;
        private readonly string m_reportingEngine;

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        private Installation(DirectoryObject directoryObject)
        {
            // The DirectoryService is kept so the database collections can load each database
            // entry later, after the constructor has returned.
            m_ds = directoryObject.DirectoryService;
            m_objectGuid = directoryObject.ObjectGuid;

            m_domain = directoryObject.DN.Domain;
            // Location is the object's canonical name and ContainerLocation is its parent's, e.g.
            // a point at "dom/Audit/Inst1" gives the container "dom/Audit".
            m_location = directoryObject.CanonicalName.ToString();
            m_containerLocation = directoryObject.CanonicalName.Parent.ToString();
            Log.Verbose("Installation SCP: {0} {1} {2}", directoryObject.DN.ToString(), m_objectGuid, m_location);

            // Read AD attributes
            m_id = m_schema.GetValue<Guid>(directoryObject, InstallationAttribute.InstallId);
            m_name = m_schema.GetValue<string>(directoryObject, InstallationAttribute.Name);
            m_version = m_schema.GetValue<string>(directoryObject, InstallationAttribute.Version);
            Log.Verbose("Installation: {0} {1} {2}", m_id, m_name, m_version);

            // Databases
            m_crammedDatabases = m_schema.GetValue<string[]>(directoryObject, InstallationAttribute.Databases);
            // Both collections share the same array; each entry is kept by only the collection
            // whose type it loads as.
            m_mgntdbs = new ManagementDatabaseCollection(m_ds, m_crammedDatabases);
            m_auditdbs = new AuditDatabaseCollection(m_ds, m_crammedDatabases);

            // Conditional logic
            m_allowPublish = directoryObject.CanWrite(AttributeType.ServiceBindingInformation);

            // reporting information
            m_reportingDatabaseServer = m_schema.GetValue<string>(directoryObject, InstallationAttribute.ReportingDatabaseServer);
            m_reportingDatabaseName = m_schema.GetValue<string>(directoryObject, InstallationAttribute.ReportingDatabaseName);
            m_reportingEngine = m_schema.GetValue<string>(directoryObject, InstallationAttribute.ReportingEngine);
        }

        public Guid Id => m_id;

        public Guid ObjectGuid => m_objectGuid;

        public string Domain => m_domain;

        public string Name => m_name;

        public string Version => m_version;

        public string Location => m_location;

        public string ContainerLocation => m_containerLocation;

        public bool AllowPublish => m_allowPublish;

        public string ReportingDatabaseServer => m_reportingDatabaseServer;
        public string ReportingDatabaseName => m_reportingDatabaseName;
        public string ReportingEngine => m_reportingEngine;

        /// <summary>
        /// True only when all three reporting values are non-null and non-empty; any one missing
        /// means reporting counts as unconfigured.
        /// </summary>
        public bool IsReportingConfigured => !string.IsNullOrEmpty(ReportingDatabaseServer) &&
                                             !string.IsNullOrEmpty(ReportingDatabaseName) &&
                                             !string.IsNullOrEmpty(ReportingEngine);


        /// <summary>
        /// Get crammed databases associated with this installation.
        /// </summary>
        public string[] CrammedDatabases => m_crammedDatabases;

        /// <summary>
        /// The licence usage the licensing server publishes for this installation (its global and
        /// installation licence marker objects). Stand-in for that licence source: no licensing
        /// server is reached, so it reports no licence marker and callers fall back to counting the
        /// licence keys of the management database.
        /// </summary>
        public LicenseUsageSummary GetLicenseUsageSummary()
        {
            // Reads nothing from the directory: it logs and returns a summary whose three values
            // are all null.
            Log.Verbose("No licence marker for installation {0}: the licensing server is not reached", Name);
            return new LicenseUsageSummary(null, null, null);
        }

        // Convenience functions

        ///<summary>
        /// Find an Installation SCP matching the specified connection
        ///</summary>
        public static Installation GetConnectingInstallation(Provider provider, Connection connection)
        {
            Log.Verbose("Searching Installation SCP matching connection with server='{0}', database='{1}'",
                        connection.ServerName, connection.DatabaseName);
            Installation matchingInstallation = null;
            // Returns the first installation, in provider order, for which any management database
            // matches; later candidates are not checked.
            foreach (Installation installation in provider.FindInstallations())
            {
                if (IsConnectingInstallation(connection, installation))
                {
                    matchingInstallation = installation;
                    Log.Verbose("Installation SCP [Name='{0}', Id={1}] is found matching connection with server='{2}', database='{3}'",
                                matchingInstallation.Name, matchingInstallation.Id, connection.ServerName, connection.DatabaseName);
                    break;
                }
            }
            if (matchingInstallation == null)
            {
                Log.Verbose("No Installation SCP is found matching connection with server='{0}', database='{1}'",
                            connection.ServerName, connection.DatabaseName);
            }
            // Null when no installation matches, so callers must test the result.
            return matchingInstallation;
        }

        /// <summary>
        /// A non-empty securedInstallation takes precedence over localInstallation; with neither
        /// set the result is null.
        /// </summary>
        public static Installation GetConfiguredInstallation(Guid localInstallation, string securedInstallation)
        {
            Installation currentInstallation = null;
            // Load local SCPs
            Provider provider = new Provider();
            // The provider connects to the local machine's domain.
            provider.Connect(SystemInfo.GetDomainName());
            if (!String.IsNullOrEmpty(securedInstallation))
            {
                // Load local SCPs
                AdGuid securedId = new AdGuid(securedInstallation);
                Provider securedProvider = new Provider();
                securedProvider.Connect(securedId.DomainName);
                currentInstallation = securedProvider.FindSecuredInstallation(securedId.Guid);
            }
            else if (localInstallation != Guid.Empty)
            {
                // Only the first installation returned for the local id is used.
                foreach (Installation installation in provider.FindInstallations(localInstallation))
                {
                    currentInstallation = installation;
                    break;
                }
            }

            return currentInstallation;
        }

        /// <summary>
        /// Compares server and database names ordinally and case-insensitively; each call
        /// enumerates and re-loads the installation's management databases.
        /// </summary>
        private static bool IsConnectingInstallation(Connection connection, Installation installation)
        {
            bool found = false;
            foreach (ManagementDatabase scpDatabase in installation.ManagementDatabases)
            {
                if (connection.ServerName.Equals(scpDatabase.ServerName, StringComparison.OrdinalIgnoreCase) &&
                    connection.DatabaseName.Equals(scpDatabase.DatabaseName, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Picks a database in three stages: the largest positive mask from a subnet containing one
        /// of this host's IPv4 addresses, else a database listing the current AD site, else the
        /// first database with no sites and no subnets. Returns null if all three fail;
        /// foundBySubnet is true only for the first stage.
        /// </summary>
        T FindSiteDatabase<T>(IEnumerable<T> databases, out bool foundBySubnet) where T : Database
        {
            // try to find a publisher to use by looking at our host subnet addresses
            IPAddress[] hostIpAddresses = Dns.GetHostAddresses(string.Empty);
            int max = 0;
            T db = null;
            foreach (IPAddress address in hostIpAddresses)
            {
                // Only IPv4 addresses are tested; IPv6 addresses are skipped.
                if (address.AddressFamily != AddressFamily.InterNetwork) continue;
                foreach (T publisher in databases)
                {
                    foreach (Subnet subnet in publisher.Subnets)
                    {
                        int mask = subnet.Contains(address);
                        if (mask > 0)
                        {
                            Log.Trace("Database {0} contains {1} with {2} mask bits", publisher.Name, address, mask);
                            if (mask > max)
                            {
                                max = mask;
                                db = publisher;
                            }
                        }
                    }
                }
            }
            if (db != null)
            {
                foundBySubnet = true;
                Log.Verbose("Using database {0} based on explicit subnet match", db.Name);

            }
            else
            {
                foundBySubnet = false;
                Log.Trace("No explicit subnet match found for this computer");

                // no explict subnet match.  Look for a direct site match
                AdSite site = null;
                try
                {
                    // A COMException here is logged as a warning and leaves site null, so the site
                    // stage still runs.
                    site = AdSite.GetCurrent();
                }
                catch (COMException e)
                {
                    Log.Warning("This machine dones not belong to any domain :{0}", e.Message);
                }


                if (site == null)
                {
                    Log.Warning("This machine does not belong to any configured site.  Please check your site configuration with Active Directory Sites and Services");
                    site = null;
                }
                else
                {
                    Log.Verbose("Current site: {0}", site);
                }

                T allPublisher = null;
                // The break only leaves the site loop of one publisher, so every publisher is
                // still checked and a later one matching the site replaces an earlier match.
                foreach (T publisher in databases)
                {
                    int count = 0;
                    foreach (ADSite siteInScp in publisher.ADSites)
                    {
                        count++;
                        if (siteInScp.AdSite.Equals(site))
                        {
                            db = publisher;
                            Log.Verbose("Using database {0} based on matchine site name of {1}", db.Name, siteInScp);
                            break;
                        }
                    }
                    // A publisher with no site bindings is a fallback only if it also lists no
                    // subnets, and only the first such publisher is kept.
                    if (count == 0 && allPublisher == null)
                    {
                        int siteCount = 0;
                        // only use a publisher that doesn't have any explict site bindings
                        foreach (Subnet subnet in publisher.Subnets)
                        {
                            siteCount++;
                        }
                        if (siteCount == 0)
                        {
                            allPublisher = publisher;
                        }
                    }
                }
                // The fallback applies only when no publisher matched the current site.
                if (db == null && allPublisher != null)
                {
                    Log.Verbose("Using database {0} because it services any site", allPublisher.Name);
                    db = allPublisher;
                }
            }

            return db;
        }

        class ManagementDatabaseCollection : IEnumerable<ManagementDatabase>
        {
            private DirectoryService m_ds;
            private string[] m_crammedDatabases;

            public ManagementDatabaseCollection(DirectoryService ds, string[] crammedDatabases)
            {
                m_ds = ds;
                m_crammedDatabases = crammedDatabases;
            }

            public IEnumerator<ManagementDatabase> GetEnumerator()
            {
                // Every entry is loaded again on each enumeration; nothing is cached between
                // passes.
                foreach (string crammedDatabase in m_crammedDatabases)
                {
                    Log.Verbose("Crammed database: {0}", crammedDatabase);
                    // Entries that do not load as a ManagementDatabase, such as audit databases,
                    // are skipped by the as-cast null check.
                    ManagementDatabase db = Database.Load(m_ds, crammedDatabase) as ManagementDatabase;
                    if (db != null) yield return db;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        class AuditDatabaseCollection : IEnumerable<AuditDatabase>
        {
            private DirectoryService m_ds;
            private string[] m_crammedDatabases;

            public AuditDatabaseCollection(DirectoryService ds, string[] crammedDatabases)
            {
                m_ds = ds;
                m_crammedDatabases = crammedDatabases;
            }

            public IEnumerator<AuditDatabase> GetEnumerator()
            {
                foreach (string crammedDatabase in m_crammedDatabases)
                {
                    Log.Verbose("Crammed database: {0}", crammedDatabase);
                    // Entries that do not load as an AuditDatabase are skipped, so each audit
                    // database yields once per enumeration.
                    AuditDatabase db = Database.Load(m_ds, crammedDatabase) as AuditDatabase;
                    if (db != null) yield return db;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Returns the lazy collection, so each enumeration reads from the directory again.
        /// </summary>
        public IEnumerable<ManagementDatabase> ManagementDatabases => m_mgntdbs;

        /// <summary>
        /// Select the management database appropriate for the machine
        /// </summary>
        /// <remarks>Leverages the machine's sub</remarks>
        public ManagementDatabase FindSiteManagementDatabase()
        {
            bool foundBySubnet;
            // Whether the match came from a subnet is discarded; only the chosen database or null
            // is returned.
            return FindSiteDatabase(ManagementDatabases, out foundBySubnet);
        }

        public IEnumerable<AuditDatabase> AuditDatabases => m_auditdbs;

        /// <summary>
        /// Select the audit database for the machine
        /// </summary>
        public AuditDatabase FindSiteAuditDatabase()
        {
            bool foundBySubnet;
            return FindSiteDatabase(AuditDatabases, out foundBySubnet);
        }

        /// <summary>
        /// Same selection as the overload above, but reports whether the database was chosen by
        /// subnet rather than by site or fallback.
        /// </summary>
        public AuditDatabase FindSiteAuditDatabase(out bool foundBySubnet)
        {
            return FindSiteDatabase(AuditDatabases, out foundBySubnet);
        }
    }
}
