using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using ZoneLocalAccounts = Zalmevik.DirectAuthorize.Agent.Common.ZoneLocalAccounts;
using ZoneLocalUser = Zalmevik.DirectAuthorize.Agent.Common.ZoneLocalUser;
using ZoneLocalGroup = Zalmevik.DirectAuthorize.Agent.Common.ZoneLocalGroup;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// The provider's state, its construction from the role source and the cache files, and the
    /// zone, connector and zone-managed local account loading.
    /// </summary>
    public partial class MemoryRoleProvider
    {
        // Display names of the two special assignee SIDs (S-1-5-37-38, S-1-5-37-37), as dzdump shows them
        private const string AllAdAccounts = "All Active Directory Accounts";
        private const string AllLocalWindowsAccounts = "All Local Windows Accounts";

        private readonly object m_zoneMutex = new object();
        private readonly IRoleSource m_roleSource;
        private readonly string m_machineName = Environment.MachineName;
        private bool m_disposed;

        private List<Zone> m_zoneHierarchy;
        private Dictionary<SerializableSid, RoleAssignmentList> m_localRoleAssignments;
        private readonly ConnectorsData m_connectorsData = new ConnectorsData();
        private List<ZoneLocalAccounts> m_zoneLocalAccounts;
        private List<ZoneLocalUser> m_managedLocalUsers;
        private List<ZoneLocalGroup> m_managedLocalGroups;

        // Kept in the cache directory as well (the files dzdump /d reads); see the constructor
        private CacheDictionary<string, SamName> m_sids;
        private CacheDictionary<string, SerializableSid> m_names;
        private CacheDictionary<string, Assignee> m_assignees;
        private CacheDictionary<string, RoleAssignmentList> m_roleAssignments;
        private CacheDictionary<string, RoleDefinition> m_roleDefinitions;
        private CacheDictionary<string, Right> m_rights;
        private CacheDictionary<string, AccessTokenInfo> m_accessTokenInfo;
        private CacheDictionary<string, SamName> m_sidsNonExpiring = new CacheDictionary<string, SamName>();
        private CacheDictionary<string, SerializableSid> m_namesNonExpiring = new CacheDictionary<string, SerializableSid>();
        private CacheDictionary<string, AccessTokenInfo> m_accessTokenInfoNonExpiring = new CacheDictionary<string, AccessTokenInfo>();
        private readonly HashSet<string> m_roleHandles = new HashSet<string>();
        private readonly Dictionary<SecurityIdentifier, Tuple<bool, DateTime>> m_mfaRequiredCache = new Dictionary<SecurityIdentifier, Tuple<bool, DateTime>>();
        private PersistentCacheDictionary<UserExplicitUPN> m_UserExplicitUPN;

        /// <summary>
        /// A provider over the given role source; the zone data cached by an earlier run is served
        /// until the source is reached.
        /// </summary>
        public MemoryRoleProvider(IRoleSource roleSource)
        {
            if (roleSource == null)
                throw new ArgumentNullException("roleSource");
            m_roleSource = roleSource;

            string cacheDirectory = AgentSettings.CacheDirectory;
            Directory.CreateDirectory(cacheDirectory);
            m_sids = new SerializedCacheDictionary<SamName>(Path.Combine(cacheDirectory, FileNames.Sids));
            m_names = new SerializedCacheDictionary<SerializableSid>(Path.Combine(cacheDirectory, FileNames.Names));
            m_assignees = new SerializedCacheDictionary<Assignee>(Path.Combine(cacheDirectory, FileNames.Assignees));
            m_roleAssignments = new SerializedCacheDictionary<RoleAssignmentList>(Path.Combine(cacheDirectory, FileNames.RoleAssignments));
            m_roleDefinitions = new SerializedCacheDictionary<RoleDefinition>(Path.Combine(cacheDirectory, FileNames.RoleDefinitions));
            m_rights = new SerializedCacheDictionary<Right>(Path.Combine(cacheDirectory, FileNames.Rights));
            m_accessTokenInfo = new SerializedCacheDictionary<AccessTokenInfo>(Path.Combine(cacheDirectory, FileNames.Tokens));
            string path = Path.Combine(cacheDirectory, FileNames.ZoneHierarchy);
            if (File.Exists(path))
                m_zoneHierarchy = CacheUtilities.LoadZoneHierarchy(path);
            path = Path.Combine(cacheDirectory, FileNames.LocalRoleAssignments);
            if (File.Exists(path))
                m_localRoleAssignments = CacheUtilities.LoadLocalRoleAssignments(path).ToDictionary(list => list.Sid);
            path = Path.Combine(cacheDirectory, FileNames.Connectors);
            if (File.Exists(path))
                m_connectorsData.Connectors = CacheUtilities.LoadConnectors(path);
            path = Path.Combine(cacheDirectory, FileNames.ZoneLocalAccounts);
            if (File.Exists(path))
                m_zoneLocalAccounts = CacheUtilities.LoadZoneLocalAccounts(path);
            path = Path.Combine(cacheDirectory, FileNames.ManagedLocalUsers);
            if (File.Exists(path))
                m_managedLocalUsers = CacheUtilities.LoadManagedLocalUsers(path);
            path = Path.Combine(cacheDirectory, FileNames.ManagedLocalGroups);
            if (File.Exists(path))
                m_managedLocalGroups = CacheUtilities.LoadManagedLocalGroups(path);
            m_UserExplicitUPN = PersistentCacheDictionary<UserExplicitUPN>.Load(
                Path.Combine(cacheDirectory, FileNames.UserExplicitUPN), FileMode.OpenOrCreate);
        }

        /// <see cref="IRoleProvider.GetZoneHierarchy"/>
        public List<Zone> GetZoneHierarchy()
        {
            lock (m_zoneMutex)
            {
                return m_zoneHierarchy;
            }
        }

        /// <summary>
        /// The tenant of the nearest zone in the hierarchy that has one; null for no hierarchy.
        /// </summary>
        public Tenant GetZoneTenant(List<Zone> zoneHierarchy)
        {
            return zoneHierarchy == null ? null : zoneHierarchy.Select(zone => zone.Tenant).FirstOrDefault(tenant => tenant != null);
        }

        /// <see cref="IRoleProvider.GetConnectorStatus"/>
        public List<ConnectorStatus> GetConnectorStatus()
        {
            lock (m_zoneMutex)
            {
                var status = m_connectorsData.ConnectorStatus;
                return status == null
                    ? new List<ConnectorStatus>()
                    : status.Values.Select(s => (ConnectorStatus)s.Clone()).ToList();
            }
        }

        /// <summary>
        /// Takes over the availability the caller saw for the connectors still held.
        /// </summary>
        public void UpdateConnectorStatus(List<ConnectorStatus> status)
        {
            if (status == null)
                return;
            lock (m_zoneMutex)
            {
                var current = m_connectorsData.ConnectorStatus;
                if (current == null)
                    return;
                foreach (var connectorStatus in status)
                {
                    if (connectorStatus != null && connectorStatus.Connector != null && current.ContainsKey(connectorStatus.Connector.Guid))
                        current[connectorStatus.Connector.Guid] = connectorStatus;
                }
            }
        }

        /// <see cref="IRoleProvider.LoadZoneHierarchy"/>
        public void LoadZoneHierarchy(
            List<Zone> zoneHierarchy,
            out Dictionary<SerializableSid, RoleAssignmentList> zoneAssignments,
            out string zoneHierarchyFilePath,
            out string zoneAssignmentsFilePath)
        {
            ThrowIfDisposed();
            zoneAssignments = new Dictionary<SerializableSid, RoleAssignmentList>();
            foreach (var zone in zoneHierarchy)
            {
                foreach (var roleAssignment in m_roleSource.GetAllAssignments(zone.ZoneHandle))
                {
                    RoleAssignmentList list;
                    if (!zoneAssignments.TryGetValue(roleAssignment.Sid, out list))
                    {
                        list = new RoleAssignmentList { Sid = roleAssignment.Sid };
                        zoneAssignments.Add(roleAssignment.Sid, list);
                    }
                    list.Add(roleAssignment);
                }
            }
            zoneHierarchyFilePath = Path.GetTempFileName();
            CacheUtilities.SaveZoneHierarchy(zoneHierarchyFilePath, zoneHierarchy);
            zoneAssignmentsFilePath = Path.GetTempFileName();
            CacheUtilities.SaveLocalRoleAssignments(zoneAssignmentsFilePath, zoneAssignments.Values);
        }

        /// <see cref="IRoleProvider.LoadZoneConnectors"/>
        public void LoadZoneConnectors(
            List<Zone> zoneHierarchy,
            out List<Connector> zoneConnectors,
            out string zoneConnectorsFilePath)
        {
            ThrowIfDisposed();
            zoneConnectors = LoadConnectors(zoneHierarchy);
            zoneConnectorsFilePath = Path.GetTempFileName();
            CacheUtilities.SaveConnectors(zoneConnectorsFilePath, zoneConnectors);
        }

        /// <summary>
        /// Loads each zone's local accounts; a zone nearer the computer overrides its parents for
        /// an account of the same name.
        /// </summary>
        public void LoadZoneManagedLocalAccounts(
            List<Zone> zoneHierarchy,
            out List<ZoneLocalAccounts> zoneLocalAccounts,
            out List<ZoneLocalUser> managedLocalUsers,
            out List<ZoneLocalGroup> managedLocalGroups,
            out string zoneHierarchyFilePath,
            out string zoneLocalAccountsFilePath,
            out string managedLocalUsersFilePath,
            out string managedLocalGroupsFilePath)
        {
            ThrowIfDisposed();
            var source = new LocalAccountSource();
            zoneLocalAccounts = new List<ZoneLocalAccounts>();
            var users = new Dictionary<string, ZoneLocalUser>(StringComparer.OrdinalIgnoreCase);
            var groups = new Dictionary<string, ZoneLocalGroup>(StringComparer.OrdinalIgnoreCase);
            foreach (var zone in zoneHierarchy)
            {
                ZoneLocalAccounts cached = null;
                lock (m_zoneMutex)
                {
                    if (m_zoneLocalAccounts != null)
                        cached = m_zoneLocalAccounts.FirstOrDefault(a => a.ZoneHandle == zone.ZoneHandle);
                }
                var accounts = source.LoadLocalAccounts(zone.ZoneHandle, cached);
                zoneLocalAccounts.Add(accounts);
                if (accounts.LocalUsers != null)
                    foreach (var user in accounts.LocalUsers.Where(u => !users.ContainsKey(u.Name)))
                        users.Add(user.Name, user);
                if (accounts.LocalGroups != null)
                    foreach (var group in accounts.LocalGroups.Where(g => !groups.ContainsKey(g.Name)))
                        groups.Add(group.Name, group);
            }
            managedLocalUsers = users.Values.ToList();
            managedLocalGroups = groups.Values.ToList();

            zoneHierarchyFilePath = Path.GetTempFileName();
            CacheUtilities.SaveZoneHierarchy(zoneHierarchyFilePath, zoneHierarchy);
            zoneLocalAccountsFilePath = Path.GetTempFileName();
            CacheUtilities.SaveZoneLocalAccounts(zoneLocalAccountsFilePath, zoneLocalAccounts);
            managedLocalUsersFilePath = Path.GetTempFileName();
            CacheUtilities.SaveManagedLocalUsers(managedLocalUsersFilePath, managedLocalUsers);
            managedLocalGroupsFilePath = Path.GetTempFileName();
            CacheUtilities.SaveManagedLocalGroups(managedLocalGroupsFilePath, managedLocalGroups);
        }

        /// <summary>
        /// Resolves the connectors' host names again, waiting up to the timeout.
        /// </summary>
        public void RefreshConnectorIP(TimeSpan timeout)
        {
            ThrowIfDisposed();
            List<Connector> connectors = m_connectorsData.Connectors;
            if (connectors == null || connectors.Count == 0)
                return;
            foreach (var connector in connectors)
                connector.BeginResolve();
            connectors.DnsResolveWaitAll(timeout);
        }

        /// <see cref="IRoleProvider.RefreshZoneManagedLocalAccounts"/>
        public void RefreshZoneManagedLocalAccounts()
        {
            ThrowIfDisposed();
            List<Zone> zoneHierarchy = GetZoneHierarchy();
            if (zoneHierarchy == null)
                return;
            List<ZoneLocalAccounts> zoneLocalAccounts;
            List<ZoneLocalUser> managedLocalUsers;
            List<ZoneLocalGroup> managedLocalGroups;
            string zoneHierarchyFilePath, zoneLocalAccountsFilePath, managedLocalUsersFilePath, managedLocalGroupsFilePath;
            LoadZoneManagedLocalAccounts(zoneHierarchy, out zoneLocalAccounts, out managedLocalUsers, out managedLocalGroups,
                out zoneHierarchyFilePath, out zoneLocalAccountsFilePath, out managedLocalUsersFilePath, out managedLocalGroupsFilePath);
            SetZoneManagedLocalAccounts(zoneHierarchy, zoneLocalAccounts, managedLocalUsers, managedLocalGroups,
                zoneHierarchyFilePath, zoneLocalAccountsFilePath, managedLocalUsersFilePath, managedLocalGroupsFilePath);
        }

        /// <see cref="IRoleProvider.GetZoneManagedLocalAccounts"/>
        public void GetZoneManagedLocalAccounts(out List<ZoneLocalUser> managedLocalUsers, out List<ZoneLocalGroup> managedLocalGroups)
        {
            lock (m_zoneMutex)
            {
                managedLocalUsers = m_managedLocalUsers == null ? new List<ZoneLocalUser>() : new List<ZoneLocalUser>(m_managedLocalUsers);
                managedLocalGroups = m_managedLocalGroups == null ? new List<ZoneLocalGroup>() : new List<ZoneLocalGroup>(m_managedLocalGroups);
            }
        }

        /// <summary>
        /// Reloads the hierarchy of the computer's zone and its role assignments from the role
        /// source when they are older than maximumAge (always for zero).
        /// </summary>
        private void RefreshLocalInfoInternal(TimeSpan maximumAge)
        {
            string zoneHandle = AgentSettings.Zone;
            if (string.IsNullOrEmpty(zoneHandle))
                return;
            lock (m_zoneMutex)
            {
                if (maximumAge > TimeSpan.Zero && m_localRoleAssignments != null && m_zoneHierarchy != null)
                {
                    string path = Path.Combine(AgentSettings.CacheDirectory, FileNames.LocalRoleAssignments);
                    if (File.Exists(path) && DateTime.Now - File.GetLastWriteTime(path) < maximumAge)
                        return;
                }
            }

            var zoneHierarchy = new List<Zone>();
            for (string handle = zoneHandle; !string.IsNullOrEmpty(handle); )
            {
                Zone zone = m_roleSource.GetZone(handle);
                if (zone == null)
                    throw new ZoneNotFoundException(SafeFormat.Format("Zone '{0}' not found", handle));
                zoneHierarchy.Add(zone);
                handle = zone.ParentZoneHandle;
            }

            Dictionary<SerializableSid, RoleAssignmentList> zoneAssignments;
            string zoneHierarchyFilePath, zoneAssignmentsFilePath;
            LoadZoneHierarchy(zoneHierarchy, out zoneAssignments, out zoneHierarchyFilePath, out zoneAssignmentsFilePath);
            SetZone(zoneHierarchy, zoneAssignments, zoneHierarchyFilePath, zoneAssignmentsFilePath);
        }

        /// <summary>
        /// Reloads the connectors of the zone hierarchy's tenant.
        /// </summary>
        private void RefreshConnectorsInternal()
        {
            List<Zone> zoneHierarchy = GetZoneHierarchy();
            List<Connector> zoneConnectors;
            string zoneConnectorsFilePath;
            LoadZoneConnectors(zoneHierarchy, out zoneConnectors, out zoneConnectorsFilePath);
            string zoneHierarchyFilePath = Path.GetTempFileName();
            CacheUtilities.SaveZoneHierarchy(zoneHierarchyFilePath, zoneHierarchy);
            SetZoneConnectors(zoneHierarchy, zoneConnectors, zoneHierarchyFilePath, zoneConnectorsFilePath);
        }
    }
}
