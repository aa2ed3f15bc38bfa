/*
 * Builds Windows access-token data for desktop and service logons, lists the accounts that hold
 * rescue or logon rights, and maintains the provider's in-memory and on-disk caches. Most public
 * methods first read the zone hierarchy and local role assignments together under m_zoneMutex,
 * then work on those references without holding the lock. Role definitions, rights and account
 * names are resolved through the provider's caches. The token paths check that the user holds each
 * requested role before choosing a right and passing it to CreateAccessTokenInfo. The refresh
 * methods keep going past per-user failures and return the SIDs that failed with S4uException,
 * while FlushCache empties the caches and reloads local and connector data from scratch.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Session.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Provides access to agent role data, cached in memory and backed by a centralized store.
    /// </summary>
    public partial class MemoryRoleProvider : IRoleProvider, IDisposable
    {
        /// <summary>
        /// Builds token info for a desktop in one of two ways: from the best desktop right of a
        /// given role, or, when roleReference is null, from a user-self elevated account with no
        /// extra groups. The audit flag comes from the desktop role and any network roles, and
        /// group policy can override it. The elevatedAccount and shouldAuditOut outputs are set
        /// before CreateAccessTokenInfo runs, so if that call throws the caller gets no usable
        /// result anyway.
        /// </summary>
        public void GetDesktopAccessTokenInfo(
            int? sessionId,
            SecurityIdentifier userSid,
            RoleReference roleReference,
            IEnumerable<RoleReference> networkRoleReferences,
            bool isAuditingAvailable,
            out AccessTokenInfo accessTokenInfo,
            out List<SidAndAttributes> groups,
            out ElevatedAccount elevatedAccount,
            out bool shouldAuditOut)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");

            ThrowIfDisposed();

            List<Zone> zoneHierarchy;
            Dictionary<SerializableSid, RoleAssignmentList> localRoleAssignments;
            // Both fields are read inside one lock so the pair comes from the same refresh. Later
            // verification uses these local copies, so a concurrent refresh cannot swap the
            // assignment set partway through this call.
            lock (m_zoneMutex)
            {
                zoneHierarchy = m_zoneHierarchy;
                localRoleAssignments = m_localRoleAssignments;
            }

            bool roleIsAudited = false;
            DesktopRight desktopRight = null;

            // Verification runs before the role definition is loaded, so a user without the role
            // fails there rather than at GetRoleDefinition. A role whose definition yields no
            // desktop right throws even though the user holds it. The role counts as audited when
            // either AuditRequested or AuditRequired is set.
            if (roleReference != null)
            {
                // verify user has role
                VerifyLocalUserRoles(localRoleAssignments, userSid, new[] { roleReference }, isAuditingAvailable);

                Log.Verbose("Getting access token for {0} to create a desktop with role '{1}'", userSid, roleReference);

                RoleDefinition roleDefinition = GetRoleDefinition(roleReference);
                desktopRight = GetBestDesktopRightInRole(roleDefinition);
                if (desktopRight == null)
                    throw new Exception(SafeFormat.Format("Role {0} doesn't permit desktop creation", roleReference));
                roleIsAudited = roleDefinition.AuditRequested || roleDefinition.AuditRequired;
            }
            else
            {
                //User specified no role, default to user-self
                desktopRight = new DesktopRight
                {
                    ElevatedAccount = new ElevatedSelfAccount
                    {
                        AdditionalGroupList = new List<SerializableSid>()
                    }
                };
                roleIsAudited = false;
            }

            // Network roles are verified even when no desktop role was given. Their definitions
            // are read only while the audit flag is still false, and the loop stops at the first
            // audited role. For roles A (no audit), B (AuditRequired) and C, only A and B are
            // loaded.
            if (networkRoleReferences != null)
            {
                // verify user has role
                VerifyNetworkUserRoles(localRoleAssignments, userSid, networkRoleReferences, isAuditingAvailable);

                if (!roleIsAudited)
                {
                    foreach (RoleReference roleReference1 in networkRoleReferences)
                    {
                        RoleDefinition roleDefinition = GetRoleDefinition(roleReference1);
                        roleIsAudited |= roleDefinition.AuditRequested || roleDefinition.AuditRequired;
                        if (roleIsAudited)
                        {
                            break;
                        }
                    }
                }
            }

            elevatedAccount = desktopRight.ElevatedAccount;
            shouldAuditOut = roleIsAudited;

            // Group policy has the last word only when GetGpAuditInfo reports hasPermission. Its
            // audit value then replaces the role-based result in either direction: a role marked
            // audited with policy audit false yields shouldAuditOut false. Without a session id
            // the role-based result stands.
            if (sessionId != null)
            {
                bool out_hasPermission;
                bool out_audit;
                ServerAudit.GetGpAuditInfo((int)sessionId, out out_hasPermission, out out_audit);
                if (out_hasPermission)
                {
                    shouldAuditOut = out_audit;
                }
            }

            // fill in token info
            CreateAccessTokenInfo(userSid, desktopRight, out accessTokenInfo, out groups);
        }

        /// <summary>
        /// Picks one network right across all the given roles and returns it with the role it came
        /// from. Every role is verified first, with auditing always reported as available. The
        /// audit flag is the OR of every role's flags, not only those of the role that supplied the
        /// chosen right.
        /// </summary>
        public void GetServiceAccessTokenInfo(
            SecurityIdentifier userSid,
            IEnumerable<RoleReference> roleReferences,
            out RoleReference networkRoleReferenceOut,
            out AccessTokenInfo accessTokenInfo,
            out List<SidAndAttributes> groups,
            out ElevatedAccount elevatedAccount,
            out bool shouldAuditOut)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");
            if (roleReferences == null)
                throw new ArgumentNullException("roleReferences");

            ThrowIfDisposed();

            Log.Verbose("Getting service access token for {0} with roles {1}", userSid, new List<RoleReference>(roleReferences).ListToString());

            List<Zone> zoneHierarchy;
            Dictionary<SerializableSid, RoleAssignmentList> localRoleAssignments;
            lock (m_zoneMutex)
            {
                zoneHierarchy = m_zoneHierarchy;
                localRoleAssignments = m_localRoleAssignments;
            }

            // verify user has role
            VerifyLocalUserRoles(localRoleAssignments, userSid, roleReferences, true);

            NetworkRight networkRight = null;
            RoleReference networkRoleReference = null;
            bool isAudited = false;
            // Lower Priority values win, and the strict less-than keeps the first right found on a
            // tie. With role A holding network rights of priority 5 and 3, and role B one of
            // priority 3, A's priority-3 right is chosen. A right with priority int.MaxValue can
            // never be chosen.
            int foundPriority = int.MaxValue;

            foreach (RoleReference roleReference in roleReferences)
            {
                RoleDefinition roleDefinition = GetRoleDefinition(roleReference);

                isAudited |= roleDefinition.AuditRequested || roleDefinition.AuditRequired;

                foreach (Right right in GetRights(roleDefinition))
                {
                    if ((right is NetworkRight) && (right.Priority < foundPriority))
                    {
                        foundPriority = right.Priority;
                        networkRight = (NetworkRight)right;
                        networkRoleReference = roleReference;
                    }
                }
            }
            // This throws when no role carries any NetworkRight, even if every role passed
            // verification.
            if (networkRight == null)
                throw new Exception("None of the specified roles permit remote access to this machine");

            networkRoleReferenceOut = networkRoleReference;
            shouldAuditOut = isAudited;

            // fill in token info
            CreateAccessTokenInfo(userSid, networkRight, out accessTokenInfo, out groups);
            elevatedAccount = networkRight.ElevatedAccount;
        }

        /// <summary>
        /// Walks every local role assignment, keeps those in scope and active, and collects SIDs
        /// from roles whose definition sets RescueRight. Each assignment is handled in its own try
        /// block, so a failing lookup is logged and the walk moves on. The two fixed SIDs and
        /// non-local groups are added as they stand, while local groups are expanded to their
        /// members.
        /// </summary>
        public IEnumerable<string> GetRescueUserSids()
        {
            ThrowIfDisposed();

            Log.Verbose("Getting rescue user sids");

            List<Zone> zoneHierarchy;
            Dictionary<SerializableSid, RoleAssignmentList> localRoleAssignments;
            lock (m_zoneMutex)
            {
                zoneHierarchy = m_zoneHierarchy;
                localRoleAssignments = m_localRoleAssignments;
            }

            List<SecurityIdentifier> rescueUserSids = new List<SecurityIdentifier>();

            foreach (RoleAssignmentList roleAssignments in localRoleAssignments.Values)
            {
                foreach (RoleAssignment roleAssignment in roleAssignments)
                {
                    try
                    {
                        Log.Verbose("Found assignment {0}", roleAssignment);

                        // filter to those assignments that are currently valid and in scope
                        if (!IsAssignmentInScope(zoneHierarchy, roleAssignment))
                            continue;
                        if (!IsAssignmentActive(roleAssignment, true))
                            continue;

                        // retrieve the role definition
                        RoleDefinition roleDefinition = GetRoleDefinition(roleAssignment.RoleHandle, AgentSettings.CacheExpiration, true);

                        if (roleDefinition.RescueRight)
                        {
                            // The two literal SIDs are compared before any group checks, so they
                            // are added directly even when the assignment marks them as a group or
                            // as local.
                            if (roleAssignment.Sid.Value.Equals(new SecurityIdentifier("S-1-5-37-38")) ||
                                roleAssignment.Sid.Value.Equals(new SecurityIdentifier("S-1-5-37-37")))
                            {
                                rescueUserSids.Add(roleAssignment.Sid.Value);
                            }
                            else
                            {
                                if (roleAssignment.SidIsGroup)
                                {
                                    if (roleAssignment.SidIsLocal)
                                    {
                                        // Expanded all members in local group
                                        SamName localGroup = LookupAccountSid(roleAssignment.Sid.Value);
                                        try
                                        {
                                            // A null server name is passed for the local machine,
                                            // and the member SIDs come from the keys of the
                                            // returned map. Only ZalmevikException is caught here,
                                            // so that one group is skipped. LookupAccountSid runs
                                            // outside this inner try, so a lookup failure falls to
                                            // the outer handler instead.
                                            var members = NetManagement.InternalGetLocalGroupMembers(null, localGroup.User);
                                            foreach (var member in members.Keys)
                                            {
                                                rescueUserSids.Add(member);
                                            }
                                        }
                                        catch (ZalmevikException e)
                                        {
                                            Log.Verbose("Failed to get members for local group {0} : {1}", localGroup, e);
                                        }
                                    }
                                    else
                                    {
                                        rescueUserSids.Add(roleAssignment.Sid.Value);
                                    }
                                }
                                else 
                                {
                                    rescueUserSids.Add(roleAssignment.Sid.Value);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Problem checking role assignment {0} for rescue rights: {1}", roleAssignment, e);
                    }
                }
            }

            // return just the unique SIDs
            return
                (from p in rescueUserSids
                where p != null
                select p.Value into sid
                select sid).Distinct();
        }

        /// <summary>
        /// Uses the same walk and filters as GetRescueUserSids, but keeps roles whose
        /// PermittedLogonTypes shares any flag bit with logonType. Results are keyed by SID, so the
        /// first assignment that reaches a SID decides its entry and later ones are skipped. The
        /// fields set depend on the branch: the fixed SIDs get DN and a type from SidIsGroup but no
        /// SamName, local group members get SamName and type Unknown but no DN, and non-local
        /// groups and users get both SamName and DN.
        /// </summary>
        public IEnumerable<DirectAuthorize.Common.WindowsLogonAccount> GetLogonUsers(LogonType logonType)
        {
            ThrowIfDisposed();

            Log.Verbose("Getting console logon user sids");

            List<Zone> zoneHierarchy;
            Dictionary<SerializableSid, RoleAssignmentList> localRoleAssignments;
            lock (m_zoneMutex)
            {
                zoneHierarchy = m_zoneHierarchy;
                localRoleAssignments = m_localRoleAssignments;
            }

            // store the found users keyed by SID
            Dictionary<SecurityIdentifier, DirectAuthorize.Common.WindowsLogonAccount> logonUsers = new Dictionary<SecurityIdentifier, DirectAuthorize.Common.WindowsLogonAccount>();

            foreach (RoleAssignmentList roleAssignments in localRoleAssignments.Values)
            {
                foreach (RoleAssignment roleAssignment in roleAssignments)
                {
                    try
                    {
                        Log.Verbose("Found assignment {0}", roleAssignment);

                        // filter to those assignments that are currently valid and in scope
                        if (!IsAssignmentInScope(zoneHierarchy, roleAssignment))
                            continue;
                        if (!IsAssignmentActive(roleAssignment, true))
                            continue;

                        // retrieve the role definition
                        RoleDefinition roleDefinition = GetRoleDefinition(roleAssignment.RoleHandle, AgentSettings.CacheExpiration, true);

                        if ((roleDefinition.PermittedLogonTypes & logonType) != 0)
                        {
                            if (roleAssignment.Sid.Value.Equals(new SecurityIdentifier("S-1-5-37-38")) ||
                                roleAssignment.Sid.Value.Equals(new SecurityIdentifier("S-1-5-37-37")))
                            {
                                if (!logonUsers.ContainsKey(roleAssignment.Sid.Value))
                                {
                                    logonUsers.Add(roleAssignment.Sid.Value, new DirectAuthorize.Common.WindowsLogonAccount
                                    {
                                        DN = roleAssignment.AssigneeHandle,
                                        Sid = roleAssignment.Sid.Value,
                                        Type = roleAssignment.SidIsGroup ? DirectAuthorize.Common.AccountType.Group : DirectAuthorize.Common.AccountType.User
                                    });
                                }
                            }
                            else
                            {
                                if (roleAssignment.SidIsGroup)
                                {
                                    if (roleAssignment.SidIsLocal)
                                    {
                                        // Expanded all members in local group
                                        SamName localGroup = LookupAccountSid(roleAssignment.Sid.Value);
                                        try
                                        {
                                            var members = NetManagement.InternalGetLocalGroupMembers(null, localGroup.User);
                                            foreach (var member in members.Keys)
                                            {
                                                if (!logonUsers.ContainsKey(member))
                                                {
                                                    logonUsers.Add(member, new DirectAuthorize.Common.WindowsLogonAccount
                                                    {
                                                        SamName = LookupAccountSid(member),
                                                        Sid = member,
                                                        Type = DirectAuthorize.Common.AccountType.Unknown
                                                    });
                                                }
                                            }
                                        }
                                        catch (ZalmevikException e)
                                        {
                                            Log.Verbose("Failed to get members for local group {0} : {1}", localGroup, e);
                                        }
                                    }
                                    else
                                    {
                                        if (!logonUsers.ContainsKey(roleAssignment.Sid.Value))
                                        {
                                            logonUsers.Add(roleAssignment.Sid.Value, new DirectAuthorize.Common.WindowsLogonAccount
                                            {
                                                SamName = LookupAccountSid(roleAssignment.Sid.Value),
                                                DN = roleAssignment.AssigneeHandle,
                                                Sid = roleAssignment.Sid.Value,
                                                Type = DirectAuthorize.Common.AccountType.Group
                                            });
                                        }
                                    }
                                }
                                else
                                {
                                    if (!logonUsers.ContainsKey(roleAssignment.Sid.Value))
                                    {
                                        logonUsers.Add(roleAssignment.Sid.Value, new DirectAuthorize.Common.WindowsLogonAccount
                                        {
                                            SamName = LookupAccountSid(roleAssignment.Sid.Value),
                                            DN = roleAssignment.AssigneeHandle,
                                            Sid = roleAssignment.Sid.Value,
                                            Type = DirectAuthorize.Common.AccountType.User
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Problem checking role assignment {0} for rescue rights: {1}", roleAssignment, e);
                    }
                }
            }

            // The dictionary's Values collection is returned as it is, with no copy made.
            return logonUsers.Values;
        }

        /// <summary>
        /// Passes maximumAge to RefreshLocalInfoInternal; FlushCache calls that same method with
        /// TimeSpan.Zero.
        /// </summary>
        public void RefreshLocalInfo(TimeSpan maximumAge)
        {
            ThrowIfDisposed();
            RefreshLocalInfoInternal(maximumAge);
        }

        public void RefreshComputerInfo()
        {
            ThrowIfDisposed();
            LoadComputerInfo();
        }

        /// <summary>
        /// A refresh is skipped in two cases: no tenant URL is configured and there are no
        /// connectors, or the configured URL matches the first connector's tenant. The URL is
        /// parsed as a Uri so the comparison uses its canonical string form, and a value that
        /// cannot be parsed throws UriFormatException. A configured URL with no connectors, or
        /// connectors with an empty URL, both lead to RefreshCloudInfo.
        /// </summary>
        public void CheckAndRefreshCloudInfo()
        {
            string tenantUrl = AgentSettings.ConfiguredTenantUrl;
            List<Connector> connectors = m_connectorsData.Connectors;

            if (!(string.IsNullOrWhiteSpace(tenantUrl) && (connectors == null || connectors.Count == 0)))
            {
                if (!string.IsNullOrWhiteSpace(tenantUrl) && connectors != null && connectors.FirstOrDefault() != null)
                {
                    Uri url = new Uri(tenantUrl);
                    if (url.ToString().Equals(connectors.FirstOrDefault().Tenant.ToString()))
                    {
                        return;
                    }
                }
                Tenant currentTenant = m_connectorsData.Tenant;
                Log.Verbose(
                    "Refresh Cloud Info since tenant changed from {0} to {1}",
                    currentTenant != null ? currentTenant.Id : "<none>",
                    tenantUrl);
                RefreshCloudInfo();
            }
        }

        public void RefreshCloudInfo()
        {
            ThrowIfDisposed();
            RefreshConnectorsInternal();
        }

        /// <summary>
        /// Re-fetches token info for each SID with the given maximum age and passes false as the
        /// third argument. A failure for one SID is logged and does not stop the loop. Only
        /// S4uException adds the SID to the returned list, and the sequence is enumerated twice,
        /// once for the log and once for the loop.
        /// </summary>
        public IEnumerable<SecurityIdentifier> RefreshAccessTokenInfo(IEnumerable<SecurityIdentifier> userSids, TimeSpan maximumAge)
        {
            if (userSids == null)
                throw new ArgumentNullException("userSids");

            ThrowIfDisposed();

            Log.Verbose("Refreshing AccessTokenInfo for {0}", new List<SecurityIdentifier>(userSids).ListToString());

            // add any users that could not be contacted for assignment info
            List<SecurityIdentifier> excludedSids = new List<SecurityIdentifier>();

            foreach (SecurityIdentifier userSid in userSids)
            {
                try
                {
                    GetAccessTokenInfo(userSid, maximumAge, false);
                }
                catch (Exception e)
                {
                    if (e is S4uException)
                    {
                        excludedSids.Add(userSid);
                    }
                    Log.Verbose("Skipping refresh of access token for {0}: {1}", userSid, e);
                }
            }

            return excludedSids;
        }

        /// <summary>
        /// Refreshes in four steps, each driven by the one before: fetch each user's assignments,
        /// work out which role handles matter, reload those role definitions, then reload the
        /// rights that are needed. Users whose assignments fail with S4uException are returned, and
        /// every other failure is only logged.
        /// </summary>
        public IEnumerable<SecurityIdentifier> RefreshCache(IEnumerable<SecurityIdentifier> userSids, TimeSpan maximumAge)
        {
            if (userSids == null)
                throw new ArgumentNullException("userSids");

            ThrowIfDisposed();

            Log.Verbose("Refreshing authorization info for {0}", new List<SecurityIdentifier>(userSids).ListToString());

            //
            // Get a snapshot of the current state of things
            //
            List<Zone> zoneHierarchy;
            Dictionary<SerializableSid, RoleAssignmentList> localRoleAssignments;
            lock (m_zoneMutex)
            {
                zoneHierarchy = m_zoneHierarchy;
                localRoleAssignments = m_localRoleAssignments;
            }

            //
            // Get a list of all the roles and rights that might be cached.
            // Completely ignore role assignments that are not in scope.
            //
            Dictionary<string, bool> cachedRoleFlags = new Dictionary<string, bool>();

            // add any users that could not be contacted for refresh
            List<SecurityIdentifier> excludedSids = new List<SecurityIdentifier>();

            foreach (SecurityIdentifier userSid in userSids)
            {
                RoleAssignmentList roleAssignments;
                try
                {
                    roleAssignments = GetRoleAssignments(localRoleAssignments, userSid, maximumAge, false);
                }
                catch (Exception e)
                {
                    if (e is S4uException)
                    {
                        excludedSids.Add(userSid);
                    }
                    Log.Verbose("Skipping refresh of assignments for {0}: {1}", userSid, e);
                    continue;
                }

                foreach (RoleAssignment roleAssignment in roleAssignments)
                {
                    try
                    {
                        // See if this assignment is in scope
                        bool isInScope = IsAssignmentInScope(zoneHierarchy, roleAssignment);

                        //
                        // If the role is already there because it's in the local zone, the in-scope flag
                        // will always be true, so don't override it.
                        //
                        if (cachedRoleFlags.ContainsKey(roleAssignment.RoleHandle))
                        {
                            // An in-scope result can only raise the flag and never lower it. If
                            // role R is out of scope for user1 but in scope for user2, it ends up
                            // true whichever user comes first.
                            if (isInScope)
                                cachedRoleFlags[roleAssignment.RoleHandle] = true;
                        }
                        else
                        {
                            cachedRoleFlags[roleAssignment.RoleHandle] = isInScope;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Problem caching role assignment {0}: {1}", roleAssignment, e);
                    }
                }
            }

            // And also add the local roles (which are always active)
            foreach (RoleAssignmentList roleAssignments in localRoleAssignments.Values)
            {
                // Local roles are forced to true whatever the earlier scope checks found, so their
                // rights are always refreshed.
                foreach (RoleAssignment roleAssignment in roleAssignments)
                {
                    cachedRoleFlags[roleAssignment.RoleHandle] = true;
                }
            }

            //
            // Refresh cached role definitions. If a given role definition provides network rights, or
            // is in scope, we need to refresh the rights.
            //
            List<Result<string, RoleDefinition>> roleResults = GetRoleDefinitions(cachedRoleFlags.Keys, maximumAge, false, false);
            // Collects right handles in a set, so a right shared by several roles is fetched only
            // once.
            HashSet<string> cachedRightsHandles = new HashSet<string>();

            // A role's rights are refreshed when it is flagged in scope or has network rights. An
            // out-of-scope role without network rights still has its definition reloaded, but not
            // its rights. A role whose load failed is logged and skipped.
            foreach (Result<string, RoleDefinition> roleResult in roleResults)
            {
                string roleHandle = roleResult.Key;
                RoleDefinition roleDefinition = roleResult.Value;
                Exception e = roleResult.Exception;
                if (e == null)
                {
                    if (cachedRoleFlags[roleHandle] || roleDefinition.HasNetworkRights)
                    {
                        foreach (string rightHandle in roleDefinition.RightHandles)
                        {
                            cachedRightsHandles.Add(rightHandle);
                        }
                    }
                }
                else
                {
                    Log.Verbose("Problem updating role definition {0}: {1}", roleHandle, e);
                }
            }

            // refresh rights, and make sure service tokens are cached if needed
            IEnumerable<Result<string, Right>> rightResults = GetRights(cachedRightsHandles, maximumAge, false, false);
            // For rights whose elevated account is a service account, the call loads that
            // account's token info. A failure there is logged under the right's handle and does
            // not stop the remaining rights.
            foreach (Result<string, Right> rightResult in rightResults)
            {
                string rightHandle = rightResult.Key;
                Right right = rightResult.Value;
                Exception e0 = rightResult.Exception;
                if (e0 == null)
                {
                    // verify the elevated SID is in the directory
                    try
                    {
                        if (right.ElevatedAccount is ElevatedServiceAccount)
                            GetAccessTokenInfo(((ElevatedServiceAccount)right.ElevatedAccount).Sid);
                    }
                    catch (Exception e1)
                    {
                        Log.Verbose("Unable to update elevated account {0} for right {1}: {2}", right.ElevatedAccount, rightHandle, e1);
                    }
                }
                else
                {
                    Log.Verbose("Problem updating access token in right {0}: {1}", rightHandle, e0);
                }
            }

            return excludedSids;
        }

        /// <summary>
        /// Empties every expiring cache and the role-handle cache, but leaves the three
        /// non-expiring caches alone. The reload runs under m_zoneMutex, so other calls that need
        /// the zone snapshot wait until the local data and connectors have been rebuilt. Each
        /// persistent file is deleted before its reload, so the reload cannot read the old contents
        /// back, and File.Delete does not throw when the file is already gone.
        /// </summary>
        public void FlushCache()
        {
            ThrowIfDisposed();

            // flush our caches
            m_accessTokenInfo.Clear();
            m_sids.Clear();
            m_names.Clear();
            m_assignees.Clear();
            m_roleAssignments.Clear();
            m_roleDefinitions.Clear();
            m_roleHandles.Clear();
            m_rights.Clear();

            lock (m_zoneMutex)
            {
                if (m_localRoleAssignments != null) m_localRoleAssignments.Clear();

                // flush persistent cache file
                File.Delete(Path.Combine(AgentSettings.CacheDirectory, FileNames.LocalRoleAssignments));

                // now is a good time to refresh as well
                RefreshLocalInfoInternal(TimeSpan.Zero);

                m_connectorsData.Reset();

                File.Delete(Path.Combine(AgentSettings.CacheDirectory, FileNames.Connectors));

                RefreshConnectorsInternal();
            }
        }

        /// <summary>
        /// Expires entries older than expirationAge in the seven expiring caches only. The
        /// role-handle cache, the non-expiring caches and the local role assignments are untouched.
        /// </summary>
        public void CleanCache(TimeSpan expirationAge)
        {
            ThrowIfDisposed();

            // clean our caches
            m_accessTokenInfo.CleanCache(expirationAge);
            m_sids.CleanCache(expirationAge);
            m_names.CleanCache(expirationAge);
            m_assignees.CleanCache(expirationAge);
            m_roleAssignments.CleanCache(expirationAge);
            m_roleDefinitions.CleanCache(expirationAge);
            m_rights.CleanCache(expirationAge);
        }

        /// <summary>
        /// The zone hierarchy and a new list of the local assignment values are taken together
        /// under m_zoneMutex. The other caches are dumped after the lock is released, so their
        /// contents may come from a slightly later moment than the zone data.
        /// </summary>
        public void DumpCache(
            out List<CacheEntryInfo<SamName>> sids,
            out List<CacheEntryInfo<SerializableSid>> names,
            out List<CacheEntryInfo<Assignee>> assignees,
            out List<RoleAssignmentList> localRoleAssignmentsList,
            out List<CacheEntryInfo<RoleAssignmentList>> roleAssignmentsList,
            out List<CacheEntryInfo<RoleDefinition>> roleDefinitions,
            out List<CacheEntryInfo<Right>> rights,
            out List<CacheEntryInfo<AccessTokenInfo>> accessTokenInfoList,
            out List<Zone> zoneHierarchy,
            out List<CacheEntryInfo<SamName>> sidsNonExpiring,
            out List<CacheEntryInfo<SerializableSid>> namesNonExpiring,
            out List<CacheEntryInfo<AccessTokenInfo>> accessTokenInfoListNonExpiring)
        {
            ThrowIfDisposed();

            //
            // Dump our caches
            //

            lock (m_zoneMutex)
            {
                // NB: clone reference type to get immutable state
                zoneHierarchy = m_zoneHierarchy;
                localRoleAssignmentsList = new List<RoleAssignmentList>(m_localRoleAssignments.Values);
            }

            // NB: do not clone lock complext parameters to avoid deadlock
            sids = m_sids.DumpCache();
            names = m_names.DumpCache();
            assignees = m_assignees.DumpCache();
            roleAssignmentsList = m_roleAssignments.DumpCache();
            roleDefinitions = m_roleDefinitions.DumpCache();
            rights = m_rights.DumpCache();
            accessTokenInfoList = m_accessTokenInfo.DumpCache();
            accessTokenInfoListNonExpiring = m_accessTokenInfoNonExpiring.DumpCache();
            sidsNonExpiring = m_sidsNonExpiring.DumpCache();
            namesNonExpiring = m_namesNonExpiring.DumpCache();
        }

        /// <summary>
        /// Lookup the account SID for the given SID
        /// </summary>
        public SamName LookupAccountSid(SecurityIdentifier sid)
        {
            // Uses the configured cache expiration and passes false as the third argument of the
            // full overload.
            return LookupAccountSid(sid, AgentSettings.CacheExpiration, false);
        }

        /// <summary>
        /// Lookup the SID for the given account name
        /// </summary>
        public SecurityIdentifier LookupAccountName(string name)
        {
            // Mirrors LookupAccountSid in reverse, with the same expiration and flag.
            return LookupAccountName(name, AgentSettings.CacheExpiration, false);
        }

        /// <summary>
        /// Stores four entries per token: the token and the SAM name keyed by the SID string, plus
        /// the SID keyed by the lowercased SAM name and by the UPN. The token is cleaned before any
        /// entry is written. Every write goes through SetValueIfUnlocked on each cache.
        /// </summary>
        public void CacheTokenInfo(AccessTokenInfo accessTokenInfo)
        {
            string sidString = accessTokenInfo.PrimarySid.ToString();

            //
            // Cleanup the access token info and add to cache
            //
            CleanAccessTokenInfo(accessTokenInfo);

            //
            // If agent cannot authenticate with principal's domain then cache the token info
            // in non-expiring cache otherwise the token will no longer be found in the cache
            // and the login will fail since then the agent will not be able to authenticate with
            // the DC.
            //
            bool agentCanAuthenticateWithPrincipalsDomain = BindingCache.CanAuthenticateWithPrincipalDomain(this, accessTokenInfo.PrimarySid.Value);
            // The same four entries go to the non-expiring caches instead, so CleanCache and
            // FlushCache never remove them.
            if (!agentCanAuthenticateWithPrincipalsDomain)
            {
                Log.Verbose("Cached token information for user {0} will not expire because agent cannot authenticate with principal's domain.", accessTokenInfo.SamName);
                m_accessTokenInfoNonExpiring.SetValueIfUnlocked(sidString, accessTokenInfo);
                m_sidsNonExpiring.SetValueIfUnlocked(sidString, new SamName(accessTokenInfo.SamName.ToString()));
                m_namesNonExpiring.SetValueIfUnlocked(accessTokenInfo.SamName.ToString().ToLower(), new SerializableSid(sidString));
                m_namesNonExpiring.SetValueIfUnlocked(accessTokenInfo.SamName.ToUpn((SecurityIdentifier)accessTokenInfo.PrimarySid), new SerializableSid(sidString));
            }
            else
            {
                m_accessTokenInfo.SetValueIfUnlocked(sidString, accessTokenInfo);
                m_sids.SetValueIfUnlocked(sidString, new SamName(accessTokenInfo.SamName.ToString()));
                m_names.SetValueIfUnlocked(accessTokenInfo.SamName.ToString().ToLower(), new SerializableSid(sidString));
                m_names.SetValueIfUnlocked(accessTokenInfo.SamName.ToUpn((SecurityIdentifier) accessTokenInfo.PrimarySid), new SerializableSid(sidString));
            }
        }

        /// <summary>
        /// Find out which computer zone a given computer zone belongs to
        /// </summary>
        /// <param name="zoneHandle"></param>
        /// <returns></returns>
        private string GetComputerZone(string zoneHandle)
        {
            DistinguishedName zoneDn = DistinguishedName.Get(zoneHandle);
            string domain = zoneDn.Domain;
            string computerZoneHandle = null;

            BindingCache.UsingDomain(domain, delegate(ADDomain adDomain)
            {
                searchCZfromDomain(adDomain, zoneDn, ref computerZoneHandle);

            });

            Log.Verbose("Get computer zone: '{0}'", Utilities.NoneIfNullOrEmpty(computerZoneHandle));

            return computerZoneHandle;
        }
    }
}
