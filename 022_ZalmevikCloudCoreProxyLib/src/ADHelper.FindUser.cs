/*
 * Locates Active Directory user objects by several identifiers and reads account state and group
 * membership from them. User lookups go through Search or SearchFromDomainController with escaped
 * LDAP filters. The sAMAccountName path tries domain\name, then name@domain, then the service
 * domain or the whole forest, and stops at the first hit. The GC-based variants first resolve a DN
 * through ADObjectDnResolver and then read only that object with a base-scope search. A cached DN
 * in m_userCache lets a lookup go straight to one object, and the entry is evicted when the fresh
 * result disagrees; other helpers decode userAccountControl, accountExpires, logonHours and
 * lockoutTime, and collect a principal's groups as GUID and DN pairs.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Zalmevik.Garratia.Core;
using Zalmevik.Dravonex.Core;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static partial class ADHelper
    {
        /// <summary>
        /// Tries up to three sAMAccountName lookups in a fixed order and returns the first non-null
        /// result, or null. Every stage is skipped when the FindUserBysAMAccountName setting is
        /// false (default true), so that setting alone turns this method into a null return. Each
        /// attempt runs inside a LintBall Drop callback that assigns the captured userObject, and a
        /// separate "Hit" entry is deposited only when that attempt found an object.
        /// </summary>
        private static SearchResult FindUserObjectBySamAccountName(string username, string[] attributeList, bool requireWriteable)
        {
            SearchResult userObject = null;

            // Try AD lookup by samAccountName '\' syntax, e.g., domain\username
            if (username.Contains("\\") && Settings.GetBool("FindUserBysAMAccountName", true))
            {
                int c = username.IndexOf("\\");
                string nbDomain = username.Substring(0, c);
                string samName = username.Substring(c + 1);
                LintBall.Build("ADHelper").Get("GetUserObject/sAMAccountNameSlash").Drop(() =>
                {
                    userObject = FindUserObjectFromSamAccountName(samName, nbDomain, attributeList, requireWriteable);
                });
                if (userObject != null)
                {
                    LintBall.Build("ADHelper").Get("GetUserObject/sAMAccountNameSlash/Hit", Lint.Style.Completion).Deposit();
                }
            }

            // Try AD lookup by samAccountName '@' syntax, e.g., username@domain
            if (userObject == null && username.Contains("@") && Settings.GetBool("FindUserBysAMAccountName", true))
            {
                // Reached only when the backslash stage found nothing. Here the domain follows the
                // first "@": "user1@CORP" gives samName "user1" and nbDomain "CORP", which is
                // passed as the domain name to the four-argument lookup.
                int c = username.IndexOf("@");
                string nbDomain = username.Substring(c + 1);
                string samName = username.Substring(0, c);
                LintBall.Build("ADHelper").Get("GetUserObject/sAMAccountNameAt").Drop(() =>
                {
                    userObject = FindUserObjectFromSamAccountName(samName, nbDomain, attributeList, requireWriteable);
                });
                if (userObject != null)
                {
                    LintBall.Build("ADHelper").Get("GetUserObject/sAMAccountNameAt/Hit", Lint.Style.Completion).Deposit();
                }
            }

            // Try AD lookup by samAccountName in service domain
            if (userObject == null && Settings.GetBool("FindUserBysAMAccountName", true))
            {
                // The last stage searches with the whole username string, including any "\" or "@"
                // part, so a name the first two stages missed is searched here verbatim.
                LintBall.Build("ADHelper").Get("GetUserObject/sAMAccountNameProxyDomain").Drop(() =>
                {
                    string domainName = Settings.DomainName;
                    // When no service domain is configured, the GC-based DN lookup runs first
                    // unless UseGcBasedSearch is false, and the forest-wide filter search runs
                    // only if that produced nothing.
                    if (string.IsNullOrEmpty(domainName))
                    {
                        if (Settings.GetBool("UseGcBasedSearch", true))
                        {
                            userObject = FindUserObjectFromSamAccountNameByGc(username, attributeList, requireWriteable);
                        }

                        if (userObject == null)
                        {
                            // We were unable to figure out the domain in which the agent is running.
                            // Take an old approach of trying to find the user throughout all domains where object is accessible from.
                            s_logger.WarnFormat("Using old non-GC based search by sAMAccountName");
                            userObject = FindUserObjectFromSamAccountName(username, attributeList, requireWriteable);
                        }
                    }
                    else
                    {
                        // With a configured domain, only domain controllers of that domain are
                        // queried; this overload logs and swallows its own errors and returns null
                        // on failure.
                        userObject = FindUserObjectFromSamAccountName(username, domainName, attributeList, requireWriteable);
                    }
                });
                if (userObject != null)
                {
                    LintBall.Build("ADHelper").Get("GetUserObject/sAMAccountNameProxyDomain/Hit", Lint.Style.Completion).Deposit();
                }
            }

            return userObject;
        }


        /// <summary>
        /// Get User Object from cache which is much faster if a cache entry exists
        /// </summary>
        /// <param name="username"></param>
        /// <param name="attributeList"></param>
        /// <param name="requireWriteable"></param>
        /// <returns></returns>
        private static SearchResult FindUserObjectFromCachedInfo(string username, string[] attributeList, bool requireWriteable)
        {
            SearchResult userObject = null;
            GenericKeyedObjectCacheEntry<UserCache> cacheEntry;
            UserCache cachedUserInfoValue = null;
            if (m_userCache.TryGetValue(username, out cacheEntry))
            {
                cachedUserInfoValue = cacheEntry.Value;
            }
            if (cachedUserInfoValue != null)
            {
                try
                {
                    // Reads the single object at the cached DN with a base-scope search. Only
                    // domain controllers of the cached domain are used, and only writeable ones
                    // when requireWriteable is true, with a second predicate matching the cached
                    // server. ThrowOnNoDC makes the absence of a matching controller surface as
                    // DomainControllerNotFoundException, which is handled below.
                    userObject = SearchFromDomainController(SearchProtocol.Ldap,
                            dcInfo => IsDomainControllerInDomain(dcInfo, cachedUserInfoValue.DomainName)
                                && IsDomainControllerWriteable(dcInfo, requireWriteable),
                            dcInfo => IsDomainController(dcInfo, cachedUserInfoValue.Server),
                            DCSelectionOption.ThrowOnNoDC,
                            cachedUserInfoValue.DN,
                            searcher =>
                            {
                                searcher.SearchScope = SearchScope.Base;
                                // A null attributeList loads no explicit attributes instead of
                                // throwing.
                                foreach (string attr in attributeList ?? Enumerable.Empty<string>())
                                    searcher.PropertiesToLoad.Add(attr);
                            })
                        .FirstOrDefault();

                    // The fresh result is compared to the cached record through UserCache.Equals.
                    // On a mismatch the entry is evicted and null is returned, so the caller falls
                    // back to a full lookup.
                    if (!cachedUserInfoValue.Equals(userObject))
                    {
                        s_logger.DebugFormat("SearchResult not equal to the cachedUserInfoValue. Invalidate the userache entry");
                        m_userCache.Remove(username);
                        userObject = null;
                    }
                }
                catch (DomainControllerNotFoundException)
                {
                    // In every exception path the result stays null but the cache entry is left in
                    // place; only the mismatch branch above removes it.
                    s_logger.WarnFormat("Cannot find domain controller for domain {0}. Cached user becomes invalid.", cachedUserInfoValue.DomainName);
                }
                catch (COMException ex)
                {
                    // LDAP_NO_SUCH_OBJECT means nothing exists at the cached DN and is logged at
                    // Info level; any other COM error is logged as an error.
                    if (ex.ErrorCode == LDAP_NO_SUCH_OBJECT)
                    {
                        s_logger.InfoFormat("Cached user can no longer be found: {0}", cachedUserInfoValue);
                    }
                    else
                    {
                        s_logger.ErrorFormat("Cached user '{0}' appears to be invalid: {1}", cachedUserInfoValue, ex);
                    }
                }
                catch (Exception ex)
                {
                    s_logger.ErrorFormat("Cached user '{0}' appears to be invalid: {1}", cachedUserInfoValue, ex);
                }
            }

            return userObject;
        }

        /// <summary>
        /// Searches the group object itself with the given filter (base scope).
        /// </summary>
        /// <param name="searchRootDn">Distinguished name of group to list</param>
        /// <param name="filter">LDAP filter expression</param>
        /// <param name="attributeList">Attributes to retrieve</param>
        /// <param name="requireWriteable">Whether results must come from a writeable domain controller</param>
        /// <returns>Return search object</returns>
        public static IEnumerable<SearchResult> FindExplicitGroupMembers(
                string searchRootDn,
                string filter,
                string[] attributeList,
                bool requireWriteable)
        {
            // The domain comes from the group's own DN, so the search goes to that group's domain.
            // Together with the base scope below, the filter is tested against the group object
            // alone, and the result holds at most that one object.
            string domainName = ADUtility.DomainFromDN(searchRootDn);
            s_logger.DebugFormat(
                    "FindExplicitGroupMembers: searchRootDn={0}, domainName={1}, filter={2}",
                    searchRootDn,
                    domainName,
                    filter);

            // IncludeReadOnlyResults is the inverse of requireWriteable, the same mapping used by
            // every SearchOptions-based lookup here.
            var options = new ADHelper.SearchOptions
            {
                IncludeReadOnlyResults = !requireWriteable,
                SearchRootDN = searchRootDn,
                Filter = filter,
                PropertiesToLoad = attributeList,
                SearchScope = SearchScope.Base,
                DomainName = domainName
            };

            return Search(options);
        }

        /// <summary>
        /// Checks if the group is primary group for any user in AD.
        /// </summary>
        /// <param name="group">the group object</param>
        /// <param name="groupPath">the group path</param>
        /// <returns>Returns true when the group is primary group for any user else it is false.</returns>
        public static bool IsPrimaryGroup(DirectoryEntry group, string groupPath)
        {
            // The server part of groupPath, if any, is reused so the member search reaches the
            // same server as the group entry.
            string server = GetServerFromLdapPath(groupPath);
            // Only the first distinguishedName value is used; a missing attribute leaves groupDN
            // null.
            string groupDN = (string)(group.Properties.Contains(ATTR_distinguishedName) ? group.Properties[ATTR_distinguishedName][0] : null);

            // The search root is the domain root derived from the group's DN, because users whose
            // primaryGroupID points at the group can sit anywhere in the domain, not under the
            // group. A null DN keeps the root null.
            string searchRootDn = (groupDN == null) ? null : ADHelperUtil.DomainDnFromObjectDn(groupDN);

            string groupId = null;
            if (group.Properties.Contains(ATTR_objectSid))
            {
                // A user's primaryGroupID holds the RID of its primary group, so the binary
                // objectSid is turned into string form and reduced to its RID; for example, a SID
                // ending in "-1105" gives "1105".
                groupId = ADHelperUtil.GetRidFromSid(ADHelperUtil.SidBytesToSidString((byte[])group.Properties[ATTR_objectSid][0]));
            }
            // A size limit of 1 stops the directory after the first match, since only existence
            // matters. When the DN or SID is missing, the helper yields nothing and the result is
            // false.
            return FindMemberDnsByPrimaryGroupId(server, searchRootDn, groupId, 1).Count() > 0;
        }

        /// <summary>
        /// This is an iterator, so nothing below runs until the caller enumerates the result,
        /// including the null checks and their warnings. Stopping enumeration early still disposes
        /// the root entry, searcher and result collection through the using blocks. A null
        /// searchRootDn or primaryGroupId yields an empty sequence.
        /// </summary>
        public static IEnumerable<SearchResult> FindMemberDnsByPrimaryGroupId(
                string server,
                string searchRootDn,
                string primaryGroupId,
                int? sizeLimit)
        {
            if (searchRootDn == null)
            {
                s_logger.WarnFormat("searchRootDn is null");
            }
            else if (primaryGroupId == null)
            {
                s_logger.WarnFormat("primaryGroupId is null");
            }
            else
            {
                string searchRootPath = server == null ? string.Format("LDAP://{0}", searchRootDn) : string.Format("LDAP://{0}/{1}", server, searchRootDn);

                // The RID is escaped before it enters the filter, so characters such as "*" or ")"
                // cannot change the query.
                string newFilter = string.Format("(&(objectClass=user)(primaryGroupID={0}))", ADUtils.EscapeSearchFilterLiteral(primaryGroupId));

                s_logger.DebugFormat("FindMemberDnsByPrimaryGroupId: searchRootPath={0}, primaryGroupId={1}, sizeLimit={2}", searchRootPath, primaryGroupId, sizeLimit.HasValue ? sizeLimit.Value : -1);

                using (DirectoryEntry searchRoot = ADUtility.NewDirectoryEntry(searchRootPath))
                using (DirectorySearcher searcher = new DirectorySearcher(searchRoot, newFilter, new[] { ADHelper.ATTR_distinguishedName }))
                {
                    // A nonzero PageSize turns on paged results, so more entries than the server's
                    // per-query limit can come back; SizeLimit still caps the total when one is
                    // given.
                    searcher.PageSize = 500;

                    if (sizeLimit.HasValue)
                    {
                        searcher.SizeLimit = sizeLimit.Value;
                    }

                    using (SearchResultCollection searchResults = searcher.FindAll())
                    {
                        int resultCount = 0;
                        foreach (SearchResult result in searchResults)
                        {
                            ++resultCount;
                            yield return result;
                        }

                        // This count is logged only when the caller enumerates to the end.
                        s_logger.DebugFormat("Found {0} primary members", resultCount);
                    }
                }
            }
        }

        /// <summary>
        /// Get the user objects by UPN
        /// </summary>
        /// <param name="upn">The UPN for the user to find</param>
        /// <param name="attributeList">Attribute in result object to return</param>
        /// <param name="requireWriteable">Whether results must come from a writeable domain controller</param>
        /// <returns>SearchResult object or null</returns>
        private static SearchResult FindUserObjectFromUpn(string upn, string[] attributeList, bool requireWriteable)
        {
            s_logger.Debug("GetUserObjectFromUpn(" + upn + ")");
            // The UPN is escaped for the filter. Search gets no domain or root, so its default
            // scope applies, and SizeLimit 1 returns at most the first match.
            string safeUpn = upn == null ? null : ADUtils.EscapeSearchFilterLiteral(upn);
            var options = new ADHelper.SearchOptions
            {
                IncludeReadOnlyResults = !requireWriteable,
                Filter = string.Format("(&(objectCategory=Person)(objectClass=user)(userPrincipalName={0}))", safeUpn),
                PropertiesToLoad = attributeList,
                SizeLimit = 1
            };

            return Search(options).FirstOrDefault();
        }

        /// <summary>
        /// Get the user objects by GC. This is faster than directly calling AD if UPN resolved domain's DC/GC is on high latency network
        /// </summary>
        /// <param name="upn">The UPN for the user to find</param>
        /// <param name="attributeList">Attribute in result object to return</param>
        /// <param name="requireWriteable">Whether results must come from a writeable domain controller</param>
        /// <returns>SearchResult object or null</returns>
        private static SearchResult FindUserObjectFromUpnByGc(string upn, string[] attributeList, bool requireWriteable)
        {
            s_logger.Debug("FindUserObjectFromUpnByGc(" + upn + ")");
            SearchResult result = null;

            // Makes at most two attempts. The resolver is called with true on the first pass and
            // false on the second, and the loop ends early when the resolver returns null or a
            // search finds the object.
            for (int i = 0; i < 2; i++)
            {
                string dn = ADObjectDnResolver.GetDnByUpn(upn, i == 0);
                if (dn == null)
                    break;

                // The DN is split into the domain FQDN, which picks the domain to query, and the
                // object name, which becomes the base-scope search root. Only that one object is
                // read, and the filter just checks that it is a person-category user.
                IDictionary<LdapPathPart, string> ldapInfo = ADUtility.ParseLdapPath(dn);
                string domainName = ldapInfo[LdapPathPart.Fqdn];
                string searchRootDn = ldapInfo[LdapPathPart.ObjectName];

                var options = new ADHelper.SearchOptions
                {
                    IncludeReadOnlyResults = !requireWriteable,
                    Filter = "(&(objectCategory=Person)(objectClass=user))",
                    PropertiesToLoad = attributeList,
                    DomainName = domainName,
                    SearchRootDN = searchRootDn,
                    SearchScope = SearchScope.Base,
                    SizeLimit = 1
                };

                try
                {
                    result = Search(options).FirstOrDefault();
                }
                catch (DirectoryServicesCOMException ex)
                {
                    // A DN that no longer resolves gives LDAP_NO_SUCH_OBJECT, which is logged and
                    // leaves result null so the next attempt runs. Any other directory error
                    // propagates to the caller.
                    if (ex.ErrorCode == LDAP_NO_SUCH_OBJECT)
                    {
                        s_logger.DebugFormat("Object not found by domainName: {0}, searchRootDn: {1}, filter: {2}", domainName, searchRootDn, options.Filter);
                    }
                    else
                    {
                        throw;
                    }
                }

                if (result != null)
                    break;

                s_logger.DebugFormat("FindUserObjectFromUpnByGc: {0} attempt failed. Stale DN value in DnCache?", i);
            }

            // Produces "Object NOT found by upn ..." when result is null and "Object found by upn
            // ..." otherwise.
            s_logger.DebugFormat("FindUserObjectFromUpnByGc: Object{0}found by upn {1}", result == null ? " NOT " : " ", upn);
            return result;
        }
        /// <summary>
        /// Get the user objects by Email
        /// </summary>
        /// <param name="email">The external ID of the user stored in AD mail property</param>
        /// <param name="attributeList">Attribute in result object to return</param>
        /// <param name="requireWriteable">Whether results must come from a writeable domain controller</param>
        /// <returns>SearchResult object or null</returns>
        private static SearchResult FindUserObjectFromEmail(string email, string[] attributeList, bool requireWriteable)
        {
            s_logger.DebugFormat("GetUserobjectFromEmail({0})", email);
            // Same pattern as the UPN lookup, but it matches the mail attribute; Search's default
            // scope applies and at most one result is returned.
            string safeEmail = email == null ? null : ADUtils.EscapeSearchFilterLiteral(email);
            ADHelper.SearchOptions options = new ADHelper.SearchOptions
            {
                IncludeReadOnlyResults = !requireWriteable,
                Filter = string.Format("(&(objectCategory=Person)(objectClass=user)(mail={0}))", safeEmail),
                PropertiesToLoad = attributeList,
                SizeLimit = 1
            };

            return Search(options).FirstOrDefault();
        }

        /// <summary>
        /// Find the user object from all domain controllers seen from the forest. It is relatively slow especially across domains.
        /// </summary>
        /// <param name="samAccountName">The sAMAccountName of the user to find</param>
        /// <param name="attributeList">Attribute in result object to return</param>
        /// <param name="requireWriteable">Whether results must come from a writeable domain controller</param>
        /// <returns>SearchResult object or null</returns>
        private static SearchResult FindUserObjectFromSamAccountName(string samAccountName, string[] attributeList, bool requireWriteable)
        {
            s_logger.Debug("GetUserObjectFromSamAccountName(" + samAccountName + ")");

            // This is the forest-wide variant: no domain or root is set, so Search's default scope
            // decides where to look. It has no exception handling, so errors reach the caller; in
            // FindUserObjectBySamAccountName that is inside the LintBall callback.
            string safeSamAccountName = ADUtils.EscapeSearchFilterLiteral(samAccountName);
            var options = new ADHelper.SearchOptions()
            {
                IncludeReadOnlyResults = !requireWriteable,
                Filter = string.Format("(&(objectCategory=Person)(objectClass=user)(sAMAccountName={0}))", safeSamAccountName),
                PropertiesToLoad = attributeList,
                SizeLimit = 1
            };

            return Search(options).FirstOrDefault();
        }

        /// <summary>
        /// Get the user object by sAMAccountName, resolving its DN through the GC first so that
        /// only the user's own domain is searched.
        /// </summary>
        /// <param name="samAccountName">sAMAccountName, not a DOMAIN\Username</param>
        /// <param name="attributeList">list of attributes to get from user object</param>
        /// <param name="requireWriteable">Whether results must come from a writeable domain controller</param>
        /// <returns>A object or null</returns>
        private static SearchResult FindUserObjectFromSamAccountNameByGc(string samAccountName, string[] attributeList, bool requireWriteable)
        {
            s_logger.Debug("FindUserObjectFromSamAccountNameByGc(" + samAccountName + ")");

            SearchResult result = null;

            // Unlike the UPN variant, the name is escaped before it reaches the resolver, and the
            // unescaped form appears only in the final log line.
            string safeSamAccountName = ADUtils.EscapeSearchFilterLiteral(samAccountName);
            for (int i = 0; i < 2; i++)
            {
                string dn = ADObjectDnResolver.GetDnBySAMAccountName(safeSamAccountName, i == 0);
                if (dn == null)
                    break;

                IDictionary<LdapPathPart, string> ldapInfo = ADUtility.ParseLdapPath(dn);
                string domainName = ldapInfo[LdapPathPart.Fqdn];
                string searchRootDn = ldapInfo[LdapPathPart.ObjectName];

                var options = new ADHelper.SearchOptions
                {
                    IncludeReadOnlyResults = !requireWriteable,
                    Filter = "(&(objectCategory=Person)(objectClass=user))",
                    PropertiesToLoad = attributeList,
                    DomainName = domainName,
                    SearchRootDN = searchRootDn,
                    SearchScope = SearchScope.Base,
                    SizeLimit = 1
                };

                try
                {
                    result = Search(options).FirstOrDefault();
                }
                catch (DirectoryServicesCOMException ex)
                {
                    // A stale DN is logged and leads to the second attempt; other directory errors
                    // are rethrown.
                    if (ex.ErrorCode == LDAP_NO_SUCH_OBJECT)
                    {
                        s_logger.DebugFormat("Object not found by domainName: {0}, searchRootDn: {1}, filter: {2}", domainName, searchRootDn, options.Filter);
                    }
                    else
                    {
                        throw;
                    }
                }

                if (result != null)
                    break;

                s_logger.DebugFormat("FindUserObjectFromSamAccountNameByGc: {0} attempt failed. Stale DN value in DnCache?", i);
            }

            s_logger.DebugFormat("FindUserObjectFromSamAccountNameByGc: Object{0}found by samAccountName {1}", result == null ? " NOT " : " ", samAccountName);
            return result;
        }

        /// <summary>
        /// Looks up the named domain through GetDomain and queries only its domain controllers.
        /// Every exception is caught and logged at Debug level, so any failure returns null just
        /// like not finding the user, which lets FindUserObjectBySamAccountName move on to its next
        /// stage.
        /// </summary>
        private static SearchResult FindUserObjectFromSamAccountName(
                string samAccountName,
                string domainName,
                string[] attributeList,
                bool requireWriteable)
        {
            s_logger.Debug("GetUserObjectFromSamAccountName(" + samAccountName + ", " + domainName + ")");

            string safeSamAccountName = ADUtils.EscapeSearchFilterLiteral(samAccountName);
            // Unlike the forest-wide variant, the filter omits objectCategory=Person, so any
            // object of class user matches; in Active Directory that class also covers computer
            // accounts.
            string filter = string.Format("(&(objectClass=user)(sAMAccountName={0}))", safeSamAccountName);

            SearchResult result = null;

            try
            {
                // Sets the filter, a one-result limit and the requested attributes on the searcher
                // that SearchFromDomainController passes in; a null attributeList adds nothing.
                Action<DirectorySearcher> updateSearcher = (searcher) =>
                    {
                        searcher.Filter = filter;
                        searcher.SizeLimit = 1;
                        foreach (var attr in attributeList ?? Enumerable.Empty<string>())
                            searcher.PropertiesToLoad.Add(attr);
                    };
                var domain = GetDomain(domainName);
                // The controller predicate compares against the FQDN from the domain record
                // returned by GetDomain, not against the domainName argument itself.
                string fqdn = domain.Get<string>(DomainFields.Fqdn, null);
                result = SearchFromDomainController(SearchProtocol.Ldap,
                            dcInfo => IsDomainControllerInDomain(dcInfo, fqdn) && IsDomainControllerWriteable(dcInfo, requireWriteable),
                            DCSelectionOption.ThrowOnNoDC,
                            updateSearcher)
                            .FirstOrDefault();
            }
            catch (DomainControllerNotFoundException)
            {
                s_logger.DebugFormat("No domain controller available to find user by samAccountName {0}\\{1}", domainName, samAccountName);
            }
            catch (COMException ex)
            {
                // LDAP_REFERRAL is logged as a likely permission issue and LDAP_SERVER_DOWN as an
                // unreachable server; any other COM error gets a generic message. All of them
                // return null.
                if (ex.ErrorCode == LDAP_REFERRAL)
                {
                    s_logger.DebugFormat("Likely AD permission issue - COMException: Failed to find user by samAccountName {0}\\{1}: {2}", domainName, samAccountName, ex);
                }
                else if (ex.ErrorCode == LDAP_SERVER_DOWN)
                {
                    s_logger.DebugFormat("COMException: {0} server is not operational: {1}", domainName, ex);
                }
                else
                {
                    s_logger.DebugFormat("COMException: Failed to find user by samAccountName (check AD permissions) {0}\\{1}: {2}", domainName, samAccountName, ex);
                }
            }
            catch (Exception ex)
            {
                s_logger.DebugFormat("Failed to find user by samAccountName {0}\\{1}: {2}", domainName, samAccountName, ex);
            }

            return result;
        }

        /// <summary>
        /// Bit 0x2 of userAccountControl is Active Directory's account-disabled flag: 514 (512 | 2)
        /// is disabled, 512 is not. When the attribute is absent, EnableWhenUACMissing decides,
        /// with true treating the user as enabled and false as disabled.
        /// </summary>
        private static bool IsAccountDisabled(DirectoryEntry userObject)
        {
            bool disabled = false;
            if (userObject.Properties.Contains(ATTR_userAccountControl))
            {
                int value = (int)userObject.Properties[ATTR_userAccountControl].Value;
                if (Convert.ToBoolean(value & 0x2))
                {
                    s_logger.DebugFormat("User currently disabled, userAccountControl value: {0}", value);
                    disabled = true;
                }
            }
            else
            {
                s_logger.ErrorFormat("User's {0} attribute is missing, using default value: {1}", ATTR_userAccountControl, Settings.EnableWhenUACMissing ? "UserEnabled" : "UserDisabled");
                if (!Settings.EnableWhenUACMissing)
                {
                    disabled = true;
                }
            }

            return disabled;
        }

        /// <summary>
        /// accountExpires is a Windows FILETIME, counted in 100-nanosecond intervals since 1601
        /// UTC. Here both long.MaxValue and 0 mean the account never expires: the first skips the
        /// check, and the second maps to DateTime.MaxValue. A missing attribute also counts as not
        /// expired.
        /// </summary>
        private static bool IsAccountExpired(DirectoryEntry userObject)
        {
            bool expired = false;
            long? accountExpires = GetLargeInteger(userObject, ATTR_accountExpires);
            if (accountExpires.HasValue)
            {
                s_logger.VerboseDebugFormat("accountExpires Value: {0}", accountExpires.Value);
                if (accountExpires.Value != long.MaxValue)
                {
                    try
                    {
                        DateTime expirationDateTimeUtc = accountExpires.Value == 0 ? DateTime.MaxValue : DateTime.FromFileTimeUtc(accountExpires.Value);
                        // Expired only when the expiration moment is strictly before now.
                        expired = (expirationDateTimeUtc < DateTime.UtcNow);
                        if (expired)
                        {
                            s_logger.DebugFormat("User account was expired since {0}", expirationDateTimeUtc);
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // A value beyond DateTime's range makes FromFileTimeUtc throw; that is
                        // logged and the account is treated as not expired.
                        s_logger.DebugFormat("Failed to parse accountExpires for user: {0}: {1}", userObject.Path, accountExpires.Value);
                    }
                }
            }

            return expired;
        }

        /// <summary>
        /// logonHours is 21 bytes, or 168 bits, one bit per hour of the week starting Sunday 00:00
        /// UTC. Each day takes three bytes, and bit n of a byte is hour n of its eight-hour block.
        /// A missing attribute allows logon at any time.
        /// </summary>
        private static bool IsInLogonHours(DirectoryEntry userObject)
        {
            bool allowed = true;
            if (userObject.Properties.Contains(ATTR_logonHours))
            {
                byte[] logonHours = userObject.Properties[ATTR_logonHours].Value as byte[];
                DateTime nowUtc = DateTime.UtcNow;
                // For Tuesday 13:00 UTC, index = 2*3 + 13/8 = 7 and the bit is 13 % 8 = 5, so mask
                // 0x20 of byte 7 decides. The largest index, Saturday 23:00, is 6*3 + 2 = 20.
                int index = (int)nowUtc.DayOfWeek * 3 + nowUtc.Hour / 8;
                allowed = (logonHours[index] & (1 << (nowUtc.Hour % 8))) != 0;
                if (!allowed)
                {
                    s_logger.DebugFormat("Not in allowed logon hours: 0x{0}", string.Join("", logonHours.Select(x => x.ToString("X2"))));
                }
            }

            return allowed;
        }

        /// <summary>
        /// An account is locked while lockoutTime plus the domain's LockoutDuration is still in the
        /// future. unlockTime stays -1 unless the account is locked; then it holds the unlock
        /// moment as UTC DateTime ticks. With no domain policy, or with lockoutTime missing or 0,
        /// the account counts as unlocked, and conversion errors are logged and leave it unlocked.
        /// </summary>
        private static bool IsAccountLocked(DirectoryEntry userObject, out long unlockTime)
        {
            bool locked = false;
            unlockTime = -1;
            // The lockout policy is taken from the domain of the user's own path.
            DomainPolicyCache domainPolicy = GetDomainPolicy(ADUtility.DomainFromDN(userObject.Path));
            long? lockoutTime = GetLargeInteger(userObject, ATTR_lockoutTime);
            if (domainPolicy != null && lockoutTime.HasValue)
            {
                try
                {
                    s_logger.VerboseDebugFormat("lockoutTime Value: {0}", lockoutTime.Value);
                    if (lockoutTime.Value != 0)
                    {
                        // For a lockout at 10:00 UTC with a 30-minute duration, unlockAtUtc is
                        // 10:30; a check at 10:15 reports locked with unlockTime set to the ticks
                        // of 10:30.
                        DateTime unlockAtUtc = DateTime.FromFileTimeUtc(lockoutTime.Value) + domainPolicy.LockoutDuration;
                        locked = (unlockAtUtc > DateTime.UtcNow);
                        if (locked)
                        {
                            unlockTime = unlockAtUtc.Ticks;
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_logger.DebugFormat("Failed to parse pwdLastSet for user: {0}: {1}", userObject.Path, ex);
                }
            }

            return locked;
        }

        /// <summary>
        /// UseOldGetGroupMethod forces GetAuthorizationGroups. Otherwise a blank
        /// ActiveDirectoryGroupsLookupMode gives GetTokenGroupsDirectly, and other text is trimmed
        /// and parsed case-insensitively, so " gettokengroupsdirectly " works. Unparsable text, or
        /// a value of Unknown, falls back to GetTokenGroupsDirectly with a warning.
        /// </summary>
        public static GroupsLookupMode GetGroupsLookupMode()
        {
            if (Settings.UseOldGetGroupMethod)
            {
                return GroupsLookupMode.GetAuthorizationGroups;
            }
            else
            {
                string setting = Settings.ActiveDirectoryGroupsLookupMode;
                if (string.IsNullOrWhiteSpace(setting))
                {
                    return GroupsLookupMode.GetTokenGroupsDirectly;
                }
                else
                {
                    setting = setting.Trim();
                    GroupsLookupMode lookupMode;
                    if (Enum.TryParse<GroupsLookupMode>(setting, true, out lookupMode) && lookupMode != GroupsLookupMode.Unknown)
                    {
                        return lookupMode;
                    }
                    else
                    {
                        s_logger.WarnFormat(
                            "GroupsLookupMode could not be parsed, using default lookup mode of {0}",
                            GroupsLookupMode.GetTokenGroupsDirectly);
                        return GroupsLookupMode.GetTokenGroupsDirectly;
                    }
                }
            }
        }

        /// <summary>
        /// Collects group GUIDs and DNs for a user or computer principal. The lists are created
        /// outside the LintBall callback and assigned to the out parameters after it, so a failure
        /// inside the callback is logged and the caller still gets any groups added before it.
        /// dnList can be shorter than objectIdList, because tuples with a null DN add only their
        /// GUID.
        /// </summary>
        private static void GetUserOrComputerGroupDnAndObjectIds(
                AuthenticablePrincipal userOrComputerPrincipal,
                out List<Guid> groupObjectIdList,
                out List<string> groupDnList)
        {
            List<Guid> objectIdList = new List<Guid>();
            List<string> dnList = new List<string>();

            LintBall.Build("ADHelper").Get("CrammedGroups/FromPrincipal").Drop(() =>
            {
                try
                {
                    var lookupMode = GetGroupsLookupMode();
                    IEnumerable<Tuple<Guid, string>> query;
                    // The pattern leaves principal null for anything that is not a UserPrincipal,
                    // such as a computer principal, and that null later keeps computers out of the
                    // GetAuthorizationGroups branch.
                    if (userOrComputerPrincipal as UserPrincipal is var principal && principal != null)
                    {
                        s_logger.DebugFormat("Principal {0} to get groups is a user principal", principal.DistinguishedName);
                    }
                    else
                    {
                        s_logger.DebugFormat(
                            "Principal {0} to get groups is a computer principal. .Net class: {1}",
                            userOrComputerPrincipal.DistinguishedName,
                            userOrComputerPrincipal.GetType().Name);
                    }

                    // All three token-group modes share this branch.
                    if (lookupMode == GroupsLookupMode.GetTokenGroupsForUserObject
                        || lookupMode == GroupsLookupMode.GetTokenGroupsForSyntheticUserObject
                        || lookupMode == GroupsLookupMode.GetTokenGroupsDirectly)
                    {
                        // With SkipDnExpansionForTokenGroups only GUIDs are read and every tuple
                        // has a null DN, so dnList stays empty. Otherwise each group's
                        // DirectoryEntry is converted and then disposed by
                        // GetObjectGuidAndDnAndDispose.
                        if (Settings.SkipDnExpansionForTokenGroups)
                        {
                            query = UserGroupHelper.GetTokenGroupObjectGuids(userOrComputerPrincipal)
                                .Select(groupGuid => new Tuple<Guid, string>(groupGuid, null));
                        }
                        else
                        {
                            query = UserGroupHelper.GetTokenGroupDirectoryEntries(userOrComputerPrincipal)
                                .Select(GetObjectGuidAndDnAndDispose)
                                .Where(objectIdAndDn => objectIdAndDn != null);
                        }
                    }
                    else if (lookupMode == GroupsLookupMode.GetAuthorizationGroups && principal != null)
                    {
                        // GetAuthorizationGroups is used only for user principals, and groups
                        // without a DN are dropped before conversion.
                        query = principal.GetAuthorizationGroups().Where(g => g.DistinguishedName != null)
                            .Select(GetObjectGuidAndDnAndDispose)
                            .Where(objectIdAndDn => objectIdAndDn != null);
                    }
                    else
                    {
                        // This handles any other mode, and also a computer principal in
                        // GetAuthorizationGroups mode: SearchResults from GetUserGroupMember are
                        // converted by GetObjectGuidAndDn without disposal.
                        query = GetUserGroupMember(userOrComputerPrincipal, s_crammedGroupListAttributs)
                            .Select(GetObjectGuidAndDn)
                            .Where(objectIdAndDn => objectIdAndDn != null);
                    }

                    // The queries are lazy, so all directory work happens here as ForEach
                    // enumerates them. Null tuples were already removed by the Where calls above.
                    ProxyOperationContext.ForEach(query, CancellationToken.None, objectIdAndDn =>
                    {
                        s_logger.DebugFormat("Adding group with objectGuid {0} and dn {1} to list", objectIdAndDn.Item1, objectIdAndDn.Item2 ?? "<null>");
                        objectIdList.Add(objectIdAndDn.Item1);
                        if (objectIdAndDn.Item2 != null)
                        {
                            dnList.Add(objectIdAndDn.Item2);
                        }
                    });
                }
                catch (OperationCanceledException ex)
                {
                    s_logger.WarnFormat("OperationCanceledException caught: {0}", ex);
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Error getting group list. Error is {0}", ex);
                }
            });

            groupObjectIdList = objectIdList;
            groupDnList = dnList;
            s_logger.DebugFormat(
                    "Added {0} group guids and {1} group DNs for {2} (DN: {3}, Sid: {4}, Guid: {5}).",
                    objectIdList.Count,
                    dnList.Count,
                    userOrComputerPrincipal.Name,
                    userOrComputerPrincipal.DistinguishedName,
                    userOrComputerPrincipal.Sid,
                    userOrComputerPrincipal.Guid);
        }

        /// <summary>
        /// Converts one group entry into its GUID and DN, returning null when either is unavailable
        /// or reading them throws. The finally block disposes the entry on every path inside try,
        /// including the early null returns; a null entry returns before the try.
        /// </summary>
        private static Tuple<Guid, string> GetObjectGuidAndDnAndDispose(DirectoryEntry directoryEntry)
        {
            if (directoryEntry == null)
            {
                s_logger.WarnFormat("Directory entry is null");
                return null;
            }

            try
            {
                Guid guidValue = directoryEntry.Guid;
                if (guidValue == Guid.Empty)
                {
                    s_logger.WarnFormat("Unable to get Guid for group {0}({1})", directoryEntry.Name, directoryEntry.Path);
                    return null;
                }

                string dn = directoryEntry.Properties.Contains(ATTR_distinguishedName) ? (string)directoryEntry.Properties[ATTR_distinguishedName][0] : null;
                // Both the distinguishedName value and the entry path go to GetDn, whose result is
                // the DN used; a blank result drops the group.
                dn = GetDn(dn, directoryEntry.Path);
                if (string.IsNullOrWhiteSpace(dn))
                {
                    s_logger.WarnFormat("Unable to get DistinguishedName for group {0}({1}, {2})", directoryEntry.Name, guidValue, directoryEntry.Path);
                    return null;
                }

                return new Tuple<Guid, string>(guidValue, dn);
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat(
                        "Unable to get Guid or dn for entry {0}. Path:{1}, Guid:{2}. Exception: {3}",
                        directoryEntry.Name,
                        directoryEntry.Path,
                        directoryEntry.Guid,
                        ex);
                return null;
            }
            finally
            {
                directoryEntry.Dispose();
            }
        }

        /// <summary>
        /// Does the same conversion for a SearchResult, without disposal.
        /// </summary>
        private static Tuple<Guid, string> GetObjectGuidAndDn(SearchResult searchResult)
        {
            if (searchResult == null)
            {
                s_logger.WarnFormat("SearchResult is null.");
                return null;
            }

            try
            {
                // objectGuid comes back as raw bytes. The first byte[] value becomes a Guid, and a
                // missing value leaves Guid.Empty, which returns null below. An array that is not
                // 16 bytes makes the Guid constructor throw, and the catch turns that into null.
                Guid guidValue = searchResult.Properties[ATTR_objectGuid].OfType<byte[]>().Select(b => new Guid(b)).FirstOrDefault();
                if (guidValue == Guid.Empty)
                {
                    s_logger.WarnFormat("Unable to get Guid for group {0}", searchResult.Path);
                    return null;
                }

                string dn = searchResult.Properties.Contains(ATTR_distinguishedName) ? (string)searchResult.Properties[ATTR_distinguishedName][0] : null;
                dn = GetDn(dn, searchResult.Path);
                if (string.IsNullOrWhiteSpace(dn))
                {
                    s_logger.WarnFormat("Unable to get DistinguishedName for group {0}({1})", guidValue, searchResult.Path);
                    return null;
                }

                return new Tuple<Guid, string>(guidValue, dn);
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat(
                        "Unable to get Guid or dn for entry. Path:{0}, Exception: {1}",
                        searchResult.Path,
                        ex);
                return null;
            }
        }
    }
}
