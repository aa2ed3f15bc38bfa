/*
 * Holds shared pieces of a static Active Directory helper: caches, small key and option types, a
 * health check, and a searcher that finds every group a user belongs to, directly or through
 * nesting. The searcher starts from one directory entry, queries each known forest in parallel,
 * and raises an event once per newly found group, then repeats the search with those groups as the
 * new members. A shared set of seen distinguished names stops the recursion and removes duplicates
 * across the parallel branches. SearchOptions gathers filter, paging, scope and read-only
 * settings, applies them to a DirectorySearcher and runs the search against a domain controller
 * chosen by a predicate.
 */
using System;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using log4net;

using SearchResultCollection = System.DirectoryServices.SearchResultCollection;

namespace Zalmevik.Cloud.Core.ProxyLib {
  public static partial class ADHelper {
    private static readonly ILog s_logger = LogManager.GetLogger("ADHelper");

    /// <summary>
    /// Cache of group member searches keyed by string; entries live for the configured number of
    /// minutes (10 when the setting is absent), and the entry limit is int.MaxValue.
    /// </summary>
    private static readonly KeyedObjectCache<string, CachedADPagedGroupMemberSearch>
      s_cachedGroupMemberSearches = new KeyedObjectCache<string, CachedADPagedGroupMemberSearch>(
      TimeSpan.FromMinutes(Settings.GetInt("CachedADPagedGroupMemberSearchTtlInMinutes", 10)),
      int.MaxValue,
      true);

    /// <summary>
    /// Get the ObjectGuid and distinguishedName of a PrincipalGroup, and dispose the PrincipalGroup at last.
    /// </summary>
    /// <param name="groupPrincipal">PrincipalGroup to get ObjectGuid and distinguishedName from.</param>
    /// <returns>ObjectGuid and distinguishedName for group.</returns>
    private static Tuple<Guid, string> GetObjectGuidAndDnAndDispose(Principal groupPrincipal) {

      // A null principal returns before the try block, so nothing is disposed in that case.
      if (groupPrincipal == null) {
        s_logger.WarnFormat("GroupPrincipal is null.");
        return null;
      }
      try {
        // A principal with no Guid is treated as Guid.Empty and rejected below, so callers get
        // null rather than an empty Guid.
        Guid objectGuid = groupPrincipal.Guid ?? Guid.Empty;
        if (objectGuid == Guid.Empty) {
          s_logger.WarnFormat("Unable to get Guid for group {0}({1}, {2})", groupPrincipal.Name, groupPrincipal.DistinguishedName, groupPrincipal.SamAccountName);
          return null;
        }

        if (string.IsNullOrWhiteSpace(groupPrincipal.DistinguishedName)) {
          s_logger.WarnFormat("Unable to get DistinguishedName for group {0}({1}, {2})", groupPrincipal.Name, objectGuid, groupPrincipal.SamAccountName);
          return null;
        }

        // Both values are read before the finally block disposes the principal, so the tuple does
        // not depend on the disposed object.
        return new Tuple<Guid, string>(objectGuid, groupPrincipal.DistinguishedName);
      } catch (Exception ex) {
        s_logger.WarnFormat("Unable to get Guid or dn for entry {0}. Path:{1}, Guid:{2}. Exception: {3}", groupPrincipal.Name, groupPrincipal.DistinguishedName, groupPrincipal.Guid, ex);
        return null;
      }
      finally {
        // Runs on every path past the null check, including the early null returns and the catch,
        // so the caller must not touch the principal after this call.
        groupPrincipal.Dispose();
      }
    }
    private static string GetDn(string dn, string path) {
      if (string.IsNullOrWhiteSpace(dn)) {
        if (string.IsNullOrWhiteSpace(path)) {
          s_logger.WarnFormat("dn and path are null.");
          return null;
        }

        int eqPos = path.IndexOf("=", StringComparison.InvariantCulture);
        // No '=' at all (-1) or an '=' at index 0 gives no usable DN, so null is returned.
        if (eqPos <= 0) {
          dn = null;
        }
        else {
          // The search runs backwards from the '=' and stops at the slash just before the RDN.
          // With no slash, LastIndexOf gives -1 and the whole path is used.
          int slashPos = path.LastIndexOf("/", eqPos, StringComparison.InvariantCulture);
          dn = path.Substring(slashPos + 1);
        }
      }
      return dn;
    }

