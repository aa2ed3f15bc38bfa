/*
 * Looks up Active Directory groups and checks or grants the rights that connector machines need on
 * a device container. Group lookups go through a private FindGroup chain: an optional "domain\"
 * prefix is split off, the SID match is tried before the name match, and a configured default
 * domain is searched as a fallback. Results go out through callbacks as a canonical name and a
 * "domain\SID" string built by CombineName. The permission methods share one pattern. They check
 * that the container's domain belongs to the current forest, run VerifyContainer, and collect
 * trustees from GetProxies, which merges the cloud's proxy list with the SCP list. Only after that
 * do they test or add access rules and call Commit.
 */
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.Cloud.Mobile.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.DirectoryServices;
using System.Security.Principal;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.iOS.Proxy;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;
using Settings = Zalmevik.Cloud.Core.ProxyLib.Settings;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.Cloud.Mobile
{
    static class EnrollmentGroupHelper
    {
        /// <summary>
        /// Reports whether FindGroup resolves the input by letting its callback set a local flag.
        /// Any group found by SID or by name in either searched domain counts; empty input gives
        /// false.
        /// </summary>
        public static bool IsGroupExists(string groupSid)
        {
            bool found = false;
            FindGroup(groupSid, obj => found = true);
            return found;
        }

        /// <summary>
        /// Reads the group object at an ADs path from the domain controller named in that path. An
        /// empty or null path returns without calling either callback.
        /// </summary>
        public static void RetrieveGroupInfo(string path, Action<string> nameAction, Action<string> sidAction)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The domain is taken from the object's distinguished name. The SID can then be
            // reported as "domain\SID", the same shape the other lookups produce.
            var domainName = ADUtility.DomainFromDN(ADsPath.Get(path).ObjectName);
            using (var directoryEntry = ADHelper.GetDirectoryEntryFromSpecifiedDC(path))
            {
                // Loads only these two attributes into the property cache, so the two reads below
                // are served from the cache.
                directoryEntry.RefreshCache(new string[] { "canonicalName", "objectSid" });
                var name = (string)directoryEntry.Properties["canonicalName"].Value;
                var sid = Sid.Get((byte[])directoryEntry.Properties["objectSid"].Value).ToString();
                nameAction(name);
                sidAction(CombineName(domainName, sid));
            }
        }

        /// <summary>
        /// Public form of the private FindGroup. It turns the matched DirectoryObject into a
        /// canonical name and a "domain\SID" string, and passes them to the callbacks in that
        /// order. Neither callback runs when no group is found.
        /// </summary>
        public static void FindGroup(string nameOrSid, Action<string> nameAction, Action<string> sidAction)
        {
            FindGroup(nameOrSid, obj =>
            {
                var name = (string)obj.Properties[AttributeType.CanonicalName];
                var sid = Sid.Get((byte[])obj.Properties[AttributeType.ObjectSid]).ToString();
                // The domain here comes from the matched object's distinguished name, not from any
                // prefix the caller typed. A group found through the default-domain fallback is
                // therefore reported under its real domain.
                var domainName = ADUtility.DomainFromDN((string)obj.Properties[AttributeType.DistinguishedName]);
                nameAction(name);
                sidAction(CombineName(domainName, sid));
            });
        }

        /// <summary>
        /// Resolves a canonical name through the forest and returns "domain\SID", using the domain
        /// parsed from the canonical name itself.
        /// </summary>
        public static string GetGroupSidFromCanonicalName(string canonicanName)
        {
            using (ADForest forest = ADForest.CreateInstance())
            {
                var canonicanNameInfo = CanonicalName.Get(canonicanName);
                using (var obj = forest.GetDirectoryObject(canonicanNameInfo))
                {
                    if (obj == null)
                    {
                        // It will return null if the group is not found from AD
                        return null;
                    }

                    var sid = (Sid)obj.Properties[AttributeType.ObjectSid];
                    return CombineName(canonicanNameInfo.Domain, sid.ToString());
                }
            }
        }

        /// <summary>
        /// Grants each connector DeleteChild on computer objects in the OU's subtree. This only
        /// happens when the OU already has an Allow rule for Everyone with DeleteTree and no child
        /// class. Only distinguished names starting with "ou=" (any case) are handled; plain
        /// containers and domain roots return without a change.
        /// </summary>
        public static void DelegateDeleteChildComputerPermission(string containerDN)
        {
            if (!containerDN.ToLower().StartsWith("ou="))
            {
                return;
            }

            using (ADForest forest = ADForest.CreateInstance())
            using (var container = forest.GetDirectoryObject(DistinguishedName.Get(containerDN)))
            {
                // Throws ZalmevikException for a missing object or one that is not an OU,
                // container or domain root, so nothing below runs on an invalid target.
                VerifyContainer(container, containerDN);

                var trustees = GetProxies();
                Log.Verbose("Check container delete child computer permission. Container = {0}", container.CanonicalName);

                // The world SID (Everyone) rule with DeleteTree marks a container protected by a
                // broad allow. Only on such containers are the narrower per-connector rules added.
                var hasNecessaryPermissions = container.ObjectSecurity.GetAccessRules().Any(rule => rule.Trustee == new SecurityIdentifier(WellKnownSidType.WorldSid, null) &&
                                      rule.Access.HasFlag(Access.DeleteTree) &&
                                      rule.AccessType == AccessType.Allow &&
                                      rule.ChildClass == ClassType.Unknown
                                     );

                var trusteesWithoutPermissions = trustees.Where(trustee => !container.ObjectSecurity.AccessCheck(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, trustee.SecurityIdentifier));
                if (hasNecessaryPermissions && trusteesWithoutPermissions.Any())
                {
                    foreach (var trustee in trusteesWithoutPermissions)
                    {
                        Log.Verbose("Add container delete child computer permission. Container = {0}, trustee = {1}", container.CanonicalName, trustee);
                        container.ObjectSecurity.AddAccessRule(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, trustee.SecurityIdentifier);
                    }

                    // A single Commit writes all added rules. If no trustee lacked the right,
                    // nothing is committed.
                    container.Commit();
                }
            }
        }

        /// <summary>
        /// Applies the same test as DelegateDeleteChildComputerPermission without changing
        /// anything. It returns true exactly when that method would add rules.
        /// </summary>
        public static bool NeedDeleteChildComputerPermission(string containerDN)
        {
            if (!containerDN.ToLower().StartsWith("ou="))
            {
                return false;
            }

            using (ADForest forest = ADForest.CreateInstance())
            using (var container = forest.GetDirectoryObject(DistinguishedName.Get(containerDN)))
            {
                VerifyContainer(container, containerDN);

                var trustees = GetProxies();
                Log.Verbose("Check container delete child computer permission. Container = {0}", container.CanonicalName);

                var hasNecessaryPermissions = container.ObjectSecurity.GetAccessRules().Any(rule => rule.Trustee == new SecurityIdentifier(WellKnownSidType.WorldSid, null) &&
                                      rule.Access.HasFlag(Access.DeleteTree) &&
                                      rule.AccessType == AccessType.Allow &&
                                      rule.ChildClass == ClassType.Unknown
                                     );

                var trusteesWithoutPermissions = trustees.Where(trustee => !container.ObjectSecurity.AccessCheck(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, trustee.SecurityIdentifier));
                if (hasNecessaryPermissions && trusteesWithoutPermissions.Any())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the proxy is missing at least one of the three rights: CreateChild for
        /// computers on the container itself, and DeleteChild and GenericAll on computers in its
        /// subtree. Domains outside the current forest, invalid containers and lookup failures all
        /// return false, so errors read as "nothing required".
        /// </summary>
        public static bool RequiredContainerPermission(string containerDN, Model.Proxy proxy)
        {
            Log.Verbose("Check container permissions. Container = {0} Proxy = {1}", containerDN, proxy.SecurityIdentifier);
            try
            {
                using (ADForest forest = ADForest.CreateInstance())
                {
                    // A DN with no recognisable domain becomes an empty string. It then matches no
                    // forest domain, so the method exits early instead of querying.
                    var forestDomain = ADUtility.DomainFromDN(containerDN) ?? "";
                    if (!iOSSettings.CurrentForestDomains.Contains(forestDomain, StringComparer.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    using (var container = forest.GetDirectoryObject(DistinguishedName.Get(containerDN)))
                    {
                        VerifyContainer(container, containerDN);
                        return !(container.ObjectSecurity.AccessCheck(Access.CreateChild, ClassType.Computer, ClassType.Container, AccessScope.ThisObject, proxy.SecurityIdentifier) &&
                                 container.ObjectSecurity.AccessCheck(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, proxy.SecurityIdentifier) &&
                                 container.ObjectSecurity.AccessCheck(Access.GenericAll, ClassType.Computer, AccessScope.Subtree, proxy.SecurityIdentifier)
                             );
                    }
                }
            }
            catch (ZalmevikException) // Skip error cannot found container in checking permission
            {
                // ZalmevikException is what VerifyContainer throws for a missing or unsupported
                // container. It is treated as silently not applicable, while other errors are
                // logged as warnings.
                return false;
            }
            catch (Exception ex)
            {
                Log.Warning("Fail to check container permissions. Container = {0} Proxy = {1} Exception= {2}", containerDN, proxy.SecurityIdentifier, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds the three rights for a single proxy when any of them is missing. It returns true
        /// only when rules were added and committed. Having all rights already and a container
        /// outside the forest both give false. Exceptions from VerifyContainer and the directory
        /// calls reach the caller.
        /// </summary>
        public static bool DelegateContainerPermissionToProxy(string containerDN, Model.Proxy proxy)
        {
            using (ADForest forest = ADForest.CreateInstance())
            {
                var forestDomain = ADUtility.DomainFromDN(containerDN) ?? "";
                if (!iOSSettings.CurrentForestDomains.Contains(forestDomain, StringComparer.OrdinalIgnoreCase))
                {
                    return false;
                }

                using (var container = forest.GetDirectoryObject(DistinguishedName.Get(containerDN)))
                {
                    VerifyContainer(container, containerDN);
                    if (!(container.ObjectSecurity.AccessCheck(Access.CreateChild, ClassType.Computer, ClassType.Container, AccessScope.ThisObject, proxy.SecurityIdentifier) &&
                        container.ObjectSecurity.AccessCheck(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, proxy.SecurityIdentifier) &&
                        container.ObjectSecurity.AccessCheck(Access.GenericAll, ClassType.Computer, AccessScope.Subtree, proxy.SecurityIdentifier)))
                    {
                        Log.Verbose("Add container permissions. Container = {0}, trustee = {1}", container.CanonicalName, proxy);
                        // All three rules are re-added even if only one was missing. The access
                        // check is all-or-nothing, so the code does not track which single right
                        // failed.
                        container.ObjectSecurity.AddAccessRule(Access.CreateChild, ClassType.Computer, ClassType.Container, AccessScope.ThisObject, proxy.SecurityIdentifier);
                        container.ObjectSecurity.AddAccessRule(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, proxy.SecurityIdentifier);
                        container.ObjectSecurity.AddAccessRule(Access.GenericAll, ClassType.Computer, AccessScope.Subtree, proxy.SecurityIdentifier);
                        container.Commit();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Ensures every connector from GetProxies holds the three rights. It returns true when
        /// they already do or once the missing rules are committed. It returns false when the
        /// container lies outside the forest or the confirmation callback declines. With no
        /// callback, rights are added without asking.
        /// </summary>
        public static bool DelegateContainerPermission(string containerDN, Func<string, bool> confirmFunc = null)
        {
            using (ADForest forest = ADForest.CreateInstance())
            {
                var containerDomain = ADUtility.DomainFromDN(containerDN) ?? "";
                if (!iOSSettings.CurrentForestDomains.Any(d => containerDomain.Equals(d, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }

                using (var container = forest.GetDirectoryObject(DistinguishedName.Get(containerDN)))
                {
                    VerifyContainer(container, containerDN);
                    var trustees = GetProxies();
                    Log.Verbose("Check container permissions. Container = {0}", container.CanonicalName);
                    // ToList fixes the set of trustees before any rule is added. The confirmation
                    // message and the loop below therefore see the same list.
                    var trusteesWithoutPermissions = trustees.Where(
                        trustee => !(container.ObjectSecurity.AccessCheck(Access.CreateChild, ClassType.Computer, ClassType.Container, AccessScope.ThisObject, trustee.SecurityIdentifier) &&
                            container.ObjectSecurity.AccessCheck(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, trustee.SecurityIdentifier) &&
                            container.ObjectSecurity.AccessCheck(Access.GenericAll, ClassType.Computer, AccessScope.Subtree, trustee.SecurityIdentifier))).ToList();
                    if (!trusteesWithoutPermissions.Any())
                    {
                        return true; // All trustees already has permissions
                    }

                    if (confirmFunc != null)
                    {
                        // The prompt lists the machine names of the trustees that lack rights, so
                        // the user sees exactly who will be granted access before anything is
                        // written.
                        if (!confirmFunc(GetDelegateContainerPermissionMessage(container.CanonicalName.ToString(), trusteesWithoutPermissions.Select(trustee => trustee.MachineName))))
                        {
                            return false; // Cancel
                        }
                    }

                    foreach (var trustee in trusteesWithoutPermissions)
                    {
                        Log.Verbose("Add container permissions. Container = {0}, trustee = {1}", container.CanonicalName, trustee);
                        container.ObjectSecurity.AddAccessRule(Access.CreateChild, ClassType.Computer, ClassType.Container, AccessScope.ThisObject, trustee.SecurityIdentifier);
                        container.ObjectSecurity.AddAccessRule(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, trustee.SecurityIdentifier);
                        container.ObjectSecurity.AddAccessRule(Access.GenericAll, ClassType.Computer, AccessScope.Subtree, trustee.SecurityIdentifier);
                    }
                    // Rules for all trustees are written in one Commit after the loop. If the user
                    // cancels, nothing is committed.
                    container.Commit();
                }
            }

            return true;
        }

        /// <summary>
        /// Lets the user pick an OU or container of the current domain; its DN, or null where
        /// the user cancelled.
        /// </summary>
        public static string BrowseDeviceContainer(ViewModel model, IWin32Window owner, string proxyId)
        {
            try
            {
                using (ADForest forest = ADForest.CreateInstance())
                using (var browser = new DomainBrowser(forest, DomainBrowser.BrowserScope.LocalDomain, false, true, ClassType.OU, ClassType.Container))
                {
                    return browser.ShowDialog(owner) == DialogResult.OK && browser.SelectedEntry != null
                        ? browser.SelectedEntry.DN.ToString()
                        : null;
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening the forest or showing the browser is logged with its
                // full details. The model gets only the message text, and the caller receives null
                // as for a cancel.
                Log.Error("Failed to browse device container: {0}", ex);
                model.OnErrorMessage(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates a new group in AD through the create-group dialog and hands on its name and
        /// "domain\SID".
        /// </summary>
        public static void CreateGroup(ViewModel model, IWin32Window owner, Action<string> nameAction, Action<string> sidAction)
        {
            using (var dialog = new View.CreateADGroupDialog())
            {
                // Callbacks run only on OK; on a cancel neither is called. The sid value comes
                // from the dialog as it stands.
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    nameAction(dialog.CreatedGroupName);
                    sidAction(dialog.CreatedGroupSid);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a group of the forest and hands on its name and "domain\SID".
        /// </summary>
        public static void BrowseGroup(ViewModel model, IWin32Window owner, Action<string> nameAction, Action<string> sidAction)
        {
            try
            {
                using (ADForest forest = ADForest.CreateInstance())
                using (var browser = new DomainBrowser(forest, DomainBrowser.BrowserScope.EntireDirectory, ClassType.Group))
                {
                    // A dialog closed with OK but with no selection is treated like a cancel.
                    if (browser.ShowDialog(owner) == DialogResult.OK && browser.SelectedEntry != null)
                    {
                        var group = browser.SelectedEntry;
                        nameAction(group.CanonicalName.ToString());
                        // The SID is read as raw bytes from the entry's properties and formatted,
                        // then joined with the domain from the DN, matching the shape
                        // RetrieveGroupInfo produces.
                        sidAction(CombineName(ADUtility.DomainFromDN(group.DN.ToString()), Sid.Get((byte[])group.Properties[AttributeType.ObjectSid]).ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to browse group: {0}", ex);
                model.OnErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// "domain\SID" of the group with that name, or null where there is none.
        /// </summary>
        public static string GetGroupSid(string groupName)
        {
            // Stays null when FindGroup reports nothing, because the sid callback is the only
            // place it is assigned. Empty input also leaves it null.
            string groupSid = null;
            FindGroup(groupName, name => { }, sid => groupSid = sid);
            return groupSid;
        }

        /// <summary>
        /// The container must be an OU, container or domain, and the connectors (proxySids, their
        /// computer accounts) need rights on it; unless silent the user is told what is wrong and
        /// offered to delegate the missing rights.
        /// </summary>
        public static bool ValidateDeviceContainer(ViewModel model, DirectoryObject container, bool silent, IEnumerable<string> proxySids, string containerDN)
        {
            // Any VerifyContainer failure ends validation with false. The message is shown only
            // when not silent.
            try
            {
                VerifyContainer(container, containerDN);
            }
            catch (ZalmevikException ex)
            {
                if (!silent)
                {
                    model.OnErrorMessage(ex.Message);
                }
                return false;
            }

            // A null proxySids counts as an empty set, and All on an empty set is true. With no
            // connectors to check, the container is accepted as fully granted.
            bool allGranted = (proxySids ?? Enumerable.Empty<string>()).All(sid =>
                container.ObjectSecurity.AccessCheck(Access.CreateChild, ClassType.Computer, ClassType.Container, AccessScope.ThisObject, Sid.Get(sid)) &&
                container.ObjectSecurity.AccessCheck(Access.DeleteChild, ClassType.Computer, AccessScope.Subtree, Sid.Get(sid)) &&
                container.ObjectSecurity.AccessCheck(Access.GenericAll, ClassType.Computer, AccessScope.Subtree, Sid.Get(sid)));
            // Silent callers get the plain check result and are never prompted. A non-silent
            // caller whose connectors all have rights also returns here without any dialog.
            if (allGranted || silent)
            {
                return allGranted;
            }

            // The delegation recomputes trustees through GetProxies instead of reusing proxySids.
            // The user's answer to the question prompt decides whether rules are committed.
            return DelegateContainerPermission(containerDN ?? container.DN.ToString(),
                message => model.OnConfirm(ConfirmPromptEventArgs.ConfirmType.Question, message));
        }

        #region Private Helper Functions

        /// <summary>
        /// Resolved once on first use and then cached for the life of the process, so later lookups
        /// skip the directory query.
        /// </summary>
        private static Lazy<string> m_currentDomainName = new Lazy<string>(() => ADHelper.GetCurrentDomainName());

        /// <summary>
        /// Splits an optional "domain\" prefix at the first backslash. "CORP\Sales" searches domain
        /// "CORP" for "Sales", while plain "Sales" searches the cached current domain. If that
        /// fails, the configured default domain is tried too, unless it equals the current domain
        /// name. The callback runs at most once, and failure is only logged.
        /// </summary>
        private static void FindGroup(string nameOrSid, Action<DirectoryObject> action)
        {
            if (string.IsNullOrEmpty(nameOrSid))
            {
                return;
            }

            var groupDomain = m_currentDomainName.Value;
            var trimmedNameOrSid = nameOrSid;
            int domainEndPos = nameOrSid.IndexOf("\\");
            if (domainEndPos >= 0)
            {
                groupDomain = nameOrSid.Substring(0, domainEndPos);
                trimmedNameOrSid = nameOrSid.Substring(domainEndPos + 1);
            }

            if (FindGroup(groupDomain, trimmedNameOrSid, action))
            {
                return;
            }

            // The default domain is compared with the current domain, not with the prefix the
            // caller gave. A prefix naming another domain can therefore still be followed by a
            // search of the default domain.
            if (!string.IsNullOrEmpty(iOSSettings.DefaultDomainName) && 
                !iOSSettings.DefaultDomainName.Equals(m_currentDomainName.Value, StringComparison.OrdinalIgnoreCase) &&
                FindGroup(iOSSettings.DefaultDomainName, trimmedNameOrSid, action))
            {
                return;
            }

            Log.Error("Cannot find group {0}.", nameOrSid);
        }

        /// <summary>
        /// Searches one domain, SID match first and then name match, and reports whether the
        /// callback ran.
        /// </summary>
        private static bool FindGroup(string groupDomain, string trimmedNameOrSid, Action<DirectoryObject> action)
        {
            using (ADForest forest = ADForest.CreateInstance(groupDomain))
            {
                // Starts with a forest-wide search. If the named domain can be opened, the search
                // narrows to that domain's subtree; if not, only a warning is logged and the
                // forest-wide search stays in use.
                Func<SearchFilter, IDirectoryObjectCollection> searchFunc = f => forest.Find(f);
                try
                {
                    var domain = forest.Domains[groupDomain];
                    var domainRoot = domain.DirectoryObject;
                    searchFunc = f => domainRoot.Find(SearchScope.Subtree, f);
                }
                catch (Exception ex)
                {
                    Log.Warning("Failed to locate group domain '{0}': {1}", groupDomain, ex.Message);
                }

                if (FindGroupBySid(searchFunc, trimmedNameOrSid, action))
                {
                    return true;
                }

                if (FindGroupByName(searchFunc, trimmedNameOrSid, action))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the SecurityIdentifier constructor as a format check. Text that does not parse as a
        /// SID returns false at once, so names never reach a SID filter.
        /// </summary>
        private static bool FindGroupBySid(Func<SearchFilter, IDirectoryObjectCollection> searchFunc, string sidString, Action<DirectoryObject> action)
        {
            try
            {
                new SecurityIdentifier(sidString);
            }
            catch (ArgumentException)
            {
                return false;
            }

            var objs = searchFunc(SearchFilter.And(
                        SearchFilter.IsClass(ClassType.Group),
                        SearchFilter.EqualityMatch(AttributeType.ObjectSid, sidString)
                        ));
            if (objs != null)
            {
                // Only one object is taken; any further match on the same SID is ignored.
                var obj = objs.GetOne();
                if (obj != null)
                {
                    action(obj);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches a group whose sAMAccountName, userPrincipalName, distinguishedName or common
        /// name equals the input exactly. When several match, the first one returned is used and a
        /// warning names its distinguished name.
        /// </summary>
        private static bool FindGroupByName(Func<SearchFilter, IDirectoryObjectCollection> searchFunc, string trimmedNameOrSid, Action<DirectoryObject> action)
        {
            var objs = searchFunc(SearchFilter.And(
                        SearchFilter.IsClass(ClassType.Group),
                        SearchFilter.Or(
                            SearchFilter.EqualityMatch(AttributeType.SamAccountName, trimmedNameOrSid),
                            SearchFilter.EqualityMatch(AttributeType.UserPrincipalName, trimmedNameOrSid),
                            SearchFilter.EqualityMatch(AttributeType.DistinguishedName, trimmedNameOrSid),
                            SearchFilter.EqualityMatch(AttributeType.CommonName, trimmedNameOrSid)
                            )
                        ));
            if (objs != null && objs.Any())
            {
                var obj = objs.FirstOrDefault();
                if (objs.Count > 1)
                {
                    Log.Warning("Multiple result is found with group name name '{0}'. Assumed '{1}'.", trimmedNameOrSid, obj.Properties[AttributeType.DistinguishedName]);
                }
                action(obj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Joins with a single backslash: "CORP" and "S-1-5-21-..." give "CORP\S-1-5-21-...". The
        /// private FindGroup splits input at that same character.
        /// </summary>
        private static string CombineName(string domain, string value)
        {
            return $"{domain}\\{value}";
        }

        /// <summary>
        /// Builds the trustee list from the cloud's proxy list, grouped by machine name without
        /// regard to case, and keeps each distinct non-empty machine SID. When the cloud has no SID
        /// for a machine, the SCP entry with the same machine name supplies one. The join on
        /// MachineSid keeps only pairs whose SID also appears in the SCP list. The local computer
        /// is then added if its SID is not already present.
        /// </summary>
        private static List<Model.Proxy> GetProxies()
        {
            // Return proxy from both sources, use account name and machine sid in cloud to enrich proxy information from scp
            var proxiesFromScp = InternalProxyClient.GetProxiesFromScp(Settings.ProxyId);
            List<SerializedProxy> proxiesFromCloud = null;
            // The cloud call fills the list through the callback; a null reply from the service
            // becomes an empty list.
            ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
            {
                proxiesFromCloud = channel.GetProxies() ?? new List<SerializedProxy>();
            });

            var proxies = proxiesFromCloud.GroupBy(proxy => proxy.MachineName, StringComparer.OrdinalIgnoreCase).SelectMany(group =>
                {
                    var sids = group.Select(proxy => proxy.MachineSid).Distinct().Where(sid => !string.IsNullOrEmpty(sid)).ToList();
                    if (!sids.Any())
                    {
                        // Try to find mahine sids from scp
                        var proxyFromScp = proxiesFromScp.FirstOrDefault(proxy => proxy.MachineName == group.Key);
                        if (proxyFromScp != null)
                        {
                            // The SCP SID is added even when it is null or empty, unlike the cloud
                            // SIDs, which are filtered.
                            sids.Add(proxyFromScp.MachineSid);
                        }
                        else
                        {
                            Log.Warning("Failed to find machine Sid in cloud and AD SCP for proxy {0}.", group.Key);
                        }
                    }

                    // Generate approximate result with reorganized proxy set if the data is not synced from SCP
                    return sids.Select(sid => new SerializedProxy(group.Key, sid));
                }).Join(proxiesFromScp, proxyFromCloud => proxyFromCloud.MachineSid, proxyFromScp => proxyFromScp.MachineSid, (proxyFromCloud, proxyFromScp) => proxyFromCloud)
                .Select(proxy => new Model.Proxy(proxy)).ToList();

            // The machine running this code always ends up in the list. Its own rights are checked
            // and granted even if neither source lists it.
            string currentMachineSid = Core.ProxyLib.Account.GetComputerSid();
            if (!proxies.Exists(proxy => proxy.MachineSid == currentMachineSid))
            {
                proxies.Add(new Model.Proxy(Environment.MachineName, currentMachineSid));
            }

            return proxies;
        }

        private static void VerifyContainer(DirectoryObject containerObject, string containerDN = null)
        {
            ClassType[] supportedClasses = new ClassType[] { ClassType.OU, ClassType.Container, ClassType.DomainDns };
            // Only OUs, plain containers and domain roots are accepted as device containers.
            // Anything else, or a missing object, raises ZalmevikException.
            if (containerObject == null || !containerObject.IsExists || !supportedClasses.Contains(containerObject.ClassType))
            {
                // The DN the caller passed is preferred in the error message; the object's
                // canonical name is used only when no DN was given.
                containerDN = containerDN ?? containerObject.CanonicalName.ToString();
                throw new ZalmevikException(Resx.FormatString(() => Properties.Resources.ERROR_DEVICE_CONTAINER_INVALID_WITH_NAME, containerDN));
            }
        }

        /// <summary>
        /// Builds the delegation prompt. One name uses the single-proxy text. Otherwise all names
        /// but the last are joined with LIST_SEPARATOR, and the last is appended after
        /// LIST_LAST_SEPARATOR. For A, B and C this gives "A" + separator + "B" + last separator +
        /// "C".
        /// </summary>
        private static string GetDelegateContainerPermissionMessage(string name, IEnumerable<string> proxies)
        {
            int count = proxies.Count();
            if (count == 1)
            {
                return Resx.FormatString(() => Properties.Resources.ASK_DEVICE_CONTAINER_DELEGATE_PERMISSION_SINGLE_PROXY, name, proxies.FirstOrDefault());
            }
            // With two names, Take(1) yields just the first, so the result is the first name, the
            // last separator and the second name, with no plain separator.
            var proxyNames = string.Join(Properties.Resources.LIST_SEPARATOR, proxies.Take(count - 1));

            proxyNames += Properties.Resources.LIST_LAST_SEPARATOR + proxies.LastOrDefault();
            return Resx.FormatString(() => Properties.Resources.ASK_DEVICE_CONTAINER_DELEGATE_PERMISSION_MULTI_PROXIES, name, proxyNames);
        }
        #endregion
    }
}
