using Cfw = Zalmevik.Garratia;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using ZoneLocalAccounts = Zalmevik.DirectAuthorize.Agent.Common.ZoneLocalAccounts;
using ZoneLocalUser = Zalmevik.DirectAuthorize.Agent.Common.ZoneLocalUser;
using ZoneLocalGroup = Zalmevik.DirectAuthorize.Agent.Common.ZoneLocalGroup;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// An implementation of IRoleProvider that uses the Zone hierarchy, Local Role
    /// Assignment data and Managed Local Account data provided once by the caller.
    /// </summary>
    public partial class MemoryRoleProvider : IRoleProvider, IDisposable
    {
        /// <summary>
        /// Load the connectors for the tenant of the specified zone hierarchy.
        /// </summary>
        private List<Connector> LoadConnectors(List<Zone> zoneHierarchy)
        {
            // The outer locals are captured by the lambda so the finally block can dispose
            // whatever the search produced, whichever forest it came from.
            IDirectoryObjectCollection connectors = null;
            ADForest localForest = null;
            Tenant tenant = GetZoneTenant(zoneHierarchy);
            var type = MfaHelper.GetConnectorType(zoneHierarchy == null);
            // The trailing true and the loader callback are passed through to MfaHelper; the
            // callback runs the directory search and turns each result into a Connector before the
            // results are disposed.
            return MfaHelper.LoadConnectors(tenant, type, (filter, t, getConnector) =>
            {
                var connectorsTemp = new List<Connector>();
                try
                {
                    if (BindingCache.IsInitialized())
                    {
                        BindingCache.UsingForest(null, (forestName, forest) =>
                        {
                            connectors = forest.AdForest.Find(filter, true, new[] { AttributeType.Keywords });
                        });
                    }
                    else
                    {
                        // Sometimes GetZoneData may be called before bindings ready (e.g. MFA webapp PUT on Zone)
                        // In such case, read connectors from local forest to get some connectors reachable.
                        localForest = ADForest.CreateInstance();
                        localForest.Connect();
                        connectors = localForest.Find(filter, true, new[] { AttributeType.Keywords });
                        Log.Verbose("Bindings not ready, load connectors from local forest.");
                    }

                    // Each Connector is built by getConnector while the directory objects are
                    // still alive, because the finally block disposes them right after.
                    foreach (var connector in connectors)
                    {
                        connectorsTemp.Add(getConnector(connector, t));
                    }
                }
                finally
                {
                    // Every directory object and the collection itself are disposed even when a
                    // conversion throws, so a failed load does not leave handles open; the
                    // Connectors already built are kept in connectorsTemp and returned.
                    if (connectors != null)
                    {
                        foreach (var connector in connectors)
                        {
                            if (connector != null)
                                connector.Dispose();
                        }

                        connectors.Dispose();
                    }
                    // The local forest is created only when bindings are not initialized, so it is
                    // disposed here only in that case.
                    if (localForest != null) localForest.Dispose();
                }
                return connectorsTemp;
            }, true);
        }

        #region IRoleProvider

        /// <see cref="IRoleProvider.SetZone"/>
        public void SetZone(
                List<Zone> zoneHierarchy,
                Dictionary<Cfw.SerializableSid, RoleAssignmentList> zoneAssignments,
                string zoneHierarchyFilePath,
                string zoneAssignmentsFilePath)
        {
            lock (m_zoneMutex)
            {
                // When the hierarchy is unchanged, existing assignments are kept and only a
                // missing set (null) is filled in; a non-null current set is never replaced by
                // this branch.
                if (Zone.IsZoneHierarchyEqual(zoneHierarchy, m_zoneHierarchy))
                {
                    // No need to reload zone hierarchy!
                    Log.Verbose("Zone hierarchy has not changed");

                    // If coming back online, and we have local data to use as a secondary source,
                    // then serve the fill-in later imported local data
                    if (m_localRoleAssignments == null && zoneAssignments != null)
                    {
                        Log.Verbose("Switching in new zone assignments");

                        // Switch over to our new data immediately
                        m_localRoleAssignments = zoneAssignments;

                        // Cache the new zone assignments
                        ReplaceFile(
                            zoneAssignmentsFilePath,
                            Path.Combine(AgentSettings.CacheDirectory, FileNames.LocalRoleAssignments));
                    }
                }
                else
                {
                    Log.Verbose("Zone hierarchy has changed from {0} to {1}",
                        m_zoneHierarchy == null ? "<none>" : m_zoneHierarchy.Select(zone => zone.ZoneHandle).ToArray().ListToString(),
                        zoneHierarchy == null ? "<none>" : zoneHierarchy.Select(zone => zone.ZoneHandle).ToArray().ListToString());

                    // Switch over to our new data immediately
                    m_zoneHierarchy = zoneHierarchy;

                    // Cache the new zone hierarchy
                    ReplaceFile(
                        zoneHierarchyFilePath,
                        Path.Combine(AgentSettings.CacheDirectory, FileNames.ZoneHierarchy));

                    // A changed hierarchy always replaces the assignments, even with null, so
                    // HasZoneData can turn false after this call.
                    m_localRoleAssignments = zoneAssignments;

                    // Cache the new zone assignments
                    ReplaceFile(
                        zoneAssignmentsFilePath,
                        Path.Combine(AgentSettings.CacheDirectory, FileNames.LocalRoleAssignments));
                }
            }
        }

        /// <summary>
        /// Set zone connectors.
        /// </summary>
        public void SetZoneConnectors(
            List<Zone> zoneHierarchy,
            List<Connector> zoneConnectors,
            string zoneHierarchyFilePath,
            string zoneConnectorsFilePath)
        {
            lock (m_zoneMutex)
            {
                // Both tenants are read under the lock so the comparison and the swap of
                // connectors and hierarchy happen as one step against other setters.
                Tenant oldTenant = GetZoneTenant(m_zoneHierarchy);
                Tenant newTenant = GetZoneTenant(zoneHierarchy);

                // In the real case, the connectors would be the same for each zone of the same tenant,
                // so we only compare tenant here, not including connectors.
                if (oldTenant == newTenant)
                {
                    // Zone tenant not changed, but connectors may be loaded later
                    Log.Verbose("Zone tenant has not changed");

                    // With the same zone tenant, connectors are swapped only when the tenant
                    // derived from the new connector list differs from the current one; equal
                    // tenants keep the current connectors and their cache file.
                    Tenant oldConnectorTenant = m_connectorsData.Tenant;
                    Tenant newConnectorTenant = ConnectorsData.GetTenant(zoneConnectors);
                    if (oldConnectorTenant != newConnectorTenant)
                    {
                        Log.Verbose("Switching in new zone connectors");

                        // Switch over to our new data immediately
                        m_connectorsData.Connectors = zoneConnectors;

                        // Cache the new zone connectors
                        ReplaceFile(
                            zoneConnectorsFilePath,
                            Path.Combine(AgentSettings.CacheDirectory, FileNames.Connectors));
                    }
                }
                else
                {
                    // On a tenant change the connectors are replaced and cached before the
                    // hierarchy, so both in-memory values and both cache files move to the new
                    // tenant within the same lock.
                    Log.Verbose("Zone tenant has changed from {0} to {1}",
                        oldTenant == null ? "<none>" : oldTenant.Id,
                        newTenant == null ? "<none>" : newTenant.Id);
                    Log.Verbose("Switching in new zone connectors");

                    // Switch over to our new data immediately
                    m_connectorsData.Connectors = zoneConnectors;

                    // Cache the new zone connectors
                    ReplaceFile(
                        zoneConnectorsFilePath,
                        Path.Combine(AgentSettings.CacheDirectory, FileNames.Connectors));

                    // Switch over to our new data immediately
                    m_zoneHierarchy = zoneHierarchy;

                    // Cache the new zone hierarchy
                    ReplaceFile(
                        zoneHierarchyFilePath,
                        Path.Combine(AgentSettings.CacheDirectory, FileNames.ZoneHierarchy));
                }
            }
        }

        /// <summary>
        /// Caller must hold m_zoneMutex. Each argument is applied independently: a null list leaves
        /// the current data and its cache file untouched, so a caller can update just one of the
        /// three.
        /// </summary>
        private void SetZoneManagedLocalAccounts(
            List<ZoneLocalAccounts> zoneLocalAccounts,
            List<ZoneLocalUser> managedLocalUsers,
            List<ZoneLocalGroup> managedLocalGroups,
            string zoneLocalAccountsFilePath,
            string managedLocalUsersFilePath,
            string managedLocalGroupsFilePath)
        {
            // The in-memory value is switched before the file copy, so if ReplaceFile throws,
            // memory already holds the new data while the cache may still hold the old.
            if (zoneLocalAccounts != null)
            {
                Log.Verbose("Switching in new zone local accounts");

                m_zoneLocalAccounts = zoneLocalAccounts;

                // Cache the new zone local accounts
                ReplaceFile(
                    zoneLocalAccountsFilePath,
                    Path.Combine(AgentSettings.CacheDirectory, FileNames.ZoneLocalAccounts));
            }
            if (managedLocalUsers != null)
            {
                Log.Verbose("Switching in new managed local users");

                m_managedLocalUsers = managedLocalUsers;

                // Cache the new managed local users
                ReplaceFile(
                    managedLocalUsersFilePath,
                    Path.Combine(AgentSettings.CacheDirectory, FileNames.ManagedLocalUsers));
            }
            if (managedLocalGroups != null)
            {
                Log.Verbose("Switching in new managed local groups");

                m_managedLocalGroups = managedLocalGroups;

                // Cache the new managed local groups
                ReplaceFile(
                    managedLocalGroupsFilePath,
                    Path.Combine(AgentSettings.CacheDirectory, FileNames.ManagedLocalGroups));
            }
        }

        /// <see cref="IRoleProvider.SetZoneManagedLocalAccounts"/>
        public void SetZoneManagedLocalAccounts(
            List<Zone> zoneHierarchy,
            List<ZoneLocalAccounts> zoneLocalAccounts,
            List<ZoneLocalUser> managedLocalUsers,
            List<ZoneLocalGroup> managedLocalGroups,
            string zoneHierarchyFilePath,
            string zoneLocalAccountsFilePath,
            string managedLocalUsersFilePath,
            string managedLocalGroupsFilePath)
        {
            lock (m_zoneMutex)
            {
                // Local account data is applied on both branches; a changed hierarchy additionally
                // replaces and caches the hierarchy first, so the accounts are taken alongside the
                // hierarchy they belong to.
                if (Zone.IsZoneHierarchyEqual(zoneHierarchy, m_zoneHierarchy))
                {
                    SetZoneManagedLocalAccounts(
                        zoneLocalAccounts, managedLocalUsers, managedLocalGroups,
                        zoneLocalAccountsFilePath, managedLocalUsersFilePath, managedLocalGroupsFilePath);
                }
                else
                {
                    Log.Verbose("Zone hierarchy has changed from {0} to {1}",
                        m_zoneHierarchy == null ? "<none>" : m_zoneHierarchy.Select(zone => zone.ZoneHandle).ToArray().ListToString(),
                        zoneHierarchy == null ? "<none>" : zoneHierarchy.Select(zone => zone.ZoneHandle).ToArray().ListToString());

                    // Switch over to our new data immediately
                    m_zoneHierarchy = zoneHierarchy;

                    // Cache the new zone hierarchy
                    ReplaceFile(
                        zoneHierarchyFilePath,
                        Path.Combine(AgentSettings.CacheDirectory, FileNames.ZoneHierarchy));

                    // Have to re-calculate local accounts, managed local users/groups according to current machine
                    SetZoneManagedLocalAccounts(
                        zoneLocalAccounts, managedLocalUsers, managedLocalGroups,
                        zoneLocalAccountsFilePath, managedLocalUsersFilePath, managedLocalGroupsFilePath);
                }
            }
        }

        /// <see cref="IRoleProvider.HasZoneData"/>
        public bool HasZoneData
        {
            get
            {
                lock (m_zoneMutex)
                {
                    // Only the role assignments decide this; a hierarchy, connectors or local
                    // accounts alone do not count as zone data.
                    return m_localRoleAssignments != null;
                }
            }
        }

        /// <see cref="IRoleProvider.VerifyUserRoles"/>
        public void VerifyUserRoles(SecurityIdentifier userSid, RoleReference localRoleReference, IEnumerable<RoleReference> networkRoleReferences, bool isAuditingAvailable)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");

            Log.Verbose("Verifying that {0} is a member of local role='{1}', and network roles={2}",
                userSid,
                localRoleReference == null ? "<none>" : localRoleReference.ToString(),
                networkRoleReferences == null ? "<none>" : new List<RoleReference>(networkRoleReferences).ListToString());

            // Argument checks and the log call run before the disposed check, so a null SID throws
            // ArgumentNullException even after disposal.
            ThrowIfDisposed();

            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments;

            lock (m_zoneMutex)
            {
                // The reference is copied under the lock and then used without it; setters replace
                // the dictionary instead of changing it, so one call sees a single consistent set.
                roleAssignments = m_localRoleAssignments;
            }

            // Verify local user is member of specified role
            if (localRoleReference != null)
                VerifyLocalUserRoles(roleAssignments, userSid, new[] { localRoleReference }, isAuditingAvailable);

            // Get network roles, and verify that the user is a member
            // NOTE: networkRoleReferences may also be an empty list, which means check and audit
            // that user is not a in any network roles.
            if (networkRoleReferences != null)
                VerifyNetworkUserRoles(roleAssignments, userSid, networkRoleReferences, isAuditingAvailable);
        }

        /// <see cref="IRoleProvider.FilterUserRoles"/>
        public IEnumerable<RoleReference> FilterUserRoles(SecurityIdentifier userSid, IEnumerable<RoleReference> roleReferences)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");

            ThrowIfDisposed();

            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments;

            lock (m_zoneMutex)
            {
                roleAssignments = m_localRoleAssignments;
            }

            var filteredRoles = new List<RoleReference>();
            if (roleReferences != null)
            {
                // Ignore group validation and account type/status check here, because
                // we only support single identity in console login case.
                var userSids = GetUserSids(userSid, AgentSettings.CacheExpiration, true);
                // The three true flags make this lookup skip group validation and account type or
                // status checks, as the comment above says for the single-identity console case.
                var userRoles = GetActiveLocalUserRoles(roleAssignments, userSids, true, true, true);

                // A V2 role name carries a zone name that differs from its zone DN,
                // in this case, V1 network user can access the output of V2 roles, so
                // need to do name mapping if found the role is version 1.
                foreach (var roleReference in roleReferences)
                {
                    // An exact match is returned as the caller passed it, keeping the caller's
                    // naming.
                    if (userRoles.ContainsKey(roleReference))
                    {
                        // No need to map name because the roleReference is already the original name in the input.
                        filteredRoles.Add(roleReference);
                        continue;
                    }

                    // If the role is a version 2 role, stop here because any version 2 role
                    // should be exactly matched and return by above filtering, otherwise
                    // need to consider if it is version 1 case, and map name if matched. 
                    bool clientIsVersion1 = string.Equals(roleReference.ZoneName, roleReference.ZoneDn, StringComparison.OrdinalIgnoreCase);
                    // A role is treated as version 1 when its zone name equals its zone DN,
                    // ignoring case. The server side counts as version 1 if any of the user's
                    // roles is, so a mix of versions on the server is read as version 1.
                    bool serverIsVersion1 = userRoles.Keys.Any(r => string.Equals(r.ZoneName, r.ZoneDn, StringComparison.OrdinalIgnoreCase));
                    // Mapping happens only when client and server versions differ; with the same
                    // version a role that missed the exact match is dropped. The mapped role is
                    // returned in the server's form, not the caller's.
                    if (clientIsVersion1 != serverIsVersion1)
                    {
                        // The input roleReferences is in V1 and the server side role name is a V2
                        // case, we do mapping
                        Log.Warning("Different version of role names found in client and server: " +
                            $"ClientIsVersion1={clientIsVersion1}, ServerIsVersion1={serverIsVersion1}");
                        // The match uses role name and zone name only, ignoring case; the first
                        // such role wins when several share them.
                        var role = userRoles.Keys.FirstOrDefault(r => string.Equals(r.RoleName, roleReference.RoleName, StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(r.ZoneName, roleReference.ZoneName, StringComparison.OrdinalIgnoreCase));
                        if (role != null)
                            filteredRoles.Add(role);
                    }
                }
            }

            // Returns an empty list, never null, when roleReferences is null or nothing matches.
            return filteredRoles;
        }

        /// <see cref="IRoleProvider.GetApplicationRoles"/>
        public void GetApplicationRoles(
            SecurityIdentifier userSid,
            string application,
            string arguments,
            bool isAuditingAvailable,
            out IEnumerable<RoleDefinition> applicationRolesOut,
            out IEnumerable<RoleDefinition> networkRolesOut)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");

            // The application is validated before the disposed check, so an invalid application
            // fails the same way on a disposed provider.
            VerifyApplication(application);
            ThrowIfDisposed();

            Log.Verbose("Getting app roles for {0}, application '{1}'", userSid, application);

            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments;

            lock (m_zoneMutex)
            {
                roleAssignments = m_localRoleAssignments;
            }

            // Build up the app roles.

            List<RoleDefinition> appRoles = new List<RoleDefinition>();
            List<RoleDefinition> networkRoles = new List<RoleDefinition>();

            // Get local app roles
            var userSids = GetUserSids(userSid, AgentSettings.CacheExpiration, true);
            var localAppRoles = GetActiveLocalUserRoles(roleAssignments, userSids, isAuditingAvailable, true, true);
            // Split application and arguments
            string appFullName;
            string appArguments;
            // The command is split once here and both the raw and the split forms go to the
            // matching step, so a role can match either the full command line or the associated
            // executable and its arguments.
            ApplicationHelper.GetAssociateCommand(application, arguments, out appFullName, out appArguments);
            // Get the roles that match app name and arguments and contain a matched right 
            foreach (var role in GetMatchingRoles(localAppRoles.Values, application, arguments, appFullName, appArguments))
            {
                appRoles.Add(role);
            }

            // Get network app roles
            if (!Account.IsSidLocalAccount(userSid))
                foreach (var role in GetActiveNetworkUserRoles(roleAssignments, userSid, isAuditingAvailable, true, true).Values.Where(r => null != GetBestNetworkRightInRole(r)))
                {
                    networkRoles.Add(role);
                }

            applicationRolesOut = appRoles;
            networkRolesOut = networkRoles;
        }

        /// <see cref="IRoleProvider.GetDesktopRoles"/>
        public void GetDesktopRoles(SecurityIdentifier userSid, bool isAuditingAvailable,
            out IEnumerable<RoleDefinition> desktopRolesOut,
            out IEnumerable<RoleDefinition> networkRolesOut)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");

            ThrowIfDisposed();

            Log.Verbose("Getting desktop roles for {0}", userSid);

            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments;

            lock (m_zoneMutex)
            {
                roleAssignments = m_localRoleAssignments;
            }

            // Build up the desktop roles.

            List<RoleDefinition> desktopRoles = new List<RoleDefinition>();
            List<RoleDefinition> networkRoles = new List<RoleDefinition>();

            // Get local desktop roles
            var userSids = GetUserSids(userSid, AgentSettings.CacheExpiration, true);
            // Despite the name, this holds all active local roles; the loop keeps only those with
            // a usable desktop right.
            var localAppRoles = GetActiveLocalUserRoles(roleAssignments, userSids, isAuditingAvailable, true, true);
            foreach (var role in localAppRoles.Values)
            {
                // Filter out roles that don't have a right that is usable in a desktop
                DesktopRight right = GetBestDesktopRightInRole(role);
                if (right != null)
                    desktopRoles.Add(role);
            }

            // Get network app roles
            if (!Account.IsSidLocalAccount(userSid))
                foreach (RoleDefinition role in GetActiveNetworkUserRoles(roleAssignments, userSid, isAuditingAvailable, true, true).Values.Where(r => null != GetBestNetworkRightInRole(r)))
                {
                    networkRoles.Add(role);
                }

            desktopRolesOut = desktopRoles;
            networkRolesOut = networkRoles;
        }

        /// <see cref="IRoleProvider.GetBestMatchingRightInRole"/>
        public Right GetBestMatchingRightInRole(RoleReference roleReference, string application, string arguments, out bool needVerifyCert)
        {
            VerifyApplication(application);
            ThrowIfDisposed();

            Right result = null;
            needVerifyCert = false;
            if (roleReference != null)
            {
                RoleDefinition roleDefinition = GetRoleDefinition(roleReference);

                if (roleDefinition == null)
                {
                    // An unknown role reference is an error, not a null result; only a null
                    // roleReference returns null.
                    throw new Exception(SafeFormat.Format("No role definition can be found for the role: {0}", roleReference));
                }
                // Split application and arguments
                string appFullName;
                string appArguments;
                ApplicationHelper.GetAssociateCommand(application, arguments, out appFullName, out appArguments);
                IList<FilterDefinition> filterDefinitions;
                result = GetBestApplicationRightInRole(roleDefinition, application, arguments, appFullName, appArguments, out filterDefinitions);
                if (result == null)
                {
                    throw new Exception(SafeFormat.Format("No matching right can be found in role: {0}", roleReference));
                }
                // A certificate check is needed when any filter that matched carries a publisher;
                // the first one found is enough.
                if (filterDefinitions != null && filterDefinitions.Count > 0)
                {
                    foreach (var filterDefinition in filterDefinitions)
                    {
                        if (!string.IsNullOrEmpty(filterDefinition.Publisher))
                        {
                            needVerifyCert = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <see cref="IRoleProvider.IsAuthenticationRequiredForDesktop"/>
        public AuthenticationType IsAuthenticationRequiredForDesktop(RoleReference localRoleReference, IEnumerable<RoleReference> networkRoleReferences)
        {
            ThrowIfDisposed();

            AuthenticationType authRequired = AuthenticationType.None;

            // Process the local role if present.
            if (localRoleReference != null)
            {
                // Find the local role definition
                RoleDefinition roleDefinition = GetRoleDefinition(localRoleReference);

                if (roleDefinition == null)
                {
                    throw new Exception(SafeFormat.Format("No role definition found for the role: {0}", localRoleReference));
                }

                // Find the best right granted to the desktop agent in the role.
                DesktopRight bestRight = GetBestDesktopRightInRole(roleDefinition);

                if (bestRight == null)
                {
                    throw new Exception(SafeFormat.Format("No desktop right found for the role: {0}", localRoleReference));
                }

                // The local role's requirement is the starting value, and network roles'
                // requirements are OR-ed onto it, so the result asks for every authentication any
                // selected role needs. For example, a flag from the local role and a different
                // flag from one network role both end up set.
                authRequired = bestRight.AuthRequired;
            }

            // Process the network role(s) if present.
            if (networkRoleReferences != null)
            {
                // An empty list adds nothing and leaves the local requirement as it is; any
                // unknown role or a role with no network right aborts the whole call with an
                // exception.
                foreach (var networkRoleReference in networkRoleReferences)
                {
                    // Find the network role definition
                    RoleDefinition roleDefinition = GetRoleDefinition(networkRoleReference);

                    if (roleDefinition == null)
                    {
                        throw new Exception(SafeFormat.Format("No role definition found for the role: {0}", networkRoleReference));
                    }

                    // Find the best network right in the role.
                    NetworkRight bestRight = GetBestNetworkRightInRole(roleDefinition);

                    if (bestRight == null)
                    {
                        throw new Exception(SafeFormat.Format("No network right found for the role: {0}", roleDefinition));
                    }

                    authRequired |= bestRight.AuthRequired;
                }
            }
            return authRequired;
        }

        /// <see cref="IRoleProvider.IsAuthenticationRequiredForApplication"/>
        public AuthenticationType IsAuthenticationRequiredForApplication(
            string application, string arguments,
            IEnumerable<RoleReference> networkRoleReferences,
            Right bestAppRight)
        {
            VerifyApplication(application);
            ThrowIfDisposed();

            // With no app right and no network roles the result stays None.
            AuthenticationType authRequired = AuthenticationType.None;

            // Process the local role if present.
            if (bestAppRight != null)
            {
                // Find the best right granted to the app agent in the role.
                authRequired = bestAppRight.AuthRequired;
            }

            // Process the network role(s) if present.
            if (networkRoleReferences != null)
            {
                foreach (var networkRoleReference in networkRoleReferences)
                {
                    // Find the network role definition
                    RoleDefinition roleDefinition = GetRoleDefinition(networkRoleReference);

                    if (roleDefinition == null)
                    {
                        throw new Exception(SafeFormat.Format("No role definition found for the role: {0}", networkRoleReference));
                    }

                    // Find the best network right in the role.
                    NetworkRight bestRight = GetBestNetworkRightInRole(roleDefinition);

                    if (bestRight == null)
                    {
                        throw new Exception(SafeFormat.Format("No network right found for the role: {0}", roleDefinition));
                    }

                    // As with desktops, network requirements are OR-ed onto the application
                    // right's requirement, never replacing it.
                    authRequired |= bestRight.AuthRequired;
                }
            }

            return authRequired;
        }
        #endregion
    }
}