    /// <summary>
    /// Runs a full nested group search for the user and returns the groups found. A principal not
    /// backed by a DirectoryEntry yields an empty sequence.
    /// </summary>
    private static IEnumerable<SearchResult> GetUserGroupMember(AuthenticablePrincipal user, string[] attributes) {
      var userEntry = user.GetUnderlyingObject() as DirectoryEntry;
      if (userEntry != null) {
        using (var searcher = new GroupMemberSearcher(new AbstractDirectoryEntry(userEntry), default(CancellationToken), attributes)) {
          // The Found event fires from parallel forest and domain branches, so a concurrent bag
          // collects the results.
          var results = new ConcurrentBag<SearchResult>();
          searcher.Found += results.Add;
          // Search blocks until all forests and nested levels are done, so the bag is complete
          // before it is returned and the searcher is disposed.
          searcher.Search();
          return results;
        }
      }
      else {
        return Enumerable.Empty<SearchResult>();
      }
    }
    /// <summary>
    /// Returns NotApplicable when AD is not integrated. Otherwise it is Healthy unless the current
    /// forest name is null or reading rootDomainNamingContext from that forest's global catalog
    /// throws.
    /// </summary>
    public static HealthCheckResult HealthCheck() {
      if (!IsADIntegrated) {
        s_logger.DebugFormat("HealthCheck: The connector is not AD integrated. HealthCheck is not applicable");
        return new HealthCheckResult {
          Status = HealthCheckStatus.NotApplicable,
          Reason = "Not AD integrated"
        };
      }

      HealthCheckResult hcr = new HealthCheckResult() {
        Status = HealthCheckStatus.Healthy
      };

      try {
        string currentForestName = GetCurrentForest().Name;
        if (currentForestName != null) {
          // Binds to the RootDSE of the forest's global catalog, which checks that a GC server
          // answers.
          using (var directoryEntry = new DirectoryEntry(string.Format("GC://{0}/RootDSE", currentForestName))) {
            // query directly, no caching at all, otherwise it might always be normal behavior
            directoryEntry.RefreshCache(new[] { ATTR_rootDomainNamingContext });

            // The value is only logged; success of the read alone decides health.
            var rootDomainNamingContext = (string)(directoryEntry.Properties[ATTR_rootDomainNamingContext].Value);

            s_logger.DebugFormat("HealthCheck: rootDomainNamingContext={0}",
              rootDomainNamingContext);
          }
        } else {
          hcr.Status = HealthCheckStatus.Unhealthy;
          hcr.Reason = "currentForestName is NULL";
          s_logger.WarnFormat("HealthCheck: currentForestName is NULL!");
        }
      } catch (Exception ex) {
        // Every exception, including one from GetCurrentForest, is turned into an Unhealthy result
        // instead of being thrown to the caller.
        hcr.Status = HealthCheckStatus.Unhealthy;
        hcr.Reason = "Exception";
        hcr.Exception = ex.Message;
        s_logger.WarnFormat("HealthCheck: Unexpected exception caught and swallowed: {0}", ex);
      }

      return hcr;
    }


    private class DomainControllerFailureException : Exception {
      public DomainControllerFailureException(string message, Exception inner)
        : base(message, inner) {
      }
    }

    /// <summary>
    /// Cache key pairing a domain name with a DomainCacheKey. Equality ignores the case of the
    /// domain name, and the key kind must match exactly.
    /// </summary>
    private class InternalDomainCacheKey {
      public string DomainName { get; set; }
      public DomainCacheKey CacheKey { get; set; }

      public override bool Equals(object obj) {
        var other = obj as InternalDomainCacheKey;
        return other != null && string.Equals(DomainName, other.DomainName, StringComparison.OrdinalIgnoreCase) && CacheKey == other.CacheKey;
      }

