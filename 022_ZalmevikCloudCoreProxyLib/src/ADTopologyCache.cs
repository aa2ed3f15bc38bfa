/*
 * Builds an in-memory picture of Active Directory forests, domains, domain controllers and site
 * links from an EnvironmentInfo, then answers lookups and ranks controllers for callers. The
 * constructor walks the forests one by one. Inside each forest, domains and their controllers are
 * processed in parallel, with thread limits read from settings, and each whitelisted controller is
 * probed over LDAP. Results go into four concurrent dictionaries, and failures are logged and
 * swallowed per forest, domain and controller so one failure does not stop the rest. Most query
 * methods filter those dictionaries, wrap each hit in a new DataEntity and sort with comparers.
 * Callers report connection outcomes through MarkDomainControllerOnline/Offline, which update the
 * controller entries that later rankings read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;
using Newtonsoft.Json;

// Notes:
// - When using the DirectorySearcher objects to query AD, it does not
//   fallback to GC, so make sure to always query a regular DC when
//   using this class.

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// All discovery happens inside the constructor. After that, the dictionaries are read by
    /// queries and rewritten by the Mark methods, possibly from several threads.
    /// </summary>
    internal class ADTopologyCache
    {
        #region Constants

        /// <summary>
        /// Message prefix of the ApplicationException that ProcessControllerInfo throws for a
        /// forced-offline DC. Its catch block checks this prefix to log that case at debug level
        /// instead of as a failure.
        /// </summary>
        private const String c_forceOfflineDCExceptionMessagePrefix = "Force offline DC: ";

        #endregion

        #region Private Fields

        // Cache of constant configuration
        private readonly ConcurrentDictionary<String, DataEntity> m_forestCache = new ConcurrentDictionary<String, DataEntity>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Domain entities are keyed by Fqdn, next to the forest cache keyed by forest name. All
        /// keys compare case-insensitively, so "Corp.Local" and "corp.local" share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<String, DataEntity> m_domainCache = new ConcurrentDictionary<String, DataEntity>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Controller entities are keyed by DC name. This is the only cache whose entries change
        /// after construction: online state, LastConnected and LastCostCalculated are written into
        /// them.
        /// </summary>
        private readonly ConcurrentDictionary<String, DataEntity> m_domainControllerCache = new ConcurrentDictionary<String, DataEntity>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps forest name to an inner dictionary of link name to link entity. Only links that
        /// include the current site are kept. The inner dictionaries use the default string
        /// comparer.
        /// </summary>
        private readonly ConcurrentDictionary<String, ConcurrentDictionary<String, DataEntity>> m_siteLinkCache = new ConcurrentDictionary<String, ConcurrentDictionary<String, DataEntity>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Checked before each domain and each controller is processed. Once cancellation is
        /// requested, the remaining items are skipped, so the cache may be only partly filled.
        /// </summary>
        private readonly CancellationToken m_cancellationToken;
        private readonly string m_currentForestName;
        private readonly string m_currentDomainName;
        private readonly string m_currentSiteName;
        private readonly string m_machineSid;
        /// <summary>
        /// Only used in the creation log message.
        /// </summary>
        private readonly DateTime m_created;

        /// <summary>
        /// Filled once in the constructor from the AD.ForcedOfflineControllers setting. It must
        /// exist before any controller is processed, because ProcessControllerInfo reads it for
        /// every DC.
        /// </summary>
        private HashSet<String> m_forcedOfflineControllers;

        private static readonly ILog s_logger = LogManager.GetLogger("ADTopologyCache");
        // We want to evaluate the setting only once , so copy it here
        private static readonly bool s_alwaysPreferMostRecentDC = Settings.GetBool("DC.AlwaysPreferMostRecent", false);

        /// <summary>
        /// A negative comparer result puts x earlier in the OrderBy output, so "prefer" means "sort
        /// first".
        /// </summary>
        private const Int32 COMPARE_RESULT_PREFER_X = -1;
        private const Int32 COMPARE_RESULT_PREFER_Y = 1;
        private const Int32 COMPARE_RESULT_NO_PREFERENCE = 0;

		#endregion

		#region Public Methods

		/// <summary>
		/// Runs the whole discovery synchronously, so construction lasts as long as the LDAP probes
		/// of every whitelisted DC.
		/// </summary>
		public ADTopologyCache(EnvironmentInfo environmentInfo, CancellationToken cancellationToken)
        {
            m_cancellationToken = cancellationToken;
            m_currentForestName = environmentInfo.CurrentForest;
            m_currentDomainName = environmentInfo.CurrentDomain;
            m_currentSiteName = environmentInfo.CurrentSite;
            m_machineSid = environmentInfo.MachineSid;

            // Must come before ProcessEnvironmentInfo. Otherwise m_forcedOfflineControllers would
            // still be null when controllers are checked, the Contains call would throw, and every
            // DC would be caught and marked offline.
            GetForcedOfflineControllers();

            var stopwatch = Stopwatch.StartNew();
            ProcessEnvironmentInfo(environmentInfo);

            m_created = DateTime.UtcNow;
            s_logger.DebugFormat("Created in {0} ms at {1} UTC",
                                 stopwatch.ElapsedMilliseconds,
                                 m_created);
        }

        private void ProcessEnvironmentInfo(EnvironmentInfo environmentInfo)
        {
            s_logger.DebugFormat(
                "Processing EnvironmentInfo: m_currentForestName={0}, m_currentDomainName={1}, m_currentSiteName={2}, m_machineSid={3} ",
                m_currentForestName,
                m_currentDomainName,
                m_currentSiteName,
                m_machineSid);

            // Forests are handled one at a time. A failure in one forest is logged and the next
            // forest is still processed. Domains already stored for the failed forest stay in the
            // cache.
            foreach (ForestInfo forestInfo in environmentInfo.Forests)
            {
                try
                {
                    ProcessForestInfo(forestInfo);
                }
                catch (Exception e)
                {
                    s_logger.WarnFormat("Unexpected exception caught and swallowed in ProcessForestInfo for forest {0}: {1}",
                                        forestInfo.Name,
                                        e);
                }
            }
        }

        private void ProcessForestInfo(ForestInfo forestInfo)
        {
            // Domains go first, so the domain and controller caches are filled even if the forest
            // RootDSE read below throws. In that case the forest entity and its site links are not
            // stored.
            ProxyOperationContext.ParallelForEach<DomainInfo>(
                forestInfo.Domains.OfType<DomainInfo>(),
                Settings.GetInt("AD.DomainInfoThreadLimit", 4),
                m_cancellationToken,
                (domainInfo) =>
                {
                    if (m_cancellationToken.IsCancellationRequested)
                    {
                        s_logger.DebugFormat("Canceling AD topology caching due to cancellation token set");
                        return;
                    }

                    // Non-whitelisted domains are skipped entirely and never appear in the domain
                    // or controller caches.
                    if (domainInfo.WhiteListed)
                    {
                        ProcessDomainInfo(forestInfo, domainInfo);
                    }
                });

            // Get the configuration naming context and schema naming context for this DC
            string configurationNamingContext, schemaNamingContext;
            // Binds to the forest root domain's RootDSE without naming a server. Any exception
            // here propagates to ProcessEnvironmentInfo, which logs it.
            using (DirectoryEntry rootDSE = ADUtility.NewDirectoryEntryWithoutServerBind("LDAP://" + forestInfo.RootDomainName + "/RootDSE"))
            {
                configurationNamingContext = (string)rootDSE.Properties["configurationNamingContext"].Value;
                schemaNamingContext = (string)rootDSE.Properties["schemaNamingContext"].Value;
            }

            var forestInfoDE = new DataEntity();
            forestInfoDE.Set(ForestFields.Name, forestInfo.Name);
            forestInfoDE.Set(ForestFields.IsCurrentForest, String.Equals(forestInfo.Name, m_currentForestName, StringComparison.OrdinalIgnoreCase));
            forestInfoDE.Set(ForestFields.ConfigurationNamingContext, configurationNamingContext);
            forestInfoDE.Set(ForestFields.SchemaNamingContext, schemaNamingContext);

            // Site links are loaded for the current forest, or for any forest when both
            // foreign-forest settings are on. HasSiteInfo records which case applied. This name
            // check is case-sensitive, unlike the IsCurrentForest flag set above.
            if (forestInfo.Name == m_currentForestName || FindSitesFromForeignForests())
            {
                ProcessSiteLinks(forestInfo);
                forestInfoDE.Set(ForestFields.HasSiteInfo, true);
            }
            else
            {
                forestInfoDE.Set(ForestFields.HasSiteInfo, false);
            }

            StoreForestEntity(forestInfoDE);
        }

        private void ProcessDomainInfo(
            ForestInfo forestInfo,
            DomainInfo domainInfo)
        {
            try
            {
                // The domain DNS name is used as the bind target, so the RootDSE below comes from
                // whichever server answers for that name.
                String serverName = domainInfo.Name;

                // discover domain info
                using (DirectoryEntry rootDSE = ADUtility.NewDirectoryEntryWithoutServerBind("LDAP://" + serverName + "/RootDSE"))
                {
                    String configurationNamingContext = (String)rootDSE.Properties["configurationNamingContext"].Value;
                    String defaultNamingContext = (String)rootDSE.Properties["defaultNamingContext"].Value;
                    // These four values are shared by all controller tasks of this domain through
                    // the ref parameters. The first DC that yields each value sets it, and later
                    // DCs skip that lookup because the value is no longer null.
                    Guid? domainGuid = null;
                    SecurityIdentifier domainSid = null;
                    String foreignSecurityPrincipalsContainerDN = null;
                    String netBiosName = null;

                    // Controllers run in parallel, up to AD.DcInfoThreadLimit at once (default 4).
                    // The domain entity is built only after all of them have finished.
                    ProxyOperationContext.ParallelForEach<ControllerInfo>(
                        domainInfo.Controllers.OfType<ControllerInfo>(),
                        Settings.GetInt("AD.DcInfoThreadLimit", 4),
                        m_cancellationToken,
                        (controllerInfo) =>
                        {
                            if (m_cancellationToken.IsCancellationRequested)
                            {
                                s_logger.DebugFormat("Canceling AD topology caching due to cancellation token set");
                                return;
                            }

                            if (controllerInfo.WhiteListed)
                            {
                                ProcessControllerInfo(forestInfo, domainInfo, controllerInfo, configurationNamingContext,
                                                      defaultNamingContext, ref domainGuid, ref domainSid, ref foreignSecurityPrincipalsContainerDN, ref netBiosName);
                            }
                        });

                    var domainDE = new DataEntity();
                    domainDE.Set(DomainFields.ForestName, forestInfo.Name);
                    domainDE.Set(DomainFields.Fqdn, domainInfo.Name);
                    domainDE.Set(DomainFields.IsCurrentForest, String.Equals(forestInfo.Name, m_currentForestName, StringComparison.OrdinalIgnoreCase));
                    domainDE.Set(DomainFields.IsCurrentDomain, String.Equals(domainInfo.Name, m_currentDomainName, StringComparison.OrdinalIgnoreCase));
                    domainDE.Set(DomainFields.NamingContext, (String)rootDSE.Properties["defaultNamingContext"].Value);

                    // The optional fields are set only if at least one DC supplied them. If every
                    // DC failed, the domain is still stored, but without Guid, Sid, FSP container
                    // or NetBIOS name.
                    if (domainGuid.HasValue)
                    {
                        domainDE.Set(DomainFields.Guid, domainGuid.Value);
                    }
                    if (domainSid != null)
                    {
                        domainDE.Set(DomainFields.Sid, domainSid);
                    }
                    if (foreignSecurityPrincipalsContainerDN != null)
                    {
                        domainDE.Set(DomainFields.ForeignSecurityPrincipalsContainerDN, foreignSecurityPrincipalsContainerDN);
                    }
                    if (netBiosName != null)
                    {
                        domainDE.Set(DomainFields.NetBiosName, netBiosName);
                    }

                    StoreDomainEntity(domainDE);
                }
            }
            catch (Exception e)
            {
                // When the domain RootDSE bind or anything else here fails, no domain entity is
                // stored. Controllers already processed keep their cache entries.
                s_logger.WarnFormat("Exception caught and swallowed when processing DomainInfo, forestInfo.Name={0}, domainInfo.Name={1}: {2}",
                                    forestInfo.Name,
                                    domainInfo.Name,
                                    e);
            }
        }

        /// <summary>
        /// Probes one DC and stores its entity as online or offline. Any exception from the binds,
        /// from Int32.Parse of the functional level, or from the forced-offline check leads to the
        /// catch block. That block records the DC as offline and sets controllerInfo.IsOnline to
        /// false.
        /// </summary>
        private void ProcessControllerInfo(
            ForestInfo forestInfo,
            DomainInfo domainInfo,
            ControllerInfo controllerInfo,
            String configurationNamingContext,
            String defaultNamingContext,
            ref Guid? domainGuid,
            ref SecurityIdentifier domainSid,
            ref String foreignSecurityPrincipalsContainerDN,
            ref String netBiosName)
        {
            String DCName = controllerInfo.Name;

            // The identity fields come from EnvironmentInfo and are set before any LDAP call. That
            // way an offline entry still carries name, forest, domain, site and GC flag.
            var dcInfoDE = new DataEntity();
            dcInfoDE.Set(DomainControllerFields.Name, DCName);
            dcInfoDE.Set(DomainControllerFields.ForestName, forestInfo.Name);
            dcInfoDE.Set(DomainControllerFields.DomainName, domainInfo.Name);
            dcInfoDE.Set(DomainControllerFields.SiteName, controllerInfo.SiteName);
            dcInfoDE.Set(DomainControllerFields.IsGC, controllerInfo.GC);
            dcInfoDE.Set(DomainControllerFields.IsCurrentForest, String.Equals(forestInfo.Name, m_currentForestName, StringComparison.OrdinalIgnoreCase));

            try
            {
                // Discover "root DSE" info for this DC
                using (DirectoryEntry rootDSE = ADUtility.NewDirectoryEntry("LDAP://" + DCName + "/RootDSE"))
                {
                    Object[] supportedCapabilities = rootDSE.Properties["supportedCapabilities"].Value as Object[];
                    // IsReadOnly is true only if RootDSE lists this capability. A missing or
                    // non-array supportedCapabilities value gives false.
                    Boolean isRODC = supportedCapabilities != null && supportedCapabilities.Contains("1.2.840.113556.1.4.1920");
                    dcInfoDE.Set(DomainControllerFields.IsReadOnly, isRODC);

                    String domainControllerFunctionality = rootDSE.Properties["domainControllerFunctionality"].Value as String;
                    // When the DC does not report a functional level, FunctionalityLevel is left
                    // unset instead of defaulting.
                    if (domainControllerFunctionality != null)
                    {
                        var functionalityLevel = (DomainControllerFunctionalLevel)Int32.Parse(domainControllerFunctionality);
                        dcInfoDE.Set(DomainControllerFields.FunctionalityLevel, functionalityLevel);
                    }

                    Object[] supportedControl = rootDSE.Properties["supportedControl"].Value as Object[];
                    if (supportedControl != null)
                    {
                        dcInfoDE.Set(DomainControllerFields.SupportedControl, supportedControl.Cast<String>().ToArray());
                    }
                }

                // check of dc is online or offline
                using (DirectoryEntry entry = ADUtility.NewDirectoryEntry("LDAP://" + DCName))
                {
                    if (domainGuid == null)
                    {
                        try
                        {
                            domainGuid = entry.Guid;

                            var sidBytes = entry.Properties["objectSid"].OfType<Byte[]>();
                            // Uses the first objectSid value, if there is one. With no value,
                            // domainSid stays null and the next DC will try again.
                            domainSid = sidBytes.Select(bytes => new SecurityIdentifier(bytes, 0)).FirstOrDefault();
                        }
                        catch (COMException e)
                        {
                            s_logger.WarnFormat("Cannot get domain GUID and/or SID from server {0}: {1}", DCName, e);
                        }
                        catch (Exception e)
                        {
                            s_logger.ErrorFormat("Unexpected error getting domain GUID and/or SID from server {0}: {1}", DCName, e);
                        }
                    }

                    if (foreignSecurityPrincipalsContainerDN == null)
                    {
                        try
                        {
                            // Binds through the well-known-GUID path under the domain naming
                            // context and reads the container's distinguishedName. A COMException
                            // here is logged and does not mark the DC offline.
                            using (DirectoryEntry container =
                                ADUtility.NewDirectoryEntry(String.Format("LDAP://{0}/<WKGUID={1},{2}>",
                                                                          DCName,
                                                                          "22B70C67D56E4EFB91E9300FCA3DC1AA",
                                                                          ADUtility.EscapeForLdapPath(defaultNamingContext))))
                            {
                                foreignSecurityPrincipalsContainerDN = (String)container.Properties["distinguishedName"].Value;
                            }
                        }
                        catch (COMException e)
                        {
                            s_logger.WarnFormat("Cannot get ForeignSecurityPrincipal container from server {0}: {1}", DCName, e);
                        }
                        catch (Exception e)
                        {
                            s_logger.ErrorFormat("Unexpected error getting ForeignSecurityPrincipal container from server {0}: {1}", DCName, e);
                        }
                    }

                    if (netBiosName == null)
                    {
                        // Searches the Partitions container of the configuration partition for the
                        // crossRef whose ncName equals this domain's naming context. Its
                        // nETBIOSName becomes the domain's NetBIOS name.
                        using (DirectoryEntry searchRoot = ADUtility.NewDirectoryEntry("LDAP://" + DCName + "/CN=Partitions," + ADUtility.EscapeForLdapPath(configurationNamingContext)))
                        {
                            using (DirectorySearcher searcher = ADUtility.GetDirectorySearcher(searchRoot))
                            {
                                searcher.Filter = String.Format("(&(objectCategory=crossRef)(ncName={0}))", defaultNamingContext);
                                searcher.SearchScope = SearchScope.Subtree;
                                searcher.PropertiesToLoad.Add("nETBIOSName");
                                try
                                {
                                    SearchResult result = searcher.FindOne();
                                    if (result != null)
                                    {
                                        netBiosName = result.Properties["nETBIOSName"].OfType<String>().FirstOrDefault();
                                    }
                                }
                                catch (COMException e)
                                {
                                    s_logger.WarnFormat("Cannot get NETBIOS name for DC {0} {1}: {2}", searchRoot.Path, searcher.Filter, e);
                                }
                                catch (Exception e)
                                {
                                    s_logger.ErrorFormat("Unexpected error getting NETBIOS name for DC {0} {1}: {2}", searchRoot.Path, searcher.Filter, e);
                                }
                            }
                        }
                    }

                    // This check comes after the shared domain values are gathered. A
                    // forced-offline DC can therefore still supply the domain GUID, SID, container
                    // DN and NetBIOS name, yet it ends up stored as offline.
                    if (m_forcedOfflineControllers.Contains(DCName))
                    {
                        throw new ApplicationException(c_forceOfflineDCExceptionMessagePrefix + DCName);
                    }

                    // logDetails is true during discovery, so the full stored entity is logged as
                    // JSON.
                    MarkDomainControllerOnline(dcInfoDE, true);
                    controllerInfo.IsOnline = true;
                }
            }
            catch (Exception e)
            {
                // Forced-offline DCs are told apart from real failures only by the exception type
                // and message prefix.
                if (e is ApplicationException && e.Message.StartsWith(c_forceOfflineDCExceptionMessagePrefix))
                {
                    s_logger.DebugFormat("Force DC {0} offline", DCName);
                }
                else
                {
                    s_logger.WarnFormat("Exception caught and swallowed when processing ControllerInfo, forestInfo.Name={0}, domainInfo.Name={1}, controllerInfo.Name={2}: {3}",
                                        forestInfo.Name,
                                        domainInfo.Name,
                                        controllerInfo.Name,
                                        e);
                }

                MarkDomainControllerOffline(dcInfoDE, true);
                controllerInfo.IsOnline = false;
            }
        }

        private void ProcessSiteLinks(ForestInfo forestInfo)
        {
            // Without a current site, no link could match the filter below. Any site-link entry
            // already stored for this forest is left as it is.
            if (String.IsNullOrWhiteSpace(m_currentSiteName))
            {
                s_logger.WarnFormat("Current Site Name not set, no point checking sites/links");
                return;
            }

            try
            {
                s_logger.DebugFormat("Processing site links for forest {0}", forestInfo.Name);

                // Construct a new storage particularly for this forest, that we will set as the field only once we are
                // done processing, to minimize the possibility of an intermediate state being observed due to races
                // with other threads.
                var newSiteLinkCacheEntry = new ConcurrentDictionary<String, DataEntity>();

                foreach (LinkInfo link in forestInfo.Links)
                {
                    // Keeps only links whose site list contains the current site
                    // (case-insensitive). Cost calculation later relies on this filtered set.
                    if (link.SiteNames.Contains(m_currentSiteName, StringComparer.OrdinalIgnoreCase))
                    {
                        var linkDE = new DataEntity();
                        linkDE.Set(SiteLinkFields.Name, link.Name);
                        linkDE.Set(SiteLinkFields.Cost, link.Cost);
                        linkDE.Set(SiteLinkFields.Sites, link.SiteNames);
                        newSiteLinkCacheEntry.AddOrUpdate(
                            link.Name,
                            linkDE,
                            (k, stored) => linkDE);
                    }
                }

                // Replaces the forest's whole link dictionary in one step, so readers see either
                // the old set or the new one, never a half-built set.
                m_siteLinkCache.AddOrUpdate(
                    forestInfo.Name,
                    newSiteLinkCacheEntry,
                    (k, stored) => newSiteLinkCacheEntry);

                s_logger.DebugFormat("Processed site links for forest {0}, # of links = {1}, link names : {2}",
                    forestInfo.Name,
                    newSiteLinkCacheEntry.Keys.Count,
                    string.Join(",", newSiteLinkCacheEntry.Keys));
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Unexpected exception caught and swallowed when processing site links for forest {0}: {1}",
                                     forestInfo.Name,
                                     e);
            }
        }

        /// <summary>
        /// Applies the caller's predicate, wraps each match's Properties in a new DataEntity, and
        /// puts current-forest entries first.
        /// </summary>
        public List<DataEntity> GetForests(Func<DataEntity, Boolean> predicate)
        {
            return m_forestCache
                .Values
                .Where(predicate)
                .Select(v => new DataEntity(v.Properties))
                .OrderBy(v => v, Comparer<DataEntity>.Create(CompareForests))
                .ToList();
        }

        public List<DataEntity> GetDomains(Func<DataEntity, Boolean> predicate)
        {
            return m_domainCache
                .Values
                .Where(predicate)
                .Select(v => new DataEntity(v.Properties))
                .OrderBy(v => v, Comparer<DataEntity>.Create(CompareDomains))
                .ToList();
        }

        public DataEntity GetDomain(String domainName)
        {
            // Matches either the FQDN or the NetBIOS name, ignoring case. It returns null when
            // nothing matches, and SingleOrDefault throws if two cached domains match.
            return GetDomains(domainInfo =>
                {
                    String Fqdn = domainInfo.Get<String>(DomainFields.Fqdn, null);
                    String NetBiosName = domainInfo.Get<String>(DomainFields.NetBiosName, null);
                    return String.Equals(domainName, Fqdn, StringComparison.OrdinalIgnoreCase)
                        || String.Equals(domainName, NetBiosName, StringComparison.OrdinalIgnoreCase);
                }).SingleOrDefault();
        }

        public DataEntity[] GetDomainControllers(Func<DataEntity, Boolean> predicate)
        {
            return m_domainControllerCache.Values
                .Where(predicate)
                .Select(v => new DataEntity(v.Properties))
                .OrderBy(v => v, Comparer<DataEntity>.Create(CompareDomainControllers))
                .ToArray();
        }

        /// <summary>
        /// The matches are already sorted by CompareDomainControllers, so the best-ranked DC with
        /// this name is returned. Returns null when none is cached.
        /// </summary>
        public DataEntity GetDomainController(String serverName)
        {
            var matchingResults = this.GetDomainControllers(dcInfo =>
                {
                    String Name = dcInfo.Get<String>(DomainControllerFields.Name, null);
                    return String.Equals(serverName, Name, StringComparison.OrdinalIgnoreCase);
                });

            if (matchingResults.Length > 0)
            {
                return matchingResults[0];
            }
            return null;
        }

        /// <summary>
        /// Keeps only DCs that are in the domain and marked online, then sorts without a preference
        /// function. Unlike the other queries, it returns the cached entities themselves rather
        /// than new wrappers.
        /// </summary>
        public List<DataEntity> GetOrderedOnlineDomainControllers(String domain)
        {
            return m_domainControllerCache.Values
                .Where(dcInfo => ADUtility.IsDomainControllerInDomain(dcInfo, domain) && dcInfo.Get<Boolean>(DomainControllerFields.IsOnline, false))
                .OrderBy(v => v, Comparer<DataEntity>.Create((x, y) => CompareDomainControllersWithPreference(x, y, null)))
                .ToList();
        }

        /// <summary>
        /// Online DCs, plus offline DCs still inside the retry window, come first. They are sorted
        /// with isPreferredDC winning before the default ranking. After them come up to
        /// AD.DcOfflineRetryCount offline DCs (default 1), ordered by site, cost and most recent
        /// connection, ignoring online state.
        /// </summary>
        public DataEntity[] GetAvailableDomainControllers(Func<DataEntity, bool> predicate, Func<DataEntity, bool> isPreferredDC)
        {
            // LastCostCalculated defaults to int.MaxValue, so DCs whose cost was never computed
            // show that value in the log.
            Func<DataEntity, string> logMapper = (dc) => string.Format("{0}, Forest: {1}, Domain: {2}, Site: {3}, Online: {4}, Cost: {5}",
                dc.Get<String>(DomainControllerFields.Name, ""),
                dc.Get<string>(DomainControllerFields.ForestName, ""),
                dc.Get<string>(DomainControllerFields.DomainName, ""),
                dc.Get<string>(DomainControllerFields.SiteName, ""),
                dc.Get<bool>(DomainControllerFields.IsOnline, false),
                dc.Get<int>(DomainControllerFields.LastCostCalculated, int.MaxValue));

            s_logger.VerboseDebugFormat("GetAvailableDomainControllers - base list:\n  {0}",
                                        m_domainControllerCache.Values.DumpToString("\n  ", logMapper));

            var onlineDCs = this.m_domainControllerCache.Values
                .Where(dcInfo => this.GetAvailableDomainControllerFilter(dcInfo) && predicate.Invoke(dcInfo))
                .OrderBy(v => v, Comparer<DataEntity>.Create((x, y) => CompareDomainControllersWithPreference(x, y, isPreferredDC)))
                .ToArray();

            s_logger.VerboseDebugFormat("GetAvailableDomainControllers - online list:\n  {0}",
                onlineDCs.DumpToString("\n  ", logMapper));
            
            // only add 'retry offline' DCs if we do not have 'online' DCs with desired preferrence
            var offlineDCs = this.m_domainControllerCache.Values
                .Where(dcInfo => !dcInfo.Get<Boolean>(DomainControllerFields.IsOnline, false) && predicate.Invoke(dcInfo))
                .OrderBy(v => v, Comparer<DataEntity>.Create((x, y) => CompareDomainControllers(x, y, false, true)))
                .Take(Settings.GetInt("AD.DcOfflineRetryCount", 1))
                .ToArray();
            s_logger.VerboseDebugFormat("GetAvailableDomainControllers - offline list:\n  {0}",
                offlineDCs.DumpToString("\n  ", logMapper));

            // create a deep copy of our 'working' DataEntity objects to return to the caller
            var result = onlineDCs.Concat(offlineDCs)
                    .Distinct()
                    .Select(v => new DataEntity(v.Properties))
                    .ToArray();

            if (Settings.GetBool("AD.DumpResultControllerList", false))
            {
                s_logger.DebugFormat("GetAvailableDomainControllers - result list:\n  {0}",
                                        result.DumpToString("\n  ", logMapper));
            }

            return result;
        }

        /// <summary>
        /// Writes the caller's entity into the controller cache under its Name with IsOnline true
        /// and LastConnected set to now. The entity passed in becomes the cached object.
        /// </summary>
        public void MarkDomainControllerOnline(DataEntity dcInfo)
        {
            MarkDomainControllerOnline(dcInfo, false);
        }

        /// <summary>
        /// Writes IsOnline false. LastConnected is not changed, so the stored time of the last
        /// success carries over.
        /// </summary>
        public void MarkDomainControllerOffline(DataEntity dcInfo)
        {
            MarkDomainControllerOffline(dcInfo, false);
        }

        private void MarkDomainControllerOnline(DataEntity dcInfo, Boolean logDetails)
        {
            StoreDomainControllerEntity(dcInfo, true, DateTime.UtcNow, logDetails);
        }

        private void MarkDomainControllerOffline(DataEntity dcInfo, Boolean logDetails)
        {
            StoreDomainControllerEntity(dcInfo, false, DateTime.UtcNow, logDetails);
        }

        /// <summary>
        /// Matching is case-insensitive. If the setting is absent, the set is empty and no DC is
        /// forced offline.
        /// </summary>
        private void GetForcedOfflineControllers()
        {
            m_forcedOfflineControllers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            String[] forcedOfflineNames = Settings.GetStrings("AD.ForcedOfflineControllers", null);
            if (forcedOfflineNames != null)
            {
                foreach (String name in forcedOfflineNames)
                {
                    m_forcedOfflineControllers.Add(name);
                }
            }
        }

        public string GetForestNameFromUserOrComputerSid(SecurityIdentifier principalSid)
        {
            // IsEqualDomainSid compares only the domain part of the principal SID with each cached
            // domain SID, and domains without a SID are ignored. Returns null when no domain
            // matches, and throws if more than one does.
            var domainDE = m_domainCache.Values.SingleOrDefault(entity =>
            {
                var domainSid = entity.Get<SecurityIdentifier>(DomainFields.Sid, null);
                return domainSid != null && principalSid.IsEqualDomainSid(domainSid);
            });
            return domainDE?.Get<string>(DomainFields.ForestName);
        }

        public string GetDomainNameFromUserOrComputerSid(SecurityIdentifier principalSid)
        {
            var domainDE = m_domainCache.Values.SingleOrDefault(entity =>
            {
                var domainSid = entity.Get<SecurityIdentifier>(DomainFields.Sid, null);
                return domainSid != null && principalSid.IsEqualDomainSid(domainSid);
            });
            return domainDE?.Get<string>(DomainFields.Fqdn);
        }

        /// <summary>
        /// Returns int.MaxValue when no forest has a site-link entry yet, before any per-forest
        /// lookup is tried.
        /// </summary>
        private Int32 GetLinkCostForDomainController(DataEntity dcInfo)
        {
            if (m_siteLinkCache.Count == 0)
            {
                s_logger.VerboseDebugFormat("Site link topology not yet known, or empty, cannot calculate cost to {0}",
                                            dcInfo.Get<String>(DomainControllerFields.Name, "<Unknown>"));
                return Int32.MaxValue;
            }
            return this.CalculateCostForDomainController(dcInfo);
        }

        /// <summary>
        /// Only direct links are considered: the cost is the lowest Cost among this forest's cached
        /// links whose site list holds both sites. For example, links [A,B] cost 100 and [A,B,C]
        /// cost 50 give a cost of 50 from A to B. No such link, or an unknown forest, gives
        /// int.MaxValue.
        /// </summary>
        private Int32 CalculateCostForDomainController(DataEntity dcInfo)
        {
            // The source site comes from ADUtility.GetCurrentSiteName() rather than the
            // m_currentSiteName captured at construction.
            String fromSiteName = ADUtility.GetCurrentSiteName();
            String toSiteName = dcInfo.Get<String>(DomainControllerFields.SiteName, null);

            if (fromSiteName == null || toSiteName == null)
            {
                return Int32.MaxValue;
            }

            fromSiteName = fromSiteName.ToLowerInvariant();
            toSiteName = toSiteName.ToLowerInvariant();
            // Same site costs 0, which beats any link cost.
            if (fromSiteName == toSiteName)
            {
                return 0;
            }

            String forestName = dcInfo.Get<String>(DomainControllerFields.ForestName, null);
            if (forestName == null)
            {
                return Int32.MaxValue;
            }
            forestName = forestName.ToLowerInvariant();

            String dcName = dcInfo.Get<String>(DomainControllerFields.Name, null);
            s_logger.VerboseDebugFormat("Calculating cost for {0} to {1} traversal given DC {2} and forest: {3}",
                                        fromSiteName,
                                        toSiteName,
                                        dcName,
                                        forestName);

            // Get the list of site links for the forest, and begin searching for the lowest-cost path available
            ConcurrentDictionary<String, DataEntity> linksForForest;
            if (m_siteLinkCache.TryGetValue(forestName, out linksForForest))
            {
                Int32 cost = Int32.MaxValue;
                foreach (DataEntity link in linksForForest.Values)
                {
                    var sites = link.Get<List<String>>(SiteLinkFields.Sites, null);
                    var curCost = link.Get<Int32>(SiteLinkFields.Cost, Int32.MaxValue);
                    if (sites != null && sites.Contains(toSiteName, StringComparer.OrdinalIgnoreCase) && sites.Contains(fromSiteName, StringComparer.OrdinalIgnoreCase))
                    {
                        cost = Math.Min(cost, curCost);
                        s_logger.VerboseDebugFormat("Found link {0} cost: {1} current calculated cost: {2}",
                                                    link.Get(SiteLinkFields.Name),
                                                    curCost,
                                                    cost);
                    }
                }
                s_logger.VerboseDebugFormat("Final cost for {0} to {1} traversal given DC {2} and forest {3} is: {4}",
                                            fromSiteName,
                                            toSiteName,
                                            dcName,
                                            forestName,
                                            cost);
                // Stores the result on the entity being compared, which during sorting is the
                // cached controller entity itself. Later log lines show it as Cost.
                dcInfo.Set(DomainControllerFields.LastCostCalculated, cost);
                return cost;
            }
            else
            {
                s_logger.VerboseDebugFormat("Forest not in cache, returning max cost for now");
                dcInfo.Set(DomainControllerFields.LastCostCalculated, Int32.MaxValue);
                return Int32.MaxValue;
            }
        }

        /// <summary>
        /// Online DCs always pass. An offline DC passes only if its last success lies within
        /// AD.DcOfflineRetrySeconds (default 1800). For example, a success 600 seconds ago passes,
        /// while a DC with no LastConnected compares against DateTime.MinValue and never does.
        /// </summary>
        private bool GetAvailableDomainControllerFilter(DataEntity dcInfo)
        {
            var isOnline = dcInfo.Get<Boolean>(DomainControllerFields.IsOnline, false);

            // fResult is true if the DC is 'online', or we have not yet waited long enough to retry the 'offline' DC
            if (isOnline)
            {
                return true;
            }

            var lastConnected = dcInfo.Get<DateTime>(DomainControllerFields.LastConnected, DateTime.MinValue);
            var lastConnectedTimespan = DateTime.UtcNow - lastConnected;
            var retryTimespan = TimeSpan.FromSeconds(Settings.GetInt("AD.DcOfflineRetrySeconds", 1800));

            return (lastConnectedTimespan < retryTimespan);
        }

        private void StoreForestEntity(DataEntity forestInfo)
        {
            String forestName = forestInfo.Get<String>(ForestFields.Name);
            // Replaces any earlier entity for this forest name outright.
            m_forestCache.AddOrUpdate(forestName, forestInfo, (k, stored) => forestInfo);
            string cloneJson = JsonConvert.SerializeObject(forestInfo);
            s_logger.DebugFormat("Stored forest {0}: {1}", forestName, cloneJson);
        }

        private void StoreDomainEntity(DataEntity domainInfo)
        {
            String Fqdn = domainInfo.Get<String>(DomainFields.Fqdn);
            m_domainCache.AddOrUpdate(Fqdn, domainInfo, (k, stored) => domainInfo);

            // For logging, we need to explicitly serialize a few fields that don't convert to JSON cleanly by default
            var sid = domainInfo.Get<SecurityIdentifier>(DomainFields.Sid, null);
            // Missing optional values appear as empty strings, and a missing Guid appears as
            // Guid.Empty.
            string domainInfoString = string.Format("{{ \"Fqdn\": \"{0}\", \"NetBiosName\": \"{1}\", \"ForestName\": \"{2}\", \"IsCurrentForest\": {3}, \"IsCurrentDomain\": {4}, \"Guid\": \"{5}\", \"Sid\": \"{6}\", \"NamingContext\": \"{7}\", \"ForeignSecurityPrincipalsContainerDN\": \"{8}\" }}",
                domainInfo.Get<string>(DomainFields.Fqdn, null),
                domainInfo.Get<string>(DomainFields.NetBiosName, null),
                domainInfo.Get<string>(DomainFields.ForestName, null),
                domainInfo.Get<bool>(DomainFields.IsCurrentForest).ToString().ToLower(),
                domainInfo.Get<bool>(DomainFields.IsCurrentDomain).ToString().ToLower(),
                domainInfo.Get<Guid>(DomainFields.Guid, Guid.Empty),
                (sid == null ? null : sid.ToString()),
                domainInfo.Get<string>(DomainFields.NamingContext, null),
                domainInfo.Get<string>(DomainFields.ForeignSecurityPrincipalsContainerDN, null));

            s_logger.DebugFormat("Stored domain {0}: {1}", Fqdn, domainInfoString);
        }

        /// <summary>
        /// Online sets LastConnected to the given time. Offline leaves it alone. IsCurrentForest is
        /// recomputed from ForestName on every store.
        /// </summary>
        private void StoreDomainControllerEntity(DataEntity dcInfo, Boolean online, DateTime lastConnected, Boolean logDetails)
        {
            String name = dcInfo.Get<String>(DomainControllerFields.Name);
            if (online)
            {
                s_logger.DebugFormat("Domain controller is online: {0}", name);
                dcInfo.Set(DomainControllerFields.LastConnected, lastConnected);
                dcInfo.Set(DomainControllerFields.IsOnline, true);
            }
            else
            {
                s_logger.DebugFormat("Domain controller is offline: {0}", name);
                dcInfo.Set(DomainControllerFields.IsOnline, false);
            }
            dcInfo.Set(DomainControllerFields.IsCurrentForest, String.Equals(dcInfo.Get<String>(DomainControllerFields.ForestName, ""), m_currentForestName, StringComparison.OrdinalIgnoreCase));
            // When replacing an entry, the new entity inherits the stored LastConnected if it has
            // none of its own. For example, a first-time offline report for a known DC keeps the
            // old success time, so it can still pass the retry-window filter.
            var cloneDe = m_domainControllerCache.AddOrUpdate(name, dcInfo, (k, stored) =>
                {
                    var dcInfoLastConnected = dcInfo.Get<DateTime>(DomainControllerFields.LastConnected, DateTime.MinValue);
                    var storedLastConnected = stored.Get<DateTime>(DomainControllerFields.LastConnected, DateTime.MinValue);
                    if (dcInfoLastConnected == DateTime.MinValue)
                    {
                        dcInfo.Set(DomainControllerFields.LastConnected, storedLastConnected);
                    }
                    return dcInfo;
                });
            if(logDetails)
            {
                string cloneJson = JsonConvert.SerializeObject(cloneDe);
                s_logger.DebugFormat("Stored controller {0}: {1}", name, cloneJson);
            }
        }

        /// <summary>
        /// A DC for which isPreferredDC returns true sorts ahead of one for which it returns false.
        /// If both or neither are preferred, or the function is null, the default ranking decides.
        /// </summary>
        private Int32 CompareDomainControllersWithPreference(DataEntity x,
                                                             DataEntity y,
                                                             Func<DataEntity, Boolean> isPreferredDC)
        {
            Boolean xIsPreferred = (isPreferredDC != null && isPreferredDC.Invoke(x));
            Boolean yIsPreferred = (isPreferredDC != null && isPreferredDC.Invoke(y));

            if (xIsPreferred != yIsPreferred)
            {
                if (xIsPreferred)
                {
                    return COMPARE_RESULT_PREFER_X;
                }
                if (yIsPreferred)
                {
                    return COMPARE_RESULT_PREFER_Y;
                }
            }

            // result is not a "preferred" DC - use the default comparison logic
            return CompareDomainControllers(x, y);
        }

        /// <summary>
        /// Default ranking: online state counts, and the recency rule follows the
        /// DC.AlwaysPreferMostRecent setting.
        /// </summary>
        private Int32 CompareDomainControllers(DataEntity x, DataEntity y)
        {
            return CompareDomainControllers(x, y, true, s_alwaysPreferMostRecentDC);
        }

        /// <summary>
        /// Criteria are applied in order: identity and null, online state (optional), current site,
        /// site-link cost (when AD.IncludeSiteCostInDcSelect is on, default true), LastConnected,
        /// then a random tie-break. The first criterion that differs decides.
        /// </summary>
        private Int32 CompareDomainControllers(DataEntity x, DataEntity y, Boolean includeOnlineStatus, Boolean preferMostRecent)
        {
            // First, check for whether the entity is the same in each forest
            if (ReferenceEquals(x, y))
            {
                return COMPARE_RESULT_NO_PREFERENCE;
            }
            // This will always prefer "real" DataEntity objects over null
            if (x == null)
            {
                return COMPARE_RESULT_PREFER_Y;
            }
            if (y == null)
            {
                return COMPARE_RESULT_PREFER_X;
            }

            if (includeOnlineStatus)
            {
                // Second, sort by whether they are online or not so that comparison logic only needs to consider
                // different DCs by site, cost, and last login time, and all offline DCs are at the end of the list
                // and tried last.
                Boolean xIsOnline = x.Get<Boolean>(DomainControllerFields.IsOnline, false);
                Boolean yIsOnline = y.Get<Boolean>(DomainControllerFields.IsOnline, false);
                if (xIsOnline && !yIsOnline)
                {
                    return COMPARE_RESULT_PREFER_X;
                }
                if (yIsOnline && !xIsOnline)
                {
                    return COMPARE_RESULT_PREFER_Y;
                }
            }

            // Third, sort by site name, which is provided at construction: sort the site the proxy is in first so
            // that all DCs in that site are at the front of the list and tried first, and all other DCs are at
            // the end of the list.
            String currentSite = ADUtility.GetCurrentSiteName();
            String xSite = x.Get<String>(DomainControllerFields.SiteName, null);
            String ySite = y.Get<String>(DomainControllerFields.SiteName, null);
            // Only a site difference involving the current site decides here. For example, with
            // current site "hq", x in "HQ" and y in "Branch", x wins. Two DCs both in other sites
            // fall through to cost.
            if (xSite != ySite)
            {
                if (String.Equals(xSite, currentSite, StringComparison.OrdinalIgnoreCase))
                {
                    return COMPARE_RESULT_PREFER_X;
                }
                if (String.Equals(ySite, currentSite, StringComparison.OrdinalIgnoreCase))
                {
                    return COMPARE_RESULT_PREFER_Y;
                }
            }

            // Sort the DCs by amount of Active Directory replication latency expected to be incurred before retrieving
            // updated information. This is based off of the down-replication topology setup in Active Directory.
            if (Settings.GetBool("AD.IncludeSiteCostInDcSelect", true))
            {
                // Lower cost wins. Each call also refreshes LastCostCalculated on that entity.
                Int32 xCost = this.GetLinkCostForDomainController(x);
                Int32 yCost = this.GetLinkCostForDomainController(y);
                if (xCost < yCost)
                {
                    return COMPARE_RESULT_PREFER_X;
                }
                if (yCost < xCost)
                {
                    return COMPARE_RESULT_PREFER_Y;
                }
            }

            // Fifth, sort by successful connection time, just to prioritize the DC that was connected to most recently
            var xConnectionTime = x.Get<DateTime>(DomainControllerFields.LastConnected, DateTime.MinValue);
            var yConnectionTime = y.Get<DateTime>(DomainControllerFields.LastConnected, DateTime.MinValue);
            if (preferMostRecent)
            {
                // With preferMostRecent, the sign of CompareTo is flipped, so the later
                // LastConnected sorts first. Without it, the checks below put the earlier
                // LastConnected first.
                return COMPARE_RESULT_PREFER_X * xConnectionTime.CompareTo(yConnectionTime);
            }
            if (xConnectionTime < yConnectionTime)
            {
                return COMPARE_RESULT_PREFER_X;
            }
            if (yConnectionTime < xConnectionTime)
            {
                return COMPARE_RESULT_PREFER_Y;
            }

            // Finally, sort randomly
            return Zalmevik.Dravonex.Core.Random.Instance.Next(COMPARE_RESULT_PREFER_X, COMPARE_RESULT_PREFER_Y + 1);
        }

        /// <summary>
        /// Only the current-forest flag ranks domains. All other pairs compare equal, and OrderBy
        /// keeps them in the order of the dictionary enumeration.
        /// </summary>
        private Int32 CompareDomains(DataEntity x, DataEntity y)
        {
            // First, check for whether the entity is the same in each forest
            if (ReferenceEquals(x, y))
            {
                return COMPARE_RESULT_NO_PREFERENCE;
            }
            // This will always prefer "real" DataEntity objects over null
            if (x == null)
            {
                return COMPARE_RESULT_PREFER_Y;
            }
            if (y == null)
            {
                return COMPARE_RESULT_PREFER_X;
            }

            // we DO prefer domains from the 'current' forest
            Boolean xIsCurrentForest = x.Get<Boolean>(DomainFields.IsCurrentForest, false);
            Boolean yIsCurrentForest = y.Get<Boolean>(DomainFields.IsCurrentForest, false);
            if (xIsCurrentForest && !yIsCurrentForest)
            {
                return COMPARE_RESULT_PREFER_X;
            }
            if (yIsCurrentForest && !xIsCurrentForest)
            {
                return COMPARE_RESULT_PREFER_Y;
            }

            return COMPARE_RESULT_NO_PREFERENCE;
        }

        /// <summary>
        /// Puts the current forest first and treats all other forests as equal.
        /// </summary>
        private Int32 CompareForests(DataEntity x, DataEntity y)
        {
            // First, check for whether the entity is the same in each forest
            if (ReferenceEquals(x, y))
            {
                return COMPARE_RESULT_NO_PREFERENCE;
            }
            // This will always prefer "real" DataEntity objects over null
            if (x == null)
            {
                return COMPARE_RESULT_PREFER_Y;
            }
            if (y == null)
            {
                return COMPARE_RESULT_PREFER_X;
            }

            // we DO prefer the 'current' forest
            Boolean xIsCurrentForest = x.Get<Boolean>(ForestFields.IsCurrentForest, false);
            Boolean yIsCurrentForest = y.Get<Boolean>(ForestFields.IsCurrentForest, false);
            if (xIsCurrentForest && !yIsCurrentForest)
            {
                return COMPARE_RESULT_PREFER_X;
            }
            if (yIsCurrentForest && !xIsCurrentForest)
            {
                return COMPARE_RESULT_PREFER_Y;
            }

            return COMPARE_RESULT_NO_PREFERENCE;
        }

        /// <summary>
        /// Both settings must be on for site links of foreign forests to be loaded.
        /// </summary>
        private static bool FindSitesFromForeignForests()
        {
            return Settings.ActiveDirectoryFindSiteInfoFromForeignForests && Settings.ActiveDirectoryDiscoverForeignForests;
        }
        #endregion
    }
}
