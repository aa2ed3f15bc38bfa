using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net.NetworkInformation;
using Zalmevik.Dravonex.Core;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using Domain = System.DirectoryServices.ActiveDirectory.Domain;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// This class was designed to easily search user/computer objects in AD using their LDAP search functions.
    /// It also utilizes our AD cache service.
    /// </summary>

    public static partial class ADHelper
    {
        #region Helper Functions

        /// <summary>
        /// Iterator, so nothing binds or searches until the caller enumerates. UseDomainController
        /// picks one server from the DCs matching the predicate, with isPreferredDC passed as its
        /// preferred-DC test, and hands that server name to the callback. setSearcher then sets the
        /// filter, scope and properties on the bound searcher. updateServerUsed is optional and
        /// receives the server name.
        /// </summary>
        private static IEnumerable<SearchResult> SearchFromDomainController(SearchProtocol protocol, 
            Func<DataEntity, bool> predicate, 
            Func<DataEntity, bool> isPreferredDC,
            DCSelectionOption option, 
            string searchRootDN,
            Action<DirectorySearcher> setSearcher,
            Action<string> updateServerUsed)
        {
            var searchPredicate = predicate;
            // A GC search may only go to DCs flagged as global catalogs. A DC with no IsGC value
            // defaults to false, so it is left out.
            if (protocol == SearchProtocol.GC)
            {
                searchPredicate = (dcInfo => dcInfo.Get(DomainControllerFields.IsGC, false) && predicate(dcInfo));
            }

            // Declared outside the try so the finally can dispose it. Because this is an iterator,
            // the finally runs when enumeration ends or when the caller disposes the enumerator
            // early, as FirstOrDefault does.
            DirectorySearcher searcher = null;
            try 
            {
                string serverBeingUsed = null;
                // The callback is the only place searcher and serverBeingUsed are set. If it never
                // runs, searcher stays null and the "No DC available" branch is taken.
                UseDomainController(searchPredicate, isPreferredDC, option, server =>
                {
                    string url;
                    switch (protocol)
                    {
                        case SearchProtocol.GC:
                            url = "GC://";
                            break;
                        default:
                            url = "LDAP://";
                            break;
                    }
                    url += server;
                    // With an empty root DN the URL is just protocol plus server, so the searcher
                    // binds to that server's default root.
                    if (!string.IsNullOrEmpty(searchRootDN))
                    {
                        url = $"{url}/{ADUtility.EscapeForLdapPath(searchRootDN)}";
                    }

                    searcher = BindDirectorySearcherFromDomainController(url);
                    serverBeingUsed = server;
                });

                if (searcher != null)
                {
                    // Must run after binding and before FindAll, so the caller's filter and scope
                    // apply to this searcher.
                    setSearcher(searcher);
                    if (updateServerUsed != null) updateServerUsed(serverBeingUsed);
                    s_logger.DebugFormat("Searching {1} from {0} using server {2}", searcher.SearchRoot.Path, searcher.Filter, serverBeingUsed);
                    // The result collection stays open while results are yielded and is disposed
                    // once the loop ends or the enumerator is disposed.
                    using (var searchResults = searcher.FindAll())
                    {
                        var resultCount = 0;
                        foreach (SearchResult result in searchResults)
                        {
                            s_logger.VerboseDebugFormat("Result: {0}", result.Path);
                            resultCount++;
                            // Results stream one at a time, so the count logged below covers only
                            // what the caller actually consumed.
                            yield return result;
                        }
                        s_logger.DebugFormat("Found {0} results", resultCount);
                    }
                }
                else
                {
                    s_logger.DebugFormat("No DC available for search");
                }
            }
            finally
            {
                if (searcher != null)
                {
                    searcher.Dispose();
                    searcher = null;
                }

            }
        }

        private static bool UsingWhiteListedDomainControllers()
        {
            // A non-empty whitelist turns off the direct-bind fallback in
            // SearchFromUndiscoveredDomains.
            return Settings.ActiveDirectoryWhiteListedDomainControllers.Length > 0;
        }

        /// <summary>Performs search if domain is not discovered. Specifically, this is for trusting domains from another forest.</summary>
        private static IEnumerable<SearchResult> SearchFromUndiscoveredDomains(string domainName, Action<DirectorySearcher> setSearcher)
        {
            // An empty root DN binds at the root of the named domain.
            return SearchFromUndiscoveredDomains(domainName, "", setSearcher);
        }

        /// <summary>Performs search if domain is not discovered. Specifically, this is for trusting domains from another forest.</summary>
        private static IEnumerable<SearchResult> SearchFromUndiscoveredDomains(string domainName, string searchRootDN, Action<DirectorySearcher> setSearcher)
        {
            // With whitelisted DCs configured, no bind by domain name is tried and the sequence is
            // empty.
            if (UsingWhiteListedDomainControllers())
            {
                yield break;
            }

            // The fallback is off unless the setting enables it. When off, the caller just gets no
            // results.
            if (!Settings.ActiveDirectorySearchUndiscoveredDomains)
            {
                yield break;
            }

            s_logger.WarnFormat("Cannot find domain '{0}' in cache. Attempting to bind directly by the domain name.", domainName);
            // The URL names the domain itself rather than a DC taken from the cache.
            var searchRootUrl = "LDAP://" + domainName;
            if (!string.IsNullOrEmpty(searchRootDN))
            {
                searchRootUrl = $"{searchRootUrl}/{ADUtility.EscapeForLdapPath(searchRootDN)}";
            }
            using (var searchRoot = ADUtility.NewDirectoryEntryWithoutServerBind(searchRootUrl))
            using (var searcher = ADUtility.GetDirectorySearcher(searchRoot))
            {
                // Bind failures surface here as COMException. "Server down" ends the sequence
                // quietly with no results. Any other error is logged and rethrown to whoever is
                // enumerating.
                try
                {
                    ValidateDirectoryEntry(searchRoot);
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    if (ADUtility.IsServerDown(e))
                    {
                        s_logger.DebugFormat("Failed binding to {0} due to server down: {1}", searchRootUrl, e);
                        yield break;
                    }
                    s_logger.WarnFormat("Failed binding to {0}: {1}", searchRootUrl, e);
                    throw;
                }
                // The caller's search settings are applied only after the bind has been validated.
                setSearcher(searcher);
                using (var searchResults = searcher.FindAll())
                {
                    foreach (SearchResult result in searchResults)
                    {
                        yield return result;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one lazy sequence by concatenating per-domain and per-forest searches. No
        /// directory traffic happens until the result is enumerated, and each concatenated search
        /// runs only when enumeration reaches it.
        /// </summary>
        private static IEnumerable<SearchResult> Search(SearchOptions options)
        {
            IEnumerable<SearchResult> searchResults = Enumerable.Empty<SearchResult>();
            SearchOptions searchOptions = new SearchOptions(options);

            // Distinct reads objectGUID, so it is added whenever the caller limited the property
            // list. A null or empty list is left alone.
            if (searchOptions.PropertiesToLoad != null && searchOptions.PropertiesToLoad.Count>0)
            {
                searchOptions.PropertiesToLoad.Add(ATTR_objectGuid);
            }

            bool shouldSearchGC = false;
            // No domain name given: unless SearchGCOnly is set, each eligible domain is searched
            // over LDAP on DCs in the current site. Then every eligible forest is searched through
            // its global catalog. With SearchGCOnly, shouldSearchGC stays false and the forest
            // results are not deduplicated.
            if (String.IsNullOrEmpty(searchOptions.DomainName))
            {
                if (!searchOptions.SearchGCOnly)
                {
                    shouldSearchGC = true;
                    // Search all domains in the current site.
                    var currentSiteName = ADUtility.GetCurrentSiteName();
                    foreach (DataEntity domainInfo in ADUtility.Environment.GetDomains(r=>true))
                    {
                        // Domains of the current forest are always included. Domains of other
                        // forests are included only when the caller asks for trusted forests and
                        // foreign forest discovery is enabled. A missing IsCurrentForest flag
                        // counts as false.
                        if (domainInfo.Get(DomainFields.IsCurrentForest, false) || (searchOptions.IncludeTrustedForests && Settings.ActiveDirectoryDiscoverForeignForests))
                        {
                            var fqdn = domainInfo.Get<string>(DomainFields.Fqdn);
                            searchResults = searchResults.Concat(
                                searchOptions.SearchFromDomainController(
                                    "DOMAIN " + fqdn + " AT SITE " + currentSiteName,
                                    SearchProtocol.Ldap,
                                    dcInfo =>
                                        IsDomainControllerInSite(dcInfo, currentSiteName) &&
                                        IsDomainControllerInDomain(dcInfo, fqdn)));
                        }
                    }
                }
                // Search all forests.
                foreach (DataEntity forestInfo in ADUtility.Environment.GetForests(v=>true))
                {
                    // Uses the same eligibility rule as for domains, applied to the forest entry's
                    // own flags.
                    if (forestInfo.Get(ForestFields.IsCurrentForest, false) || (searchOptions.IncludeTrustedForests && Settings.ActiveDirectoryDiscoverForeignForests))
                    {
                        var forestName = forestInfo.Get<string>(ForestFields.Name);
                        searchResults = searchResults.Concat(
                            searchOptions.SearchFromDomainController(
                                "FOREST " + forestName,
                                SearchProtocol.GC,
                                dcinfo => IsDomainControllerInForest(dcinfo, forestName)));
                    }
                }
            }
            else
            {
                s_logger.DebugFormat("searchOptions.DomainName={0}", searchOptions.DomainName);

                // Search only the specific domain.
                // The domain may be an NETBIOS name.
                var matchingDomains = ADUtility.Environment.GetDomains(domainInfo =>
                {
                    var fqdn = domainInfo.Get<string>(DomainFields.Fqdn);
                    var netbios = domainInfo.Get<string>(DomainFields.NetBiosName);
                    return String.Equals(searchOptions.DomainName, fqdn, StringComparison.OrdinalIgnoreCase) ||
                           String.Equals(searchOptions.DomainName, netbios, StringComparison.OrdinalIgnoreCase);
                });
                var matchingFqdnDomains = new List<string>();
                foreach (DataEntity domainInfo in matchingDomains)
                {
                    var fqdn = domainInfo.Get<string>(DomainFields.Fqdn);
                    var forestName = domainInfo.Get<string>(DomainFields.ForestName);
                    var namingContext = domainInfo.Get<string>(DomainFields.NamingContext);
                    matchingFqdnDomains.Add(fqdn);
                    var opt = new SearchOptions(searchOptions);
                    if (opt.SearchRootDN == null)
                        opt.SearchRootDN = namingContext;
                    // Each matching domain gets an LDAP search on a DC of that domain. Every match
                    // is searched, even when there are several.
                    searchResults = searchResults.Concat(
                        searchOptions.SearchFromDomainController(
                            "DOMAIN " + fqdn,
                            SearchProtocol.Ldap,
                            dcInfo => IsDomainControllerInDomain(dcInfo, fqdn)));

                    // Optionally also queries the forest's global catalog. Results are kept only
                    // when the domain derived from the result path equals this FQDN exactly as
                    // strings. This marks the whole result set for deduplication, because the same
                    // object may come back from both LDAP and GC.
                    if (Settings.GetBool("AD.SearchGcWhenDomainNameIsSpecified", false))
                    {
                        shouldSearchGC = true;
                        s_logger.DebugFormat("shouldSearchGcWhenDomainNameIsSpecified is set to True");
                        var searchResultsFromDomain = 
                            searchOptions.SearchFromDomainController(
                                "FOREST " + forestName,
                                SearchProtocol.GC,
                                dcInfo => IsDomainControllerInForest(dcInfo, forestName));
                        searchResults = searchResults.Concat(
                            searchResultsFromDomain.Where(
                                result => string.Equals(fqdn, ADUtility.DomainFromDN(result.Path))));
                    }
                }
                // Zero matches means the name is not in the cache, so a direct bind by that name
                // is attempted. Several matches are all searched, with only a warning logged.
                if (matchingFqdnDomains.Count == 0)
                {
                    // When server search the domain out of domain role (for example trusting forest ...)
                    // the domain will not be included in the cache
                    // and the search will fail.
                    // In that case, just try to search directly.
                    searchResults = searchResults.Concat(
                        SearchFromUndiscoveredDomains(searchOptions.DomainName, searchOptions.SearchRootDN, searchOptions.SetSearcher));
                }
                else if (matchingFqdnDomains.Count > 1)
                {
                    s_logger.WarnFormat("More than one domain found with name {0}: {1}", searchOptions.DomainName, String.Join(", ", matchingFqdnDomains));
                }
            }
            // Deduplication is applied only when GC searches were added to the sequence.
            if (shouldSearchGC)
            {
                return Distinct(searchResults);
            }
            return searchResults;
        }

        // There might be duplicate results from performing both LDAP and GC searches.
        private static IEnumerable<SearchResult> Distinct(IEnumerable<SearchResult> source)
        {
            s_logger.DebugFormat("Running Distinct");
            var foundIds = new HashSet<Guid>();
            foreach (SearchResult searchResult in source)
            {
                Guid objectGuid = Guid.Empty;
                if (searchResult.Properties[ATTR_objectGuid] != null && searchResult.Properties[ATTR_objectGuid].Count>0)
                {
                    // objectGUID comes back as a byte array, and its first value is turned into a
                    // Guid.
                    objectGuid = new Guid((Byte[])(searchResult.Properties[ATTR_objectGuid][0]));
                }
                if (objectGuid == Guid.Empty)
                {
                    s_logger.ErrorFormat("Failed to read object GUID of {0}. Duplicated results could be returned.", searchResult.Path);
                    yield return searchResult;
                }
                else
                {
                    // The GUID is recorded right after the yield, when the caller asks for the
                    // next item, so a later copy from another server is skipped.
                    if (!foundIds.Contains(objectGuid))
                    {
                        yield return searchResult;
                        foundIds.Add(objectGuid);
                    }
                }
            }
        }
        

        private static bool IsDomainInForest(DataEntity domainInfo, string forestName) 
        {
            // Compares case-insensitively. Two null forest names compare as equal.
            var domainForestName = domainInfo.Get<string>(DomainFields.ForestName);
            return String.Equals(forestName, domainForestName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsDomainControllerInSite(DataEntity dcInfo, string siteName)
        {
            // A null site means no site restriction, so every DC passes.
            if (siteName == null)
                return true;
            var dcSiteName = dcInfo.Get<string>(DomainControllerFields.SiteName);
            return String.Equals(siteName, dcSiteName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsDomainControllerInForest(DataEntity dcInfo, string forestName)
        {
            var dcForestName = dcInfo.Get<string>(DomainControllerFields.ForestName);
            return String.Equals(forestName, dcForestName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsDomainControllerInDomain(DataEntity dcInfo, String fqdn)
        {
            return ADUtility.IsDomainControllerInDomain(dcInfo, fqdn);
        }

        private static bool IsDomainControllerWriteable(DataEntity dcInfo, bool requireWriteable)
        {
            // If no write access is needed, any DC passes. Otherwise the DC passes only when
            // IsReadOnly is explicitly false, because a missing flag defaults to true and is
            // treated as read-only.
            return !requireWriteable || !dcInfo.Get(DomainControllerFields.IsReadOnly, true);
        }

        private static bool IsDomainController(DataEntity dcInfo, string serverName)
        {
            // Compares names case-insensitively, so "DC1" matches "dc1".
            var dcServerName = dcInfo.Get<string>(DomainControllerFields.Name);
            return String.Equals(serverName, dcServerName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPreferredServer(DataEntity dcInfo, string[] preferredServers)
        {
            // A null list matches nothing. The first matching name ends the loop and logs which
            // server was preferred for the DC's domain.
            if (preferredServers != null)
            {
                foreach (string serverName in preferredServers)
                {
                    if (IsDomainController(dcInfo, serverName))
                    {
                        var fqdn = dcInfo.Get<string>(DomainControllerFields.DomainName);
                        s_logger.DebugFormat("Preferred server for domain {0}: {1}", fqdn, serverName);
                        return true;
                    }
                }
            }
            return false;
        }

        private static string GetDefaultNamingContext()
        {
            // The RootDSE entry is disposed once defaultNamingContext has been read as a string.
            using (var root = GetCurrentDomainRootDse())
            {
                return root.Properties[ATTR_defaultNamingContext].Value.ToString();
            }
        }

        private static DirectoryEntry GetCurrentDomainRootDse()
        {
            return GetDomainRootDse(Domain.GetCurrentDomain().Name);
        }

        private static DirectoryEntry GetDomainRootDse(string domainName)
        {
            DirectoryEntry rootDse = null;
            // Asks for a DC of the named domain with ThrowOnNoDC. The returned DirectoryEntry
            // belongs to the caller, who must dispose it, as GetDefaultNamingContext does.
            UseDomainController(dcInfo => IsDomainControllerInDomain(dcInfo, domainName), DCSelectionOption.ThrowOnNoDC, server =>
            {
                var url = "LDAP://" + server + "/RootDSE";
                rootDse = ADUtility.NewDirectoryEntry(url);
            });
            return rootDse;
        }
        #endregion

        /// <summary>
        /// Pages through results of group membership searches using the same parms as the group membership search
        /// Using paged searches means I don't have to handle GC or LDAP lookups, cross domain calculation and deal with multiple domains and forest
        /// This is slower than LDAP searches when all the results are retrieved (because of the network architecture & speed) but much more efficient
        /// in terms of memory and additional processing by the user control
        /// </summary>
        public static PagedADGroupMemberSearchResult PagedGroupMemberSearch(PagedADGroupMemberSearch searchArguments)
        {
            // A page size of zero or less is rejected before any cache entry is created.
            if (searchArguments.PageSize <= 0)
            {
                throw new ArgumentException("PageSize (" + searchArguments.PageSize + ") must greater than 0.");
            }

            CachedADPagedGroupMemberSearch searchItem = null;

            // An empty SearchId starts a new cached search, stored in the shared cache under the
            // id that the new search item carries.
            if (string.IsNullOrEmpty(searchArguments.SearchId))
            {
                searchItem = new CachedADPagedGroupMemberSearch(searchArguments);
                s_cachedGroupMemberSearches.Add(searchItem.SearchId, searchItem);
            }
            else
            {
                s_logger.DebugFormat("PagedGroupMemberSearch continuation request: GroupGuid={0}, GroupDn={1}, SearchId={2}", searchArguments.GroupGuid, searchArguments.GroupDn, searchArguments.SearchId);
                try
                {
                    // Continuation requests resume the cached search item, so NextPage carries on
                    // from where the previous call stopped.
                    searchItem = s_cachedGroupMemberSearches.Get(searchArguments.SearchId);
                }
                catch (KeyNotFoundException)
                {
                    // Cached search has been invalidated, start over
                    s_logger.DebugFormat("PagedGroupMemberSearch ID ({0}) not found. Starting new search with the same SearchId", searchArguments.SearchId);
                    // If the entry is gone, a new search is built from these arguments and stored
                    // with overwrite allowed, so paging restarts from the first page.
                    searchItem = new CachedADPagedGroupMemberSearch(searchArguments);
                    s_cachedGroupMemberSearches.Add(searchItem.SearchId, searchItem, true /* Allow overwrite of existing entry */);
                }
            }

            // When the returned page says the search does not continue, the cache entry is removed
            // right away so finished searches do not stay in the shared cache.
            var nextResult = searchItem.NextPage();

            if (!nextResult.Continues)
            {
                ClosePagedGroupMemberSearch(searchItem);
            }

            // MemberDns may be null, which is logged as zero results.
            s_logger.DebugFormat("PagedGroupMemberSearch {0} returning {1} results, continues: {2}", searchItem.SearchId, nextResult.MemberDns != null ? nextResult.MemberDns.Count : 0, nextResult.Continues);

            return nextResult;
        }

        public static void ClosePagedGroupMemberSearch(PagedADGroupMemberSearch searchArguments)
        {
            s_logger.DebugFormat("Closing out paged group member search: {0}", searchArguments.SearchId);
            // Removes the cached search by its id, which lets a caller abandon paging before the
            // last page.
            s_cachedGroupMemberSearches.Remove(searchArguments.SearchId);
        }

        private static SearchResult GetWriteableSearchResult(string path)
        {
            // Splits the path into protocol, server, FQDN and object DN. The DC must belong to the
            // path's domain and have IsReadOnly explicitly false; a missing flag counts as
            // read-only. The server named in the path is passed as the preferred DC, and
            // ThrowOnNoDC is used. A base-scope search at the object's DN returns that object, or
            // null.
            IDictionary<LdapPathPart, string> pathParts = ADUtility.ParseLdapPath(path);
            return SearchFromDomainController(
                    SearchProtocol.Ldap, 
                    dcInfo =>
                        IsDomainControllerInDomain(dcInfo, pathParts[LdapPathPart.Fqdn]) && 
                    !dcInfo.Get(DomainControllerFields.IsReadOnly, true),
                    dcInfo => IsDomainController(dcInfo, pathParts[LdapPathPart.Server]),
                    DCSelectionOption.ThrowOnNoDC, 
                    pathParts[LdapPathPart.ObjectName],
                    searcher => searcher.SearchScope = SearchScope.Base).FirstOrDefault();
        }

        /// <summary>
        /// Holds the two domain policy values, already converted to positive TimeSpans.
        /// </summary>
        class DomainPolicyCache
        {
            public TimeSpan MaxPwdAge        { get; set; }
            public TimeSpan LockoutDuration  { get; set; }
        }

        private static DomainPolicyCache GetDomainPolicy(String fqdn)
        {
            // Cached per FQDN. The TTL comes from AD.DomainPolicyCacheTTLSeconds and defaults to
            // 300 seconds. Any failure inside the factory, including a missing result, is logged,
            // and the factory returns null.
            return GetCachedValue(fqdn, DomainCacheKey.DomainPolicy,
                TimeSpan.FromSeconds(Settings.GetInt("AD.DomainPolicyCacheTTLSeconds", 300)),
                () => {
                    DomainPolicyCache result = null;
                    try
                    {
                        var searchResult =
                            SearchFromDomainController(
                                SearchProtocol.Ldap,
                                dcInfo => IsDomainControllerInDomain(dcInfo, fqdn),
                                DCSelectionOption.ThrowOnNoDC,
                                searcher => {
                                                // A base-scope search limited to
                                                // objectClass=domainDNS that loads only the two
                                                // policy attributes.
                                                searcher.Filter = "(objectClass=domainDNS)";
                                                searcher.PropertiesToLoad.Add(ATTR_maxPwdAge);
                                                searcher.PropertiesToLoad.Add(ATTR_lockoutDuration);
                                                searcher.SearchScope = SearchScope.Base;
                                }).FirstOrDefault();

                        // An absent attribute gives 0 here, which becomes a zero TimeSpan below.
                        var maxPwdAge = searchResult.Properties[ATTR_maxPwdAge].OfType<long>().FirstOrDefault();
                        var lockoutDuration = searchResult.Properties[ATTR_lockoutDuration].OfType<long>().FirstOrDefault();

                        result = new DomainPolicyCache
                        {
                            // https://docs.microsoft.com/en-us/windows/win32/adschema/a-maxpwdage says to negate the value
                            MaxPwdAge = (maxPwdAge == long.MinValue) ? TimeSpan.MaxValue : TimeSpan.FromTicks(-maxPwdAge),
                            LockoutDuration = (lockoutDuration == long.MinValue ) ? TimeSpan.FromSeconds(0) : TimeSpan.FromTicks(-lockoutDuration)
                        };
                        s_logger.DebugFormat("Setting domain policy cache for {0}: MaxPwdAge: {1}, LockoutDuration: {2}", fqdn, result.MaxPwdAge, result.LockoutDuration);
                    }
                    catch (Exception e)
                    {
                        s_logger.WarnFormat("Failed to load domain policy for {0}, Exception: {1}", fqdn, e);
                    }
                    return result;
                }
            );
        }

        /// <summary>Get attributes written to global catalog</summary>
        private static ICollection<string> GetGCAttributes(string fqdn)
        {
            s_logger.DebugFormat("GetGCAttributes for domain '{0}'", fqdn);
            // Cached per FQDN for Settings.GCAttributeCacheDuration seconds. Any failure is logged
            // and an empty array is returned, so callers never get null.
            return GetCachedValue(fqdn, DomainCacheKey.GCAttributes,
                TimeSpan.FromSeconds(Settings.GCAttributeCacheDuration),
                () => {
                    string[] attributes = null;
                    try
                    {
                        // The domain's forest name is looked up first, so that the schema is read
                        // from a global catalog DC in that forest.
                        var domainByFqdn = GetDomainByFqdn(fqdn);
                        var forestName = domainByFqdn?.Get<string>(DomainFields.ForestName);
                        UseDomainController(
                            dcInfo => IsDomainControllerInForest(dcInfo, forestName) && dcInfo.Get(DomainControllerFields.IsGC, false),
                            DCSelectionOption.ThrowOnNoDC,
                            server => {
                                DirectoryContext context = new DirectoryContext(DirectoryContextType.DirectoryServer, server);
                                using (GlobalCatalog gc = GlobalCatalog.GetGlobalCatalog(context))
                                {
                                    // Keeps only the names of schema properties flagged as
                                    // replicated to the global catalog.
                                    attributes = gc.FindAllProperties().OfType<ActiveDirectorySchemaProperty>().Where(p => p.IsInGlobalCatalog).Select(p => p.Name).ToArray();
                                }
                            });
                    }
                    catch(Exception ex)
                    {
                        s_logger.Error(string.Format("Faild to GetGlobalCatalogAttributes for domain '{0}'", fqdn), ex);
                    }
                    if (attributes == null) attributes = new string[] { };
                    return attributes;
                });
        }

        private static void GetAttributeValuesFromObject(
            SearchProtocol protocol,
            IDictionary<LdapPathPart, string> pathParts,
            string[] attributes,
            Action<string, List<string>> action)
        {
            // Returns without doing anything when the path already uses the requested protocol, so
            // only cross-protocol reads go on to query a DC.
            if (pathParts[LdapPathPart.Protocol] == "GC://" && protocol == SearchProtocol.GC)
            {
                return;
            }
            if (pathParts[LdapPathPart.Protocol] == "LDAP://" && protocol == SearchProtocol.Ldap)
            {
                return;
            }
            // DCSelectionOption.None is used here, so having no DC ends in the empty-result
            // warning below. The server named in the path is passed as the preferred DC.
            var entries =
                SearchFromDomainController(
                    protocol,
                    dcInfo => IsDomainControllerInDomain(dcInfo, pathParts[LdapPathPart.Fqdn]),
                    dcInfo => IsDomainController(dcInfo, pathParts[LdapPathPart.Server]),
                    DCSelectionOption.None,
                    pathParts[LdapPathPart.ObjectName],
                    searcher =>
                    {
                        searcher.SearchScope = SearchScope.Base;
                        // With a null attribute list, nothing is added to PropertiesToLoad.
                        foreach (var attr in attributes??Enumerable.Empty<string>())
                        {
                            searcher.PropertiesToLoad.Add(attr);
                        }
                    }); // only load request attributes
            var searchResult = entries.FirstOrDefault();
            if (searchResult != null)
            {
                var serialized = SerializeDirectoryEntry(searchResult, attributes);
                // Visits the requested attributes in order, or every serialized attribute when
                // none were requested. action is called only for attributes present in the
                // serialized result; absent ones are skipped.
                foreach (var attrName in attributes == null ? serialized.Properties.Keys : (IEnumerable<string>)attributes)
                {
                    if (serialized.Properties.ContainsKey(attrName))
                    {
                        action(attrName, serialized.Properties[attrName]);
                    }
                }
            }
            else
            {
                s_logger.WarnFormat("Failed to load {0} from {1}", pathParts[LdapPathPart.All], protocol);
            }
        }

        private static SearchResult FindUserObject(string username, string[] attributeList, bool requireWriteable)
        {
            // The whole lookup is timed under "GetUserObject". An empty or null username returns
            // null without searching.
            return LintBall.Build("ADHelper").Get("GetUserObject").Drop(() =>
            {
                if (string.IsNullOrEmpty(username))
                {
                    return null;
                }
                s_logger.DebugFormat("GetUserObject({0}{1}, writeable:{2})", 
                    username,
                    attributeList != null && attributeList.Any() ? string.Format(", [{0}]", attributeList.Select(p => "\"" + p + "\"").Aggregate((i1, i2) => i1 + ", " + i2)) : "",
                    requireWriteable);

                // uSNChanged is added whenever an explicit list lacks it. Array.Resize allocates a
                // new array, so the caller's array stays unchanged. A null list stays null.
                if (attributeList != null && !attributeList.Contains(ATTR_uSNChanged))
                {
                    var attrCount = attributeList.Length;
                    Array.Resize(ref attributeList, attrCount + 1);
                    attributeList[attrCount] = ATTR_uSNChanged;
                }

                SearchResult result = null;
                // The cached user info is tried first. A hit still goes through the store into
                // m_userCache below.
                LintBall.Build("ADHelper").Get("GetUserObject/Cached").Drop(() =>
                {
                    result = FindUserObjectFromCachedInfo(username, attributeList, requireWriteable);
                });
                if (result != null)
                {
                    s_logger.DebugFormat("Found user {0} from user cache", username);
                    LintBall.Build("ADHelper").Get("GetUserObject/Cached/Hit", Lint.Style.Counter).Deposit();
                }

                var skipLastSearch = false;
                if (result == null)
                {
                    // A name containing "$" goes straight to a sAMAccountName lookup, and the
                    // final sAMAccountName attempt is skipped so it is not run twice.
                    if (username.Contains("$"))
                    {
                        result = FindUserObjectBySamAccountName(username, attributeList, requireWriteable);
                        skipLastSearch = true;
                    }

                    // Names containing "@" are tried as a UPN through the global catalog, then as
                    // a UPN by another lookup, then as an email address, each step only if the
                    // previous one found nothing and its setting allows it. For example, "x@y"
                    // with all settings on can reach all three before the final attempt.
                    if (Settings.GetBool("UseGcBasedSearch", true))
                    {
                        if (result == null && username.Contains("@") && Settings.GetBool("FindUserByUpn", true))   // has @ so it may be UPN
                        {
                            LintBall.Build("ADHelper").Get("GetUserObject/UpnByGc").Drop(() =>
                            {
                                result = FindUserObjectFromUpnByGc(username, attributeList, requireWriteable);
                            });
                            if (result != null)
                            {
                                LintBall.Build("ADHelper").Get("GetUserObject/UpnByGc/Hit", Lint.Style.Counter).Deposit();
                            }
                        }
                    }

                    if (result == null && username.Contains("@") && Settings.GetBool("FindUserByUpn", true))   // has @ so it may be UPN
                    {
                        LintBall.Build("ADHelper").Get("GetUserObject/Upn").Drop(() =>
                        {
                            result = FindUserObjectFromUpn(username, attributeList, requireWriteable);
                        });
                        if (result != null)
                        {
                            LintBall.Build("ADHelper").Get("GetUserObject/Upn/Hit", Lint.Style.Counter).Deposit();
                        }
                    }

                    if (result == null && username.Contains("@") && Settings.GetBool("FindUserByEmail", true))
                    {
                        LintBall.Build("ADHelper").Get("GetUserObject/Email").Drop(() =>
                        {
                            result = FindUserObjectFromEmail(username, attributeList, requireWriteable);
                        });
                        if (result != null)
                        {
                            LintBall.Build("ADHelper").Get("GetUserObject/Email/Hit", Lint.Style.Counter).Deposit();
                        }
                    }
                }

                // Do it in the last attempt
                if (result == null && !skipLastSearch)
                {
                    // The last attempt for every name that no earlier step resolved, unless the
                    // "$" path already tried it.
                    result = FindUserObjectBySamAccountName(username, attributeList, requireWriteable);
                }

                if (result == null)
                {
                    // A miss is counted and nothing is cached, so the next call repeats the full
                    // chain.
                    LintBall.Build("ADHelper").Get("GetUserObject/Miss", Lint.Style.Counter).Deposit();
                    return null;
                }

                // The result is cached under the username exactly as passed in, overwriting any
                // existing entry.
                UserCache info = UserCache.Create(result);
                m_userCache.Add(username, new GenericKeyedObjectCacheEntry<UserCache>(info), true /* Allow overwrite of existing entry */);
                s_logger.DebugFormat("Found user: {0}", result.Path);
                return result;
            } );
        }
    }
}