      public override int GetHashCode() {
        // The hash concatenates the domain name with the key's string form.
        return string.Concat(DomainName, CacheKey).GetHashCode();
      }
    }


    /// <summary>
    /// Mutable bundle of search settings. The defaults are subtree scope, page size 500, no size
    /// limit, trusted forests and read-only DCs included, and tombstones excluded.
    /// </summary>
    private class SearchOptions {
      private ICollection<string> m_propertiesToLoad;
      public ICollection<string> PropertiesToLoad {
        get { return m_propertiesToLoad; }
        // A null assignment becomes an empty list, so PropertiesToLoad is never null after
        // construction.
        set { m_propertiesToLoad = value ?? new List<string>(); }
      }
      public string Filter { get; set; }
      public string SearchRootDN { get; set; }
      public string DomainName { get; set; }
      public bool IncludeTrustedForests { get; set; }
      public bool IncludeTombstoneObjects { get; set; }
      public bool IncludeReadOnlyResults { get; set; }
      public int PageSize { get; set; }
      public int SizeLimit { get; set; }
      public SearchScope SearchScope { get; set; }
      public SortOption SortOption { get; set; }
      public bool SearchGCOnly { get; set; }

      public SearchOptions() {
        PropertiesToLoad = new List<string>();
        IncludeTrustedForests = true;
        IncludeTombstoneObjects = false;
        IncludeReadOnlyResults = true;
        PageSize = 500;
        SizeLimit = 0;
        SearchScope = SearchScope.Subtree;
        SortOption = null;
      }

      /// <summary>
      /// Copy constructor. The property list is copied into a new List, so adding attributes to the
      /// copy leaves the source options unchanged.
      /// </summary>
      public SearchOptions(SearchOptions options) {
        PropertiesToLoad = new List<string>(options.PropertiesToLoad);
        Filter = options.Filter;
        SearchRootDN = options.SearchRootDN;
        DomainName = options.DomainName;
        IncludeTrustedForests = options.IncludeTrustedForests;
        IncludeTombstoneObjects = options.IncludeTombstoneObjects;
        IncludeReadOnlyResults = options.IncludeReadOnlyResults;
        PageSize = options.PageSize;
        SizeLimit = options.SizeLimit;
        SearchScope = options.SearchScope;
        SortOption = options.SortOption;
        SearchGCOnly = options.SearchGCOnly;
      }

      /// <summary>
      /// Reads a search root that may be null, a DN or a bare domain name. Only a null root keeps
      /// the search across trusted forests. Example: "OU=Sales,DC=example,DC=com" sets SearchRootDN
      /// and takes DomainName from the DN, while "example.com" sets only DomainName.
      /// </summary>
      public void ReadFromSearchRootString(string searchRoot) {
        if (searchRoot == null) {
          SearchRootDN = null;
          DomainName = null;
          IncludeTrustedForests = true;
        } else if (searchRoot.Contains("=")) {
          SearchRootDN = searchRoot;
          DomainName = ADUtility.DomainFromDN(searchRoot);
          IncludeTrustedForests = false;
        } else {  // looks like it's just a domain name
          SearchRootDN = null;
          DomainName = searchRoot;
          IncludeTrustedForests = false;
        }
      }

      /// <summary>
      /// Passed as a callback so that each DirectorySearcher built for a chosen domain controller
      /// receives these settings. Sort is only set when one was given.
      /// </summary>
      public void SetSearcher(DirectorySearcher searcher) {
        searcher.Filter = Filter;
        searcher.Tombstone = IncludeTombstoneObjects;
        searcher.PageSize = PageSize;
        searcher.SizeLimit = SizeLimit;
        searcher.SearchScope = SearchScope;
        if (SortOption != null) {
          searcher.Sort = SortOption;
        }
        foreach (string attr in PropertiesToLoad ?? Enumerable.Empty<string>()) {
          searcher.PropertiesToLoad.Add(attr);
        }
      }

      public IEnumerable<SearchResult> SearchFromDomainController(string logMessage, SearchProtocol protocol, Func<DataEntity, bool> predicate) {
        return SearchFromDomainController(logMessage, protocol, predicate, DCSelectionOption.None);
      }

