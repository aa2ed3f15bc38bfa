/*
 * Computes the group SIDs in a user's or computer's token-group attribute and resolves them to
 * directory entries or object GUIDs. It also holds the group-type and membership checks used with
 * those groups. UnsafeGetTokenGroupSids reads the attribute and keeps only SIDs whose forest
 * matches the connected server's forest. GetTokenGroupDirectoryEntries and
 * GetTokenGroupObjectGuids map each SID from GetTokenGroupSids to an LDAP SID-binding path, and
 * both check the bound entry through ValidateAndBindGroupDirectoryEntry. The GUID path shares
 * TokenGroupSidToGuidCache with that validator, so a group resolved once, or found missing once,
 * is not queried again.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static partial class ADHelper
    {
        #region private enums
        /// <summary>
        /// Keys for cached values held per domain.
        /// </summary>
        private enum DomainCacheKey
        {
            DomainPolicy,
            GCAttributes,
        }

        /// <summary>
        /// Keys for cached values that are not tied to a domain.
        /// </summary>
        private enum CacheKey
        {
            CurrentSite,
        }
        #endregion

        /// <summary>
        /// COM import of the ADSI large-integer interface, which splits a 64-bit directory value
        /// into two 32-bit halves. The full value is (HighPart &lt;&lt; 32) + (uint)LowPart.
        /// </summary>
        [ComImport]
        [Guid("9068270b-0939-11d1-8be1-00c04fd8d503")]
        private interface IAdsLargeInteger
        {
            int HighPart { get; set; }
            int LowPart { get; set; }
        }

        private partial class UserGroupHelper
        {
            /// <summary>
            /// Compute token groups for a user or computer from its token group attribute.
            /// Groups from an unknown forest or a forest other than the connected server's are skipped.
            /// </summary>
            /// <param name="authablePrincipal">user that you want to build the token groups for</param>
            /// <param name="tokenGroupAttrName">Computer or User token group attribute name.</param>
            /// <returns>a list of group sids</returns>
            public static IEnumerable<SecurityIdentifier> UnsafeGetTokenGroupSids(AuthenticablePrincipal authablePrincipal, string tokenGroupAttrName)
            {
                // This is an iterator method, so these checks and every step below run only when
                // the caller starts enumerating, not when the method is called.
                Contract.IsNotNull(authablePrincipal, "authablePrincipal should not be null");
                Contract.IsNotNull(authablePrincipal.Context, "Principal context on user cannot be null");
                Contract.IsNotNull(authablePrincipal.Context.ConnectedServer, "Connected server on principal object cannot be null");

                s_logger.DebugFormat("Getting token groups for {0}(Guid: {1}, DN: {2}, Sid: {3}",
                    authablePrincipal.Name, authablePrincipal.Guid, authablePrincipal.DistinguishedName, authablePrincipal.Sid);
                // The underlying DirectoryEntry is not disposed here. It belongs to the principal.
                var directoryEntry = (DirectoryEntry)authablePrincipal.GetUnderlyingObject();

                // Asks the server for just this attribute so it is in the property cache before
                // Contains checks for it.
                directoryEntry.RefreshCache(new[] { tokenGroupAttrName });
                if (!directoryEntry.Properties.Contains(tokenGroupAttrName))
                {
                    // The health event and warning are raised only when sAMAccountName can be
                    // read. Either way the sequence ends empty.
                    var sAMAccountName = directoryEntry.Properties.Contains(ATTR_sAMAccountName) ? (string) directoryEntry.Properties[ATTR_sAMAccountName][0] : null;
                       
                    if (sAMAccountName != null)
                    {
                        var dn = directoryEntry.Properties.Contains(ATTR_distinguishedName) ? (string)directoryEntry.Properties[ATTR_distinguishedName][0] : null;
                        var evt = new GroupsEnumerationErrorEvent(sAMAccountName, dn, tokenGroupAttrName);

                        HealthNotifier.s_groupsEnumerationErrorEventNotifier.Register(evt);

                        s_logger.WarnFormat("Directory entry of sAMAccountName {0}, dn {1} does not have property {2} after refresh.", sAMAccountName, dn, tokenGroupAttrName);
                    }
                    yield break;
                }
                var tokenGroupAttr = directoryEntry.Properties[tokenGroupAttrName];
                s_logger.DebugFormat("Fetched attribute {0} with value count of {1}. Resolving sids.", tokenGroupAttrName, tokenGroupAttr.Count);
                s_logger.DebugFormat("authablePrincipal.Context.ConnectedServer: {0}", authablePrincipal.Context.ConnectedServer);
                
                // Every group SID is compared against the forest of the DC this principal's
                // context is bound to.
                var dcInfo = ADUtility.Environment.GetDomainController(authablePrincipal.Context.ConnectedServer);
                var dcForestName = dcInfo.Get<string>(DomainControllerFields.ForestName);
                foreach (byte[] userGroupSidBytes in tokenGroupAttr)
                {
                    // Parses the binary SID starting at offset 0 of the attribute value.
                    var userGroupSid = new SecurityIdentifier(userGroupSidBytes, 0);
                    var groupForestName = ADUtility.Environment.GetForestNameFromUserOrComputerSid(userGroupSid);
                    // A null forest means the SID's domain is unknown. Such SIDs are dropped
                    // rather than passed to the forest comparison.
                    if (groupForestName == null)
                    {
                        s_logger.WarnFormat("SID {0} is not from a known domain or forest. Skipping it.", userGroupSid.Value);
                        continue;
                    }
                    // The forest names are compared case-insensitively, so "Corp.Example" matches
                    // "corp.example".
                    if (!groupForestName.EqualsIgnoreCase(dcForestName))
                    {
                        s_logger.WarnFormat("Connected server forest '{0}' does not match group's forest '{1}'. Group sid: {2}. Skipping it.", dcForestName, groupForestName, userGroupSid.Value);
                        continue;
                    }
                    yield return userGroupSid;
                }
            }

            /// <summary>
            /// Yields live DirectoryEntry objects that the caller owns and must dispose. Entries
            /// that fail validation are not yielded. It passes false, so this path never writes to
            /// the SID-to-GUID cache.
            /// </summary>
            internal static IEnumerable<DirectoryEntry> GetTokenGroupDirectoryEntries(AuthenticablePrincipal authablePrincipal)
            {
                var groupSids = GetTokenGroupSids(authablePrincipal);
                foreach (var groupSid in groupSids)
                {
                    // Uses the standard <SID=...> binding form on the same connected server, so
                    // the group resolves in the forest that UnsafeGetTokenGroupSids filtered for.
                    var ldapQuery1 = string.Format("LDAP://{0}/<SID={1}>", authablePrincipal.Context.ConnectedServer, groupSid);
                    s_logger.DebugFormat("Resolving SID with LDAP query {0}", ldapQuery1);
                    var groupDirEntry = ADUtility.NewDirectoryEntry(ldapQuery1);
                    if (!ValidateAndBindGroupDirectoryEntry(groupSid, groupDirEntry, false))
                    {
                        continue;
                    }
                    yield return groupDirEntry;
                }
            }

            /// <summary>
            /// The cache lookup has three outcomes. Null means the SID is not cached yet, so an
            /// LDAP query is made. Guid.Empty marks a SID recorded as nonexistent, which is
            /// skipped. Any other value is yielded directly.
            /// </summary>
            internal static IEnumerable<Guid> GetTokenGroupObjectGuids(AuthenticablePrincipal authablePrincipal)
            {
                var groupSids = GetTokenGroupSids(authablePrincipal);
                foreach (var groupSid in groupSids)
                {
                    var groupGuid = TokenGroupSidToGuidCache.GetObjectGuidFromSid(groupSid);
                    if (groupGuid == null)
                    {
                        var ldapQuery1 = string.Format("LDAP://{0}/<SID={1}>", authablePrincipal.Context.ConnectedServer, groupSid);
                        s_logger.DebugFormat("Resolving SID with LDAP query {0}", ldapQuery1);
                        // Because the yield is inside the using block, the entry is disposed when
                        // the caller asks for the next item or ends enumeration.
                        using (var groupDirEntry = ADUtility.NewDirectoryEntry(ldapQuery1))
                        {
                            // Passes true, so a successful bind stores the GUID and an LDAP
                            // no-such-object error stores Guid.Empty for later calls.
                            if (!ValidateAndBindGroupDirectoryEntry(groupSid, groupDirEntry, true))
                            {
                                continue;
                            }

                            var groupGuid2 = groupDirEntry.Guid;
                            
                            yield return groupGuid2;
                        }
                    }
                    else if (groupGuid == Guid.Empty)
                    {
                        s_logger.DebugFormat("Ignoring non existent group SID {0}", groupSid);
                    }
                    else
                    {
                        s_logger.DebugFormat("Resolved group sid {0} from cache to {1}", groupSid, groupGuid.Value);
                        yield return groupGuid.Value;
                    }
                }
            }

            /// <summary>
            /// Validates a group directory entry, makes sure the cache 
            /// populated with proper value.
            /// </summary>
            /// <param name="groupSid">the sid of the group used for group LDAP query</param>
            /// <param name="groupDirEntry">the group LDAP object to be validated</param>
            /// <param name="updateTokenGroupCacheIfEnabled">provide an avenue to opt-out of cache updates in case the cache update should not happen from that code block.</param>
            /// <returns>true if the group is validated and should be used, otherwise false.</returns>
            private static bool ValidateAndBindGroupDirectoryEntry(SecurityIdentifier groupSid, DirectoryEntry groupDirEntry, bool updateTokenGroupCacheIfEnabled)
            {
                // Reading Properties is the first access to the entry, so bind failures surface as
                // exceptions inside this try. All failures return false.
                try
                {
                    if (!groupDirEntry.Properties.Contains(ATTR_distinguishedName))
                    {
                        s_logger.WarnFormat("Skipping group entry as it does not have DN property. Guid: {0}, Name: {1}, Path: {2}.", groupDirEntry.Guid, groupDirEntry.Name, groupDirEntry.Path);
                        // The entry is disposed before returning false, so callers just skip it.
                        groupDirEntry.Dispose();
                        return false;
                    }

                    var groupDn = (string)groupDirEntry.Properties[ATTR_distinguishedName][0];
                    if (string.IsNullOrWhiteSpace(groupDn))
                    {
                        s_logger.WarnFormat("Skipping group entry as it has null or empty space DN. Guid: {0}, Name: {1}, Path: {2}.", groupDirEntry.Guid, groupDirEntry.Name, groupDirEntry.Path);
                        groupDirEntry.Dispose();
                        return false;
                    }

                    s_logger.InfoFormat("Resolved group sid {0} from LDAP query to {1}. Name: {2}, Path: {3}, DN: {4}", groupSid, groupDirEntry.Guid, groupDirEntry.Name, groupDirEntry.Path, groupDn);

                    if (updateTokenGroupCacheIfEnabled)
                    {
                        TokenGroupSidToGuidCache.SetObjectGuidForSid(groupSid, groupDirEntry.Guid);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    var cex = e as COMException;
                    if (cex != null)
                    {
                        // Only a no-such-object error, and only when updating is allowed, is
                        // cached as Guid.Empty. Other COM errors leave the SID uncached so it is
                        // queried again next time.
                        if (cex.ErrorCode == LDAP_NO_SUCH_OBJECT && updateTokenGroupCacheIfEnabled)
                        {
                            TokenGroupSidToGuidCache.SetObjectGuidForSid(groupSid, Guid.Empty);
                        }

                        s_logger.WarnFormat("Encountered DS Service COM exception. Group cannot be resolved. Path: {0}. Com Error code: {1}. Exception:  {2}", TryGetPath(groupDirEntry), cex.ErrorCode, cex);
                    }
                    else
                    {
                        s_logger.WarnFormat("Encountered unexpected exception. Group cannot be resolved. Path: {0}. Exception: {1}", TryGetPath(groupDirEntry), e);
                    }
                    return false;
                }
            }

            /// <summary>
            /// Reading Path can itself throw, so this returns null instead, keeping the warning
            /// logs in the catch block from failing.
            /// </summary>
            private static string TryGetPath(DirectoryEntry entry)
            {
                try
                {
                    return entry.Path;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// True only when the search result has a string DN equal, ignoring case, to the
            /// principal's DN. A missing or non-string DN gives false.
            /// </summary>
            private static bool DoesCachedGroupMatch(GroupPrincipal groupObj, SearchResult cachedGroup)
            {
                if (!cachedGroup.Properties.Contains(ATTR_distinguishedName))
                {
                    s_logger.WarnFormat("Group {0}({1})({2}) does not have DN property.", groupObj.Name, groupObj.Guid, groupObj.Sid);
                    return false;
                }

                var cachedGroupDn = cachedGroup.Properties[ATTR_distinguishedName][0] as string;
                if (cachedGroupDn == null)
                {
                    s_logger.WarnFormat("Group {0}({1})({2}) does not have a DN", groupObj.Name, groupObj.Guid, groupObj.Sid);
                    return false;
                }

                return cachedGroupDn.EqualsIgnoreCase(groupObj.DistinguishedName);
            }

            /// <summary>
            /// The DN is only used for logging and may be null. The groupType attribute is indexed
            /// directly, so it must be present. Convert.ChangeType widens the stored value to long
            /// for the flag tests.
            /// </summary>
            private static bool IsGroupUniversalOrGlobalSecurityGroup(GroupPrincipal groupPrincipal)
            {
                var groupEntry = (DirectoryEntry)groupPrincipal.GetUnderlyingObject();
                string groupDn = null;
                if (groupEntry.Properties.Contains(ATTR_distinguishedName))
                {
                    groupDn = (string)groupEntry.Properties[ATTR_distinguishedName][0];
                }
                // It must be a security group and a Global or Universal group
                var groupType = (long)Convert.ChangeType(groupEntry.Properties[ATTR_groupType][0], typeof(long));
                return IsGroupUniversalOrGlobalSecurityGroup(groupDn, groupType);
            }

            /// <summary>
            /// Bit 0x80000000 marks a security group. A value stored as a negative int keeps that
            /// bit after widening to long. For example, a security group with only the local flag
            /// set returns false here but true in the domain-local variant.
            /// </summary>
            public static bool IsGroupUniversalOrGlobalSecurityGroup(string groupDn, long groupType)
            {
                bool isSecurityGroup = (groupType & 0x80000000) != 0;
                bool isFlagGlobal = (groupType & (int)ADS_GROUP_TYPE.GLOBAL_GROUP) != 0;
                bool isFlagLocal = (groupType & (int)ADS_GROUP_TYPE.LOCAL_GROUP) != 0;
                bool isFlagUniversal = (groupType & (int)ADS_GROUP_TYPE.UNIVERSAL_GROUP) != 0;
                
                if (isSecurityGroup && (isFlagGlobal || isFlagUniversal))
                {
                    s_logger.DebugFormat("Group {0} is a global or universal security group. SG: {1}, G: {2}, DLG: {3}, UG: {4}", 
                        groupDn ?? "<null>", true, isFlagGlobal, isFlagLocal, isFlagUniversal);
                    return true;
                }

                s_logger.WarnFormat("Group {0} is not a global nor universal security group. SG: {1}, G: {2}, DLG: {3}, UG: {4}",
                    groupDn ?? "<null>", isSecurityGroup, isFlagGlobal, isFlagLocal, isFlagUniversal);
                return false;
            }

            /// <summary>
            /// Same reading of DN and groupType as the global/universal variant, but it calls the
            /// check that also accepts domain-local groups.
            /// </summary>
            private static bool IsGroupDomainLocalOrUniversalOrGlobalSecurityGroup(GroupPrincipal groupPrincipal)
            {
                var groupEntry = (DirectoryEntry)groupPrincipal.GetUnderlyingObject();
                string groupDn = null;
                if (groupEntry.Properties.Contains(ATTR_distinguishedName))
                {
                    groupDn = (string)groupEntry.Properties[ATTR_distinguishedName][0];
                }
                // It must be a security group and a Domain Local, Global or Universal group
                var groupType = (long)Convert.ChangeType(groupEntry.Properties[ATTR_groupType][0], typeof(long));
                return IsGroupDomainLocalOrUniversalOrGlobalSecurityGroup(groupDn, groupType);
            }

            /// <summary>
            /// Accepts a security group with any of the global, domain-local or universal flags
            /// set. A non-security group is rejected whatever its scope flags are.
            /// </summary>
            public static bool IsGroupDomainLocalOrUniversalOrGlobalSecurityGroup(string groupDn, long groupType)
            {
                bool isSecurityGroup = (groupType & 0x80000000) != 0;
                bool isFlagGlobal = (groupType & (int)ADS_GROUP_TYPE.GLOBAL_GROUP) != 0;
                bool isFlagLocal = (groupType & (int)ADS_GROUP_TYPE.LOCAL_GROUP) != 0;
                bool isFlagUniversal = (groupType & (int)ADS_GROUP_TYPE.UNIVERSAL_GROUP) != 0;
                
                if (isSecurityGroup && (isFlagGlobal || isFlagUniversal || isFlagLocal))
                {
                    s_logger.DebugFormat("Group {0} is a domain local or global or universal security group. SG: {1}, G: {2}, DLG: {3}, UG: {4}", 
                        groupDn ?? "<null>", true, isFlagGlobal, isFlagLocal, isFlagUniversal);
                    return true;
                }

                s_logger.WarnFormat("Group {0} is not a domain local nor global nor universal security group. SG: {1}, G: {2}, DLG: {3}, UG: {4}",
                    groupDn ?? "<null>", isSecurityGroup, isFlagGlobal, isFlagLocal, isFlagUniversal);
                return false;
            }

            /// <summary>
            /// Appends the GUID of each object named in memberOf to glist. It skips blank DNs and
            /// DNs already in dnList (compared ignoring case), and it never adds to dnList. If
            /// memberOf is absent, both lists are left untouched.
            /// </summary>
            internal static void FillInDirectGroupMemberships(DirectoryEntry userObject, List<Guid> glist, List<string> dnList)
            {
                if (!userObject.Properties.Contains(ATTR_memberOf))
                {
                    s_logger.DebugFormat("User object {0} does not conatint memberOf attribute.", userObject.Name);
                    return;
                }
                
                foreach (var dn in userObject.Properties[ATTR_memberOf])
                {
                    var memberDn = (string)dn;
                    if (string.IsNullOrWhiteSpace(memberDn))
                        continue;

                    if (dnList != null && dnList.Contains(memberDn, StringComparer.OrdinalIgnoreCase))
                        continue;

                    s_logger.DebugFormat("Found a DN. Resolving object from DN {0}", memberDn);
                    // Each resolved entry is disposed after its GUID is read. A null result is
                    // logged and skipped.
                    using (var entry = ADHelper.GetObjectByDN(memberDn))
                    {
                        if (entry == null)
                        {
                            s_logger.WarnFormat("Unable to resolve DN {0} to object.", memberDn);
                            continue;
                        }
                        s_logger.DebugFormat("Resolved DN {0} to object {1}({2}). Adding to groups list.", memberDn, entry.Name, entry.Guid);
                        glist.Add(entry.Guid);
                    }
                }
            }

            /// <summary>
            /// Looks the user up by userPrincipalName first and falls back to samAccountName.
            /// Returns null when both are empty.
            /// </summary>
            private static UserPrincipal GetUserPrincipalFromDirectoryEntry(PrincipalContext ctx, SerializedDirectoryEntry sde)
            {
                var principalName = sde[ATTR_userPrincipalName];
                if (!string.IsNullOrEmpty(principalName))
                {
                    return UserPrincipal.FindByIdentity(ctx, IdentityType.UserPrincipalName, principalName);
                }
                var samAccountName = sde["samAccountName"];
                if (!string.IsNullOrEmpty(samAccountName))
                {
                    return UserPrincipal.FindByIdentity(ctx, IdentityType.SamAccountName, samAccountName);
                }
                return null;
            }
        }
    }
}