      public IEnumerable<SearchResult> SearchFromDomainController(string logMessage, SearchProtocol protocol, Func<DataEntity, bool> predicate, DCSelectionOption option) {
        return SearchFromDomainController(logMessage, protocol, predicate, null, option, null);
      }

      /// <summary>
      /// Lazy iterator: nothing is searched until enumeration, and the closing count is logged only
      /// if the caller enumerates to the end.
      /// </summary>
      public IEnumerable<SearchResult> SearchFromDomainController(string logMessage, SearchProtocol protocol, Func<DataEntity, bool> predicate, Func<DataEntity, bool> isPreferredDC, DCSelectionOption option, Action<string> updateServerUsed) {
        var dcPred = predicate;
        // With Auto protocol, read-only DCs are excluded by filtering the DC predicate. A DC whose
        // IsReadOnly field is missing counts as read-only and is skipped.
        if (!IncludeReadOnlyResults && protocol == SearchProtocol.Auto) {
          dcPred = dcInfo => predicate(dcInfo) && !dcInfo.Get(DomainControllerFields.IsReadOnly, true);
        }

        s_logger.DebugFormat("Searching {0} - {1}, filter:{2}, readonly:{3}, sortoption:{4}", logMessage, protocol, Filter, IncludeReadOnlyResults, SortOption == null ? null : SortOption.PropertyName + " " + SortOption.Direction);
        // A null SearchRootDN is sent as an empty string.
        var result = ADHelper.SearchFromDomainController(protocol, dcPred, isPreferredDC, option, SearchRootDN ?? "", SetSearcher, updateServerUsed);
        int resultCount = 0;
        foreach(var r in result) {
          resultCount++;
          // Under the GC protocol, read-only exclusion cannot be done by DC choice, so each hit is
          // fetched again through its path by GetWriteableSearchResult.
          if (!IncludeReadOnlyResults && protocol == SearchProtocol.GC) {
            yield return GetWriteableSearchResult(r.Path);
          }
          else {
            yield return r;
          }
        }
        s_logger.DebugFormat("SearchFromDomainController found {0} results", resultCount);
      }
    }

    private static KeyedObjectCache<ADHelper.CacheKey, IKeyedObjectCacheEntry> m_cache = new KeyedObjectCache<ADHelper.CacheKey, IKeyedObjectCacheEntry>();
    private static KeyedObjectCache<InternalDomainCacheKey, IKeyedObjectCacheEntry> m_domainCache = new KeyedObjectCache<InternalDomainCacheKey, IKeyedObjectCacheEntry>();

    /// <summary>
    /// Attribute types keyed by attribute name, compared without regard to case.
    /// </summary>
    private static ConcurrentDictionary<string, ADAttributeType> m_attributeTypesCache = new ConcurrentDictionary<string, ADAttributeType>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// These attributes required to be get directly from GC for domain local group directReports.
    /// For some special case, users have membership in a cross-domain scenario, these users' direst reports are not fully loaded from GC.
    /// If we do not get these attributes from GC, it will only get partial directReports from AD DC for the domain local group with domain type.
    /// </summary>
    private static readonly string[] s_userAttributesRequiredFromGC = { "directReports" };

    /// <summary>
    /// These attributes are computed by the system and volatile, so we need to discard the cached value and refetch
    /// from an AD DC to ensure freshness
    /// </summary>
    private static readonly string[] s_attributesToBeRefreshed = { "msDS-User-Account-Control-Computed", "msDS-UserPasswordExpiryTimeComputed" };

    /// <summary>
    /// Attributes that are required when retrieve an AD object from the directory
    /// without knowing in which Domain the object belongs
    /// </summary>
    private static readonly string[] s_attributesRequiredOnFindingUserObject = { "userAccountControl", "lockoutTime", "pwdLastSet", "accountExpires" };

    /// <summary>
    /// Snapshot of a user search result: the server, domain and DN parsed from its LDAP path, plus
    /// uSNChanged when that attribute was loaded.
    /// </summary>
    private class UserCache {

      public string Server { get; set; }
      public string DomainName { get; set; }
      public string DN { get; set; }

      public long? uSNChanged { get; set; }

      public static UserCache Create(SearchResult entry) {
        IDictionary<LdapPathPart, string> ldapParts = ADUtility.ParseLdapPath(entry.Path);
        var ret = new UserCache();

        ret.Server = ldapParts[LdapPathPart.Server];
        ret.DomainName = ldapParts[LdapPathPart.Fqdn];
        ret.DN = ldapParts[LdapPathPart.ObjectName];

        if (entry.Properties[ATTR_uSNChanged] != null && entry.Properties[ATTR_uSNChanged].Count > 0) {
          // uSNChanged stays null when the attribute was not returned, and Equals treats that as
          // never matching.
          ret.uSNChanged = (long)entry.Properties[ATTR_uSNChanged][0];
        }

        return ret;
      }

      /// <summary>
      /// True only when domain and DN match without regard to case and both uSNChanged values are
      /// equal. A snapshot without uSNChanged never equals anything, so the cached user is always
      /// treated as changed.
      /// </summary>
      public bool Equals(SearchResult entry) {
        if (entry == null) {
          return false;
        }

        UserCache other = Create(entry);
        if (string.Equals(DomainName, other.DomainName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(DN, other.DN, StringComparison.OrdinalIgnoreCase)) {
          if (null != uSNChanged) {
            return uSNChanged == other.uSNChanged;
          }
        }

        return false;
      }

      public override string ToString() {
        return $"Server: {Server}, DN: {DN}, uSNChanged: {uSNChanged}";
      }
    }

    private static KeyedObjectCache<string, GenericKeyedObjectCacheEntry<UserCache>> m_userCache = new KeyedObjectCache<string, GenericKeyedObjectCacheEntry<UserCache>>();

    static readonly string[] s_crammedGroupListAttributs = {
      "objectguid", "objectsid", "distinguishedName", "sAMAccountName", "userPrincipalName", "name"
    };

    /// <summary>
    /// Only TryAdd is exposed. The lock serializes access because HashSet is not thread-safe and
    /// the parallel branches of one search share one instance.
    /// </summary>
    private class ConcurrentHashSet<T> {
      private readonly object m_lock = new object();
      private readonly HashSet<T> m_hashset = new HashSet<T>();

      public bool TryAdd(T item) {
        lock (m_lock) {
          return m_hashset.Add(item);
        }
      }
    }

    private partial class GroupMemberSearcher : IDisposable {
      public event Action<SearchResult> Found;

      /// <summary>
      /// Distinguished names of groups already reported. It removes duplicates across branches and
      /// stops the recursion through cyclic or repeated nesting.
      /// </summary>
      private readonly ConcurrentHashSet<string> m_results = new ConcurrentHashSet<string>();
      private readonly string[] m_attributes;
      private readonly CancellationToken m_token;
      private readonly AbstractDirectoryEntry m_user;

      public GroupMemberSearcher(AbstractDirectoryEntry user, CancellationToken token, params string[] attributes) {
        // Caller attributes are merged with MANDATORY_AD_ATTRIBUTES without duplicates. A null
        // array is allowed and yields only the mandatory set.
        m_attributes = (attributes ?? Enumerable.Empty<string>()).Union(MANDATORY_AD_ATTRIBUTES).ToArray();
        m_token = token;
        m_user = user;
      }

      public void Search() {
        Search(new[] { m_user });
      }

      private void Search(IEnumerable<AbstractDirectoryEntry> members) {
        // The predicate accepts every forest the environment knows. Each forest is searched in
        // parallel for groups that hold any of the given members; other forests are searched
        // through the foreign security principals of the members.
        ADUtility.Environment.GetForests(f => true).ParallelForEach(Settings.MaxDegreeOfParallelism,
                m_token, forest => VisitGroups(
                  forest.Get(ForestFields.IsCurrentForest, false)
                    ? GetGroupsFromCurrentForest(forest, members.ToArray(), m_attributes)
                    : GetGroupsFromRemoteForest(forest, members.ToArray(), m_attributes)));
      }

      /// <summary>
      /// Used for groups with the 0x4 groupType bit. Members are grouped by the domain parsed from
      /// their path, and each domain is searched in parallel for groups that list them by DN.
      /// </summary>
      private void SearchInSameDomain(IEnumerable<AbstractDirectoryEntry> members) {
        members.GroupBy(member => ADUtility.DomainFromDN(member.Path)).ParallelForEach(Settings.MaxDegreeOfParallelism, m_token, membersInDomain => {
          var domain = membersInDomain.Key;
          // Members without a DN are dropped before the domain query.
          var dns = membersInDomain.Select(member => member.DistinguishedName).Where(dn => dn != null).ToArray();
          var groups = GetGroupsFromDomain(domain, dns, m_attributes);
          VisitGroups(groups);
        });
      }

      private void VisitGroups(IEnumerable<SearchResult> groups) {
        int resultsCount = 0;
        var primaryGroupMembers = new List<AbstractDirectoryEntry>();
        var otherGroupMembers = new List<AbstractDirectoryEntry>();

        // Enumerating groups may run the underlying queries, so cancellation is checked before
        // each result is handled.
        foreach (var group in groups) {
          m_token.ThrowIfCancellationRequested();
          resultsCount++;

          // Assumes distinguishedName was loaded on every result.
          var dn = group.Properties[ATTR_distinguishedName][0] as string;

          // Only the first sighting of a DN is reported and expanded. A repeat from another branch
          // or a nesting cycle is ignored.
          if (m_results.TryAdd(dn)) {
            if (Found != null) {
              Found(group);
              m_token.ThrowIfCancellationRequested();
            }

            // The 0x4 bit of groupType, which Active Directory sets on domain local groups, sends
            // the group to the same-domain search. All other groups are searched again across
            // every forest.
            if (group.Properties.Contains(ATTR_groupType)
              && Convert.ToBoolean((int)group.Properties[ATTR_groupType][0] & 4)) {

              primaryGroupMembers.Add(new AbstractDirectoryEntry(group));
            } else {
              otherGroupMembers.Add(new AbstractDirectoryEntry(group));
            }
          }
        }

        // Recursion happens after the whole batch is read, one call per kind, so each nesting
        // level is queried as one batch.
        if (primaryGroupMembers.Count > 0) {
          SearchInSameDomain(primaryGroupMembers);
        }

        if (otherGroupMembers.Count > 0) {
          Search(otherGroupMembers);
        }
      }

      /// <summary>
      /// For each domain of the current forest, in parallel, it combines primary-group lookups for
      /// members of that domain with a member search for all members' DNs. Any exception is logged
      /// and gives an empty result.
      /// </summary>
      private IEnumerable<SearchResult> GetGroupsFromCurrentForest(DataEntity forestInfo, AbstractDirectoryEntry[] members, string[] attributes) {
        var forestName = forestInfo.Get(ForestFields.Name, (string)null);
        try {
          // The dictionary ignores case, so domain names from DNs match the Fqdn values regardless
          // of case.
          var membersByDomain = members
              .GroupBy(entry => ADUtility.DomainFromDN(entry.DistinguishedName))
              .ToDictionary(p => p.Key, p => p.ToArray(), StringComparer.OrdinalIgnoreCase);

          return ADUtility.Environment.GetDomains(domainInfo => ADHelper.IsDomainInForest(domainInfo, forestName)).ParallelSelect(Settings.MaxDegreeOfParallelism,
              m_token, domainInfo => {
                var domainName = domainInfo.Get(DomainFields.Fqdn, (string)null);
                var primaryGroupResults = Enumerable.Empty<SearchResult>();
                if (membersByDomain.ContainsKey(domainName)) {
                  // this is for primary group handling.
                  primaryGroupResults = membersByDomain[domainName].SelectMany(target =>
                    GetPrimaryGroup(domainInfo, target, attributes));
                }

                var entries = members.Select(member => member.DistinguishedName).ToArray();
                var membersGroup = GetGroupsFromDomain(domainName, entries, attributes);

                return primaryGroupResults.Concat(membersGroup);
              });
        } catch (Exception ex) {
          s_logger.WarnFormat("Fail to get group from remote forest {0}: {1}", forestName, ex);
          return Enumerable.Empty<SearchResult>();
        }
      }

      private IEnumerable<SearchResult> GetGroupsFromRemoteForest(DataEntity forestInfo, AbstractDirectoryEntry[] members, string[] attributes) {
        var forestName = forestInfo.Get(ForestFields.Name, (string)null);
        var result = Enumerable.Empty<SearchResult>();
        try {
          // Members without objectSid are skipped. The others are turned into SID strings such as
          // "S-1-5-21-...", because another forest knows them only as foreign security principals
          // named by SID.
          var memberSids = members.Select(member => {
              var sid = member.GetValue<byte[]>(ATTR_objectSid);
              if (sid == null) {
                return null;
              }
              else {
                return new SecurityIdentifier(sid, 0).ToString();
              }
            })
            .Where(sid => sid != null)
            .ToArray();

          var fsps = GetForeignSecurityPrincipals(forestInfo, memberSids, new[] { ATTR_distinguishedName });
          if (fsps != null) {
            // When FSP objects are found, their DNs are grouped by domain. Each domain is queried
            // through the global catalog and then the domain itself, and the results are joined.
            return fsps.Select(principal => principal.Properties[ATTR_distinguishedName].OfType<string>().FirstOrDefault())
              .Where(dn => dn != null).GroupBy(dn => ADUtility.DomainFromDN(dn))
              .ParallelSelect(Settings.MaxDegreeOfParallelism, m_token, fpsDNs => {
                var domain = fpsDNs.Key;
                var entries = fpsDNs.ToArray();
                //
                // The expectation is that even in the case of trusted domain in a forest,
                // We need to look at GC first to fetch the membership.
                // Also, from AD standpoint, parent-child forest with two-way trust even shares Config/Schema
                // contexts as well.
                return Enumerable.Empty<SearchResult>().Concat(GetGroupsFromGC(forestInfo, entries, attributes))
                  .Concat(GetGroupsFromDomain(domain, entries, attributes));
              });
          } else {
            //
            // This is weird for a lot of reason.  Universal group can be out of GC sync'ed set of attribute
            // The membership was left to be checked here -  direct call to domain if member is not in GC.
            return ADUtility.Environment.GetDomains(domainInfo => IsDomainInForest(domainInfo, forestName)).ParallelSelect(Settings.MaxDegreeOfParallelism,
                m_token, domainInfo => {
                  m_token.ThrowIfCancellationRequested();
                  var domain = domainInfo.Get(DomainFields.Fqdn, (string)null);
                  var fspContainer = domainInfo.Get(DomainFields.ForeignSecurityPrincipalsContainerDN, (string)null);
                  if (domain != null && fspContainer != null) {
                    // Without FSP search results, the FSP DN is built from the SID and the
                    // domain's container. Example: SID "S-1-5-21-1-2-3-1105" with container
                    // "CN=ForeignSecurityPrincipals,DC=example,DC=com" gives
                    // "CN=S-1-5-21-1-2-3-1105,CN=ForeignSecurityPrincipals,DC=example,DC=com".
                    var membersDn = memberSids.Select(sid => String.Format(@"CN={0},{1}", sid, fspContainer)).ToArray();
                    return GetGroupsFromDomain(domain, membersDn, attributes);
                  } else {
                    // A domain missing its Fqdn or FSP container is logged and skipped, and the
                    // other domains are still searched.
                    s_logger.WarnFormat("Skipped searching group that contain FSP. forestName:{0} domainName:{1} FspContainer:{2}", forestName, domain, fspContainer);
                    return Enumerable.Empty<SearchResult>();
                  }
                });
          }
        } catch (Exception ex) {
          // Exceptions are logged and the method falls through to return result.
          s_logger.WarnFormat("Fail to get group from remote forest {0}: {1}", forestName, ex);
        }
        return result;
      }
    }

  }
}
