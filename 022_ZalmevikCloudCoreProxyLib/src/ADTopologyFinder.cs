/*
 * Discovers the Active Directory topology of the machine's forest and of any forests reached
 * through two-way forest trusts, and caches the result in memory and as JSON in a file.
 * GetOrDiscoverTopology is the entry point: it returns the in-memory copy while it is younger than
 * a configured interval, falls back to a non-stale file copy, and otherwise builds a new
 * ADTopologyFinder and runs DiscoverTopology. Discovery walks forests from a queue that GetTrusts
 * extends; for each forest, domains and sites are gathered on two parallel tasks, and domains are
 * then walked parent to child through a shared concurrent queue. The instance fields m_domains,
 * m_pendingDomains and m_links are reset for each forest, and are filled from several threads
 * under locks. Failures are stored as exception text on the matching info object rather than
 * thrown, so a partial topology is still returned and saved.
 */
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Core;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// A single instance does one discovery pass: its whitelist and feature flags are fixed in the
    /// constructor, and its per-forest collections are overwritten as each forest is processed.
    /// </summary>
    public class ADTopologyFinder
    {
        #region fields

        /// <summary>
        /// Filled by GetDomainInfo from several parallel workers, so every Add is done under lock
        /// on this list; GetDomains replaces it with a new list at the start of each forest.
        /// </summary>
        private List<DomainInfo> m_domains = new List<DomainInfo>();
        /// <summary>
        /// Domains whose children are still to be visited; GetDomainInfo enqueues every domain it
        /// records, and the GetDomains loop dequeues and disposes them.
        /// </summary>
        private ConcurrentQueue<Domain> m_pendingDomains = new ConcurrentQueue<Domain>();
        /// <summary>
        /// Site links of the current forest keyed by link name; parallel GetSiteInfo calls add to
        /// it under lock, so a link shared by several sites is stored once.
        /// </summary>
        private Dictionary<string, LinkInfo> m_links = new Dictionary<string, LinkInfo>();

        private static readonly ILog s_logger = LogManager.GetLogger("ADTopologyFinder");
        /// <summary>
        /// DateTime.MinValue makes the in-memory copy count as expired, so the next non-forced
        /// GetOrDiscoverTopology call runs discovery.
        /// </summary>
        private static DateTime s_lastInfoUpdateTime = DateTime.MinValue;
        private const string FOLDER_NAME = @"Zalmevik.Cloud.Proxy.ADTopologyFinder";
        private const string FILE_NAME = @"EnvironmentInfo.txt";
        /// <summary>
        /// Process-wide cache shared by all callers; it is read and replaced without a lock.
        /// </summary>
        private static EnvironmentInfo s_lastEnvironmentInfo = null;
        /// <summary>
        /// Serialises reads and writes of the cache file and the creation of its folder across
        /// threads in this process.
        /// </summary>
        private static readonly object s_environmentInfoFileLock = new object();
        /// <summary>
        /// Once set there is no way to clear it again: from then on the file is neither read nor
        /// written.
        /// </summary>
        private static bool s_skipEnvironmentInfoFileOperations = false;

        #endregion

        #region public static methods
        /// <summary>
        /// Holds the last topology for the whole process; the setter ignores null so a cached value
        /// is never cleared, and records when it was set.
        /// </summary>
        public static EnvironmentInfo CurrentEnvironmentInfo
        {
            get
            {
                return s_lastEnvironmentInfo;
            }
            set
            {
                if (value != null)
                {
                    s_lastEnvironmentInfo = value;
                    // The cache age used by GetOrDiscoverTopology is measured from this
                    // assignment, not from the CurrentDtUtc stored in the topology.
                    s_lastInfoUpdateTime = DateTime.UtcNow;
                }
            }
        }
        public static void SkipEnvironmentInfoFileOperations()
        {
            s_skipEnvironmentInfoFileOperations = true;
        }
        /// <summary>
        /// Order of checks: in-memory copy if young enough, then the file copy, then live discovery
        /// unless Debug.NeverDiscoverTopology is set. With forceTopologyDiscovery true,
        /// environmentInfo stays null, so that debug setting makes the call throw instead of
        /// returning a cached copy.
        /// </summary>
        public static EnvironmentInfo GetOrDiscoverTopology(CancellationToken cancelToken, bool forceTopologyDiscovery)
        {
            EnvironmentInfo environmentInfo = null;
            // Default is 15 minutes, 900 seconds: with a copy set 10 minutes ago the call returns
            // it, with one set 16 minutes ago it rediscovers.
            int adTopologyDiscoveryMinimalIntervalInSeconds = Settings.GetInt("AD.TopologyDiscoveryMinimalIntervalInSeconds", (int)TimeSpan.FromMinutes(15).TotalSeconds);
            if (!forceTopologyDiscovery)
            {
                environmentInfo = CurrentEnvironmentInfo;
                if (environmentInfo == null)
                {
                    // Only reached when nothing is held in memory, typically the first call after
                    // the process starts.
                    environmentInfo = LoadEnvironmentInfo();
                    if (environmentInfo != null)
                    {
                        CurrentEnvironmentInfo = environmentInfo;
                        // The file copy is handed back at once for a fast start, but the timestamp
                        // is reset so that the following call treats it as expired and discovers
                        // again.
                        s_lastInfoUpdateTime = DateTime.MinValue; //Trigger discovery on the next call
                        return CurrentEnvironmentInfo;
                    }
                }
                // If both the memory and the file lookup came up empty, environmentInfo is still
                // null here and control falls through to discovery.
                if (environmentInfo != null)
                {
                    //Cache is fresh
                    if (DateTime.UtcNow - s_lastInfoUpdateTime < TimeSpan.FromSeconds(adTopologyDiscoveryMinimalIntervalInSeconds))
                    {
                        return environmentInfo;
                    }
                }
            }
            s_logger.DebugFormat("GetEnvironmentInfo: Will discover AD topology because environmentInfo={0}, s_lastInfoUpdateTime={1}, adTopologyDiscoveryMinimalIntervalInSeconds={2}, forceTopologyDiscovery={3}",
                environmentInfo,
                s_lastInfoUpdateTime,
                adTopologyDiscoveryMinimalIntervalInSeconds,
                forceTopologyDiscovery);

            // With this debug setting, the cached copy is returned even when it is older than the
            // interval, and discovery never runs.
            if (Settings.GetBool("Debug.NeverDiscoverTopology", false))
            {
                if (environmentInfo != null)
                {
                    s_logger.DebugFormat("Always return the saved topology.");
                    return environmentInfo;
                }
                else
                {
                    throw new ApplicationException("No saved topology to return. Does the EnvironmentInfo file exist?!");
                }
            }
 
            // DiscoverTopology does not throw for AD failures; a result carrying
            // EnvironmentInfoException is still saved and cached like a full one.
            environmentInfo = new ADTopologyFinder(cancelToken).DiscoverTopology();
            // The file is written before the in-memory cache is updated; if the write throws, the
            // in-memory copy is left unchanged.
            SaveEnvironmentInfo(environmentInfo);
            CurrentEnvironmentInfo = environmentInfo;
            return CurrentEnvironmentInfo;
        }
        #endregion

        #region private static methods

        /// <summary>
        /// Returns null, meaning "run discovery", when the legacy cache is configured, file
        /// operations are switched off, the file is missing, unreadable or holds null, or its data
        /// is stale.
        /// </summary>
        private static EnvironmentInfo LoadEnvironmentInfo()
        {
            if (ADUtility.UseLegacyADEnvCache())
            {
                return null;
            }
            if (s_skipEnvironmentInfoFileOperations)
            {
                return null;
            }

            EnvironmentInfo environmentInfo = null;
            string filename = GetEnvironmentInfoFilename();
            if (!File.Exists(filename))
            {
                s_logger.DebugFormat("No environmentInfo to load. path={0}", filename);
            }
            else
            {
                string serializd = null;
                // Only the read is under the lock; deserialising works on the local copy of the
                // text.
                lock (s_environmentInfoFileLock)
                {
                    serializd = File.ReadAllText(filename);
                }
                // A file holding the JSON literal null or malformed JSON is treated as no file, so
                // live discovery runs and rewrites it.
                try
                {
                    environmentInfo = JsonConvert.DeserializeObject<EnvironmentInfo>(serializd);
                }
                catch (JsonException e)
                {
                    s_logger.WarnFormat("Unreadable environmentInfo in file {0}: {1}", filename, e);
                }
                if (environmentInfo == null)
                {
                    return null;
                }
                // Default is one day, 1440 minutes; this age comes from CurrentDtUtc inside the
                // file, i.e. when discovery ran, not from the file's write time.
                int staleEnvironmentInfoThreadholdInMinutes = Settings.GetInt("AD.StaleEnvironmentInfoThreadholdInMinutes", (int)TimeSpan.FromDays(1).TotalMinutes);
                // Example: data discovered 25 hours ago gives 1500 minutes, which is not below
                // 1440, so it is logged as stale and null is returned.
                if (DateTime.UtcNow - environmentInfo.CurrentDtUtc < TimeSpan.FromMinutes(staleEnvironmentInfoThreadholdInMinutes))
                {
                    s_logger.DebugFormat("Loaded environmentInfo obtained at {0} from file {1}", environmentInfo.CurrentDtUtc, filename);
                }
                else
                {
                    s_logger.DebugFormat("Stale environmentInfo obtained at {0}, staleEnvironmentInfoThreadholdInMinutes={1} from file {2}", 
                        environmentInfo.CurrentDtUtc, 
                        staleEnvironmentInfoThreadholdInMinutes,
                        filename);
                    environmentInfo = null;
                }
            }
            return environmentInfo;
        }

        /// <summary>
        /// Only the skip flag suppresses the write; the legacy-cache setting checked in
        /// LoadEnvironmentInfo is not consulted here, and any I/O exception propagates to
        /// GetOrDiscoverTopology.
        /// </summary>
        private static void SaveEnvironmentInfo(EnvironmentInfo environmentInfo)
        {
            if (s_skipEnvironmentInfoFileOperations)
            {
                return;
            }

            string serializd = JsonConvert.SerializeObject(environmentInfo);
            string filename = GetEnvironmentInfoFilename();
            lock (s_environmentInfoFileLock)
            {
                // Overwrites the whole file each time, so the file always holds just the latest
                // saved topology.
                File.WriteAllText(filename, serializd);
            }
            s_logger.DebugFormat("Saved environmentInfo obtained at {0} to file {1}", environmentInfo.CurrentDtUtc, filename);
        }

        /// <summary>
        /// Calling this creates the folder as a side effect, which is why both callers check the
        /// skip flag first.
        /// </summary>
        private static string GetEnvironmentInfoFilename()
        {
            // A configured MonitorStoreFolderPath takes precedence; an empty or whitespace value
            // falls back to the ApplicationData folder.
            string monitorStoreFolderPath = Settings.GetString("MonitorStoreFolderPath", null);
            if (string.IsNullOrWhiteSpace(monitorStoreFolderPath))
            {
                monitorStoreFolderPath = EnvironmentConfig.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            // With the default folder this gives
            // "<ApplicationData>\Zalmevik.Cloud.Proxy.ADTopologyFinder\EnvironmentInfo.txt".
            string environmentInfoFolderPath = string.Format(@"{0}\{1}", monitorStoreFolderPath, FOLDER_NAME);
            // The existence check and creation share the file lock so two threads do not both try
            // to create the folder.
            lock (s_environmentInfoFileLock)
            {
                if (!Directory.Exists(environmentInfoFolderPath))
                {
                    Directory.CreateDirectory(environmentInfoFolderPath);
                }
            }
            return string.Format(@"{0}\{1}", environmentInfoFolderPath, FILE_NAME);
        }
        #endregion

        /// <summary>
        /// True whenever any whitelisted controller names are configured, even if none of them
        /// could be resolved; in that case the two sets below stay empty and nothing counts as
        /// whitelisted.
        /// </summary>
        private readonly bool m_hasWhiteList;
        private readonly HashSet<string> m_whitelistedDomains;
        private readonly HashSet<string> m_whitelistedDomainControllers;
        /// <summary>
        /// Set by GetForests and compared against each forest's name to mark the current forest.
        /// </summary>
        private string m_currentForestname;
        /// <summary>
        /// Forests already dequeued; GetTrusts uses it to avoid queueing a forest that has been
        /// processed.
        /// </summary>
        private HashSet<string> m_visitedForests;
        /// <summary>
        /// Breadth-first queue of forest names, seeded with the current forest and extended by
        /// GetTrusts.
        /// </summary>
        private Queue<string> m_pendingForestNames;
        private readonly bool m_shouldGetTrustedForestsInfo;
        private readonly bool m_shouldGetSiteInfo;
        private readonly bool m_shouldGetSiteServers;
        /// <summary>
        /// When true, controller and domain details are gathered even for entries outside the
        /// whitelist.
        /// </summary>
        private readonly bool m_completeInfoForUnwhitelisted;
        private readonly CancellationToken m_cancellationToken;

        /// <summary>
        /// Default worker limit for the domain, domain-controller and site loops, each overridable
        /// by its own thread-limit setting.
        /// </summary>
        internal const int c_defaultMaxDegreeOfParallelism = 4;

        public ADTopologyFinder(CancellationToken cancellationToken)
        {
            // Must be assigned before the whitelist lookup below, which checks this token inside
            // its loop.
            m_cancellationToken = cancellationToken;
            // Contacts every whitelisted server over LDAP during construction, so creating an
            // instance can take network time.
            GetWhitelistedDomainsAndControllers(
                out m_hasWhiteList, 
                out m_whitelistedDomains, 
                out m_whitelistedDomainControllers);
            m_shouldGetTrustedForestsInfo = Settings.ActiveDirectoryDiscoverForeignForests;
            s_logger.DebugFormat("m_shouldGetTrustedForestsInfo={0}", m_shouldGetTrustedForestsInfo);
            m_shouldGetSiteInfo = Settings.ActiveDirectoryGetSiteInfo;
            s_logger.DebugFormat("m_shouldGetSiteInfo={0}", m_shouldGetSiteInfo);
            m_shouldGetSiteServers = Settings.ActiveDirectoryGetSiteServers;
            s_logger.DebugFormat("m_shouldGetSiteServers={0}", m_shouldGetSiteServers);
            m_completeInfoForUnwhitelisted = Settings.ActiveDirectoryCompleteInfoForUnwhitelisted;
            s_logger.DebugFormat("m_completeInfoForUnwhitelisted={0}", m_completeInfoForUnwhitelisted);
        }

        #region public instance methods

        /// <summary>
        /// Fills an EnvironmentInfo field by field; the first failure stops the remaining steps,
        /// and the exception text is stored on the result instead of being thrown.
        /// </summary>
        public EnvironmentInfo DiscoverTopology()
        {
            s_logger.DebugFormat("Connector registry settings:\n{0}", Settings.DumpAllSetttings());
            var stopWatch = Stopwatch.StartNew();
            EnvironmentInfo environmentInfo = new EnvironmentInfo();

            try
            {
                // Set first so that even a failed discovery carries a timestamp, which
                // LoadEnvironmentInfo later uses to judge staleness.
                environmentInfo.CurrentDtUtc = DateTime.UtcNow;
                // An empty list rather than null if a step before GetForests throws.
                environmentInfo.Forests = new List<ForestInfo>();
                environmentInfo.Joined = ADHelper.IsADIntegrated;
                environmentInfo.CurrentUserDomain = Environment.UserDomainName;
                // The AD.ForestName setting only changes the reported name; GetForests still
                // starts from Forest.GetCurrentForest().
                environmentInfo.CurrentForest = Settings.GetString("AD.ForestName", null) ?? Forest.GetCurrentForest().Name;
                environmentInfo.CurrentDomain = Settings.GetString("AD.DomainName", null) ?? Domain.GetCurrentDomain().Name;
                environmentInfo.CurrentSite = ADUtility.ObtainCurrentSiteName();
                environmentInfo.MachineSid = Account.TryGetComputerSid();
                environmentInfo.Forests = GetForests();
            }
            catch (Exception e) //don't crash the proxy
            {
                // Any step, including GetForests, can land here; fields set before the failing
                // step keep their values.
                environmentInfo.EnvironmentInfoException = e.ToString();
                s_logger.WarnFormat("environmentInfo.EnvironmentInfoException={0}", environmentInfo.EnvironmentInfoException);
            }
            // Recorded in both the success and failure cases, since it is outside the try.
            environmentInfo.MsSpentForDiscovery = stopWatch.ElapsedMilliseconds;
            string json = JsonConvert.SerializeObject(environmentInfo);
            s_logger.DebugFormat("EnvironmentInfo found in {0} ms: {1}", environmentInfo.MsSpentForDiscovery, json);
            return environmentInfo;
        }

        /// <summary>
        /// Resolves each configured server through its RootDSE to the domain it serves and its DNS
        /// host name, so later checks can match by those names; both sets compare
        /// case-insensitively.
        /// </summary>
        private void GetWhitelistedDomainsAndControllers(out bool hasWhiteList, out HashSet<string> whitelistedDomains, out HashSet<string> whitelistedDomainControllers)
        {
            whitelistedDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            whitelistedDomainControllers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string[] desiredServers = Settings.ActiveDirectoryWhiteListedDomainControllers;
            // An empty setting disables whitelisting: every domain and controller is then treated
            // as whitelisted by the checks that test m_hasWhiteList.
            hasWhiteList = desiredServers.Length != 0;
            if (!hasWhiteList)
            {
                s_logger.DebugFormat("No whitelist");
                return;
            }
            foreach (string desiredServer in desiredServers)
            {
                // A cancelled lookup leaves the sets partly filled while hasWhiteList stays true,
                // so unresolved entries are treated as not whitelisted.
                if (m_cancellationToken.IsCancellationRequested)
                {
                    s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                    break;
                }

                s_logger.DebugFormat("desiredDomainController: {0}", desiredServer);
                if (string.IsNullOrWhiteSpace(desiredServer))
                {
                    s_logger.WarnFormat("WhiteSpace desiredServer detected, skip!");
                    continue;
                }
                try
                {
                    // ServerBind targets exactly the named server, and the connection is
                    // authenticated, signed and sealed.
                    var rootDSE = new DirectoryEntry("LDAP://" + desiredServer + "/RootDSE", null, null,
                        AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing | AuthenticationTypes.ServerBind);
                    // The default naming context is a domain DN, which ADUtility.DomainFromDN
                    // turns into the domain name that GetDomainInfo compares against.
                    string domainName = ADUtility.DomainFromDN((string)rootDSE.Properties["defaultNamingContext"].Value);
                    string controllerName = (string)rootDSE.Properties["dnsHostName"].Value;
                    whitelistedDomains.Add(domainName);
                    whitelistedDomainControllers.Add(controllerName);
                    s_logger.DebugFormat("Added whitelisted domain '{0}' and controller '{1}'", domainName, controllerName);
                }
                catch (Exception e)
                {
                    // A server that cannot be reached only loses its own entries; the remaining
                    // servers are still resolved.
                    s_logger.WarnFormat("Exception caught and swallowed for desiredServer '{0}': {1}", desiredServer, e);
                }
            }
        }
        #endregion

        #region private forest methods
        /// <summary>
        /// Processes forests breadth-first: the queue starts with the current forest, and
        /// GetTrusts, called inside GetForestInfo, appends trusted forests found while each forest
        /// is read.
        /// </summary>
        private List<ForestInfo> GetForests()
        {
            var forests = new List<ForestInfo>();

            m_currentForestname = Forest.GetCurrentForest().Name;
            m_visitedForests = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            m_pendingForestNames = new Queue<string>();
            m_pendingForestNames.Enqueue(m_currentForestname);

            // With trust discovery switched off nothing else is ever queued, so only the current
            // forest is returned.
            while (m_pendingForestNames.Count > 0)
            {
                if (m_cancellationToken.IsCancellationRequested)
                {
                    s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                    break;
                }

                string forestName = m_pendingForestNames.Dequeue();
                // Marked as visited when dequeued, so GetTrusts of this forest will not queue it
                // again.
                m_visitedForests.Add(forestName);
                ForestInfo forestInfo = GetForestInfo(forestName);
                forests.Add(forestInfo);
            }

            // The current forest sorts first, the rest by name ignoring case; for example current
            // "b", others "C" and "a" gives b, a, C.
            forests.Sort((x, y) => { return x.IsCurrentForest ? -1 : y.IsCurrentForest ? 1 : string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });
            return forests;
        }

        /// <summary>
        /// Always returns a ForestInfo, with empty lists and ForestException set if the forest
        /// cannot be read.
        /// </summary>
        private ForestInfo GetForestInfo(string forestName)
        {
            s_logger.DebugFormat("GetForestInfo: forestName: {0}", forestName);

            // Started fresh per forest so the link list below only holds links seen in this
            // forest's sites.
            m_links = new Dictionary<string, LinkInfo>(); 
            var forestInfo = new ForestInfo
            {
                Name = forestName, 
                IsCurrentForest = string.Compare(forestName, m_currentForestname, StringComparison.OrdinalIgnoreCase) == 0,
                ForestTrusts = new List<TrustInfo>(),
                Domains = new List<DomainInfo>(),
                Sites = new List<SiteInfo>(),
                Links = new List<LinkInfo>()
            };

            try
            {
                using (Forest forest = Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest, forestName)))
                {
                    forestInfo.ForestMode = forest.ForestMode.ToString();
                    forestInfo.RootDomainName = forest.RootDomain.Name;
                    // Domains and sites are read at the same time on two tasks; if either throws,
                    // WaitAll throws an AggregateException, which the outer catch records for the
                    // whole forest.
                    Task.WaitAll(new List<Task>() {
                        Task.Factory.StartNew(() => { forestInfo.Domains = GetDomains(forest, forestInfo); }),
                        Task.Factory.StartNew(() => { forestInfo.Sites = GetSites(forest, forestInfo); })
                    }.ToArray());
                    // Runs after the two tasks; any forests it queues are picked up by the loop in
                    // GetForests.
                    forestInfo.ForestTrusts = GetTrusts(forest, forestInfo);
                    // Read only after WaitAll, because GetSites fills m_links from its parallel
                    // workers; sorted by name ignoring case.
                    forestInfo.Links = m_links.Values.ToList();
                    forestInfo.Links.Sort((x, y) => { return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });
                }
            }
            catch (Exception e) //ignore this forest
            {
                // The values gathered before the failure, such as ForestMode, are kept alongside
                // the error text.
                forestInfo.ForestException = e.ToString();
                s_logger.WarnFormat("forestInfo.ForestException={0}", forestInfo.ForestException);
            }

            return forestInfo;
        }
        #endregion

        #region private domain methods

        //search from  forest.RootDomain down for unprocessed domains
        private List<DomainInfo> GetDomains(Forest forest, ForestInfo forestInfo)
        {
            // Reset for each forest; GetDomainInfo writes to these fields, so the lists returned
            // by earlier forests are not touched.
            m_domains = new List<DomainInfo>();
            m_pendingDomains = new ConcurrentQueue<Domain>();
            // The root domain is recorded and queued first, with no parent name.
            GetDomainInfo(forest.RootDomain, null);

            //Process additional root domains of the forest
            foreach (Domain domain in forest.Domains)
            {
                try
                {
                    // Picks up other domains with no parent, i.e. further tree roots in the
                    // forest; the name test skips the root domain already handled above.
                    if (domain.Parent == null && string.Compare(domain.Name, forest.RootDomain.Name, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        GetDomainInfo(domain, null);
                    }
                }
                catch (Exception e)
                {
                    s_logger.WarnFormat("Unexpected exception caught and swallowed when adding additional root domain {0}: {1}", domain.Name, e);
                }
            }

            // Each dequeued domain has its children recorded by GetDomainInfo, which queues them
            // in turn, so the forest is walked level by level from the roots.
            while (m_pendingDomains.Count > 0)
            {
                if (m_cancellationToken.IsCancellationRequested)
                {
                    s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                    break;
                }

                Domain parentDomain = null;
                if (m_pendingDomains.TryDequeue(out parentDomain))
                {
                    // The dequeued Domain is disposed once its children have been handled.
                    using (parentDomain)
                    {
                        try
                        {
                            // Children of one parent are processed in parallel, up to
                            // AD.DomainInfoThreadLimit workers, default 4.
                            ProxyOperationContext.ParallelForEach(parentDomain.Children.OfType<Domain>(), Settings.GetInt("AD.DomainInfoThreadLimit", c_defaultMaxDegreeOfParallelism), m_cancellationToken, childDomain =>
                                {
                                    if (m_cancellationToken.IsCancellationRequested)
                                    {
                                        s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                                        return;
                                    }

                                    GetDomainInfo(childDomain, parentDomain);
                                });
                        }
                        catch (Exception e) //ignore this parent domain
                        {
                            // Overwrites any earlier ForestException text; the loop carries on
                            // with the next queued domain.
                            forestInfo.ForestException = e.ToString();
                            s_logger.WarnFormat("Unexpected exception caught and swallowed when getting children domain info for parentDomain {0}: {1}", parentDomain?.Name, e);
                        }
                    }
                }
            }
            // Sorted by name ignoring case, so the output order does not depend on thread timing.
            m_domains.Sort((x, y) => { return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });

            return m_domains;
        }

        /// <summary>
        /// Records one domain with its controllers, then queues it so its own children are visited;
        /// both steps happen even when reading the domain failed, so the walk continues below a
        /// failing domain.
        /// </summary>
        private void GetDomainInfo(Domain childDomain, Domain parentDomain)
        {
            s_logger.DebugFormat("GetDomainInfo: childDomain: {0}, parentDomain: {1}", childDomain.Name, parentDomain?.Name);

            var domainInfo = new DomainInfo
            {
                Controllers = new List<ControllerInfo>()
            };
            try
            {
                domainInfo.Name = childDomain.Name;
                // Example: with a whitelist resolved to {"corp.example"}, a domain named
                // "CORP.example" matches because the set ignores case, and "sales.example" is not
                // whitelisted.
                domainInfo.WhiteListed = !m_hasWhiteList || m_whitelistedDomains.Contains(childDomain.Name);
                domainInfo.Parent = parentDomain == null ? null : parentDomain.Name;
                // A failing DomainMode is recorded but does not stop controller discovery.
                try
                {
                    domainInfo.DomainMode = childDomain.DomainMode.ToString();
                    s_logger.DebugFormat("Domain - {0}'s DomainMode is {1}", childDomain.Name, childDomain.DomainMode.ToString());
                }
                catch (Exception e)
                {
                    domainInfo.DomainException = e.ToString();
                    s_logger.WarnFormat("Swallowing exception. Domain Mode is invalid for domain {0}: {1}", domainInfo.Name, e);
                }
                // Controllers of unwhitelisted domains are read only when
                // m_completeInfoForUnwhitelisted is set; otherwise the domain is listed with no
                // controllers.
                if (domainInfo.WhiteListed || m_completeInfoForUnwhitelisted)
                {
                    try
                    {
                        // Reads controllers in parallel, up to AD.DcInfoThreadLimit workers,
                        // default 4; each DomainController is disposed after its info is taken.
                        ProxyOperationContext.ParallelForEach(childDomain.DomainControllers.OfType<DomainController>(), Settings.GetInt("AD.DcInfoThreadLimit", c_defaultMaxDegreeOfParallelism), m_cancellationToken, dc =>
                            {
                                using (dc)
                                {
                                    if (m_cancellationToken.IsCancellationRequested)
                                    {
                                        s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                                        return;
                                    }

                                    ControllerInfo controllerInfo = GetControllerInfo(dc);
                                    // The lock is needed because several workers add to the same
                                    // list.
                                    lock (domainInfo.Controllers)
                                    {
                                        domainInfo.Controllers.Add(controllerInfo);
                                    }
                                }
                            });
                    }
                    catch (Exception e)
                    {
                        // Replaces any DomainMode error text; controllers added before the failure
                        // stay, and the fallback below may add one more.
                        domainInfo.DomainException = e.ToString();
                        s_logger.WarnFormat("Unexpected exception caught and swallowed when getting domain controllers for domain {0}: {1}", domainInfo.Name, e);
                        //Fallback - Attempt to find the domain without prior domain knowledge
                        FindFromDomainByServerlessBinding(childDomain, domainInfo);
                    }
                    // Sorted by name ignoring case so the order does not depend on which worker
                    // finished first.
                    domainInfo.Controllers.Sort((x, y) => { return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });
                }
            }
            catch (Exception e) //ignore this domain, don't crash whole proxy
            {
                domainInfo.DomainException = e.ToString();
                s_logger.WarnFormat("domainInfo.DomainException={0}", domainInfo.DomainException);
            }

            // Several parallel GetDomainInfo calls for sibling domains add to this shared list.
            lock (m_domains)
            {
                m_domains.Add(domainInfo);

            }
            m_pendingDomains.Enqueue(childDomain);
        }

        /// <summary>
        /// Binds to the domain by name without ServerBind, so the LDAP locator picks a controller,
        /// and records that single controller; nothing is thrown to the caller.
        /// </summary>
        private void FindFromDomainByServerlessBinding(Domain domain, DomainInfo domainInfo)
        {
            s_logger.DebugFormat("FindFromDomainByServerlessBinding: domain '{0}'", domain.Name);
            try
            {
                DirectoryEntry rootDSE = ADUtility.NewDirectoryEntryWithoutServerBind("LDAP://" + domain.Name + "/RootDSE");
                ControllerInfo dc = GetControllerInfo(rootDSE);
                lock (domainInfo.Controllers)
                {
                    domainInfo.Controllers.Add(dc);
                }
            }
            catch (COMException comex)
            {
                // COM errors are only split for logging: a down server and other failures both
                // leave the controller list as it was.
                if (ADUtility.IsServerDown(comex))
                {
                    s_logger.WarnFormat("FindFromDomainByServerlessBinding: Domain controller is down: {0}", comex);
                }
                else
                {
                    s_logger.WarnFormat("FindFromDomainByServerlessBinding: Failed to find domain controller: {0}", comex);
                }
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("FindFromDomainByServerlessBinding: Failed to find domain controller: {0}", e);
            }
        }

        /// <summary>
        /// Builds controller info from a RootDSE entry when DomainController objects could not be
        /// enumerated; fields that RootDSE cannot give are set to "&lt;unknown&gt;".
        /// </summary>
        private ControllerInfo GetControllerInfo(DirectoryEntry rootDSE)
        {
            string serverName = (string)rootDSE.Properties["dnsHostName"].Value;
            s_logger.DebugFormat("GetControllerInfo: serverName={0}", serverName);
            var controllerInfo = new ControllerInfo
            {
                Name = serverName,
                WhiteListed = !m_hasWhiteList || m_whitelistedDomainControllers.Contains(serverName),
            };
            // Unwhitelisted controllers keep only their name and WhiteListed flag unless complete
            // info is requested.
            if (controllerInfo.WhiteListed || m_completeInfoForUnwhitelisted)
            {
                try
                {
                    string time = (string)rootDSE.Properties["currentTime"].Value;

                    // serverName on RootDSE is the DN of the controller's server object, e.g.
                    // CN=DC1,CN=Servers,CN=Site1,CN=Sites,CN=Configuration,...; two steps up gives
                    // CN=Site1,..., whose name attribute is read below as the site name.
                    string computersTemplateDN = ADUtility.GetParentDN(ADUtility.GetParentDN((string)rootDSE.Properties["serverName"].Value));

                    string siteName;
                    // The site object is read from the same controller, addressed by its host
                    // name, with the DN escaped for use in an LDAP path.
                    using (DirectoryEntry computersTemplateDE = ADUtility.NewDirectoryEntry(@"LDAP://" + serverName + @"/" + ADUtility.EscapeForLdapPath(computersTemplateDN)))
                    {
                        siteName = (string)computersTemplateDE.Properties["name"].Value;
                    }

                    //We can't get this info from root DSE, so it stays unknown
                    controllerInfo.IPAddress = "<unknown>";
                    controllerInfo.SiteName = siteName;
                    controllerInfo.Roles = "<unknown>";
                    controllerInfo.OSVersion = "<unknown>";

                    controllerInfo.GC = ADUtility.IsGCReady(rootDSE);
                    // currentTime is LDAP generalized time, four-digit year down to seconds, one
                    // fractional digit and a trailing Z; if parsing fails, the fields set above
                    // stay and the error text is recorded.
                    controllerInfo.CurrentTime = DateTime.ParseExact(time, @"yyyyMMddHHmmss.fZ", CultureInfo.InvariantCulture).ToUniversalTime();
                }
                catch (Exception e) 
                {
                    controllerInfo.ControllerException = e.ToString();
                    s_logger.WarnFormat("controllerInfo.ControllerException={0}", controllerInfo.ControllerException);
                }
            }
            return controllerInfo;
        }

        /// <summary>
        /// Same whitelist rule as the RootDSE overload, but every field is read from the
        /// DomainController object.
        /// </summary>
        private ControllerInfo GetControllerInfo(DomainController dc)
        {
            s_logger.DebugFormat("GetControllerInfo: dc.Name={0}", dc.Name);

            //Common info 
            var controllerInfo = new ControllerInfo
            {
                Name = dc.Name,                
                WhiteListed = !m_hasWhiteList || m_whitelistedDomainControllers.Contains(dc.Name),
            };
            // A failure part way through keeps the fields already read and records the error text.
            if (controllerInfo.WhiteListed || m_completeInfoForUnwhitelisted)
            {
                try
                {
                    controllerInfo.IPAddress = dc.IPAddress;
                    controllerInfo.SiteName = dc.SiteName;
                    // The role collection is flattened to one string by the DumpToString
                    // extension.
                    controllerInfo.Roles = dc.Roles.Cast<ActiveDirectoryRole>().DumpToString();
                    controllerInfo.OSVersion = dc.OSVersion;
                    controllerInfo.GC = dc.IsGlobalCatalog();
                    controllerInfo.CurrentTime = dc.CurrentTime;
                }
                catch (Exception e)
                {
                    controllerInfo.ControllerException = e.ToString();
                    s_logger.WarnFormat("controllerInfo.ControllerException={0}", controllerInfo.ControllerException);
                }
            }
            return controllerInfo;
        }

        #endregion

        #region private site methods
        /// <summary>
        /// Returns an empty list when site discovery is switched off, which also leaves the
        /// forest's link list empty.
        /// </summary>
        private List<SiteInfo> GetSites(Forest forest, ForestInfo forestInfo)
        {
            var sites = new List<SiteInfo>();
            if (m_shouldGetSiteInfo)
            {
                try
                {
                    // Sites are read in parallel, up to AD.SiteInfoThreadLimit workers, default 4,
                    // each disposed after use; additions to the shared list are locked.
                    ProxyOperationContext.ParallelForEach(forest.Sites.OfType<ActiveDirectorySite>(), Settings.GetInt("AD.SiteInfoThreadLimit", c_defaultMaxDegreeOfParallelism), m_cancellationToken, site =>
                        {
                            using (site)
                            {
                                if (m_cancellationToken.IsCancellationRequested)
                                {
                                    s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                                    return;
                                }

                                SiteInfo siteInfo = GetSiteInfo(site);
                                lock (sites)
                                {
                                    sites.Add(siteInfo);
                                }
                            }
                        });
                }
                catch (Exception e) //ignore this forest, don't crash whole proxy
                {
                    // Runs on the site task at the same time as GetDomains, and either may
                    // overwrite the other's ForestException text.
                    forestInfo.ForestException = e.ToString();
                    s_logger.WarnFormat("Unexpected exception caught and swallowed when getting sites for forest {0}: {1}", forest.Name, e);
                }
                sites.Sort((x, y) => { return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });
            }
            return sites;
        }

        /// <summary>
        /// Reads servers, links, subnets and bridgehead servers in four independent try blocks, so
        /// one failing part does not stop the others; all error texts are joined into
        /// SiteException.
        /// </summary>
        private SiteInfo GetSiteInfo(ActiveDirectorySite site)
        {
            var siteInfo = new SiteInfo
            {
                Name = site.Name,
                Servers = new List<ServerInfo>(),
                LinkNames = new List<string>(),
                Subnets = new List<SubnetInfo>(),
                BridgeheadServers = new List<BridgeheadServerInfo>()
            };

            // Collects one message per failed part, each ending in a newline; it stays empty when
            // every part succeeds.
            var stringBuilder = new StringBuilder();

            try
            {
                // Options and both server lists are read only when site servers are requested.
                if (m_shouldGetSiteServers)
                {
                    siteInfo.Options = site.Options.ToString();
                    foreach (DirectoryServer server in site.Servers)
                    {
                        using (server)
                        {
                            if (m_cancellationToken.IsCancellationRequested)
                            {
                                s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                                // Leaves the loop; the using block still disposes the current
                                // server.
                                break;
                            }
                            var serverInfo = new ServerInfo
                            {
                                Name = server.Name,
                                SiteName = server.SiteName,
                                IPAddress = server.IPAddress
                            };
                            siteInfo.Servers.Add(serverInfo);
                        }
                    }
                    siteInfo.Servers.Sort((x, y) => { return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });
                }
            }
            catch (Exception e) //log and carry on, final output should reflect missing info
            {
                stringBuilder.Append(@"Exception while getting siteInfo.Servers: ");
                stringBuilder.Append(e.ToString() + "\n");
            }

            try
            {
                // Each link is recorded by name on the site and, once per forest, in full in
                // m_links.
                foreach (ActiveDirectorySiteLink link in site.SiteLinks)
                {
                    using (link)
                    {
                        if (m_cancellationToken.IsCancellationRequested)
                        {
                            s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                            break;
                        }

                        // The name is added before the link details are read, so a site can list a
                        // link name even if reading its sites then fails.
                        siteInfo.LinkNames.Add(link.Name);
                        var linkInfo = new LinkInfo
                        {
                            Name = link.Name,
                            Cost = link.Cost,
                            ReplicationInterval = link.ReplicationInterval.ToString(),
                            SiteNames = new List<string>()
                        };
                        foreach (ActiveDirectorySite linkSite in link.Sites)
                        {
                            using (linkSite)
                            {
                                linkInfo.SiteNames.Add(linkSite.Name);
                            }
                        }
                        // Other sites' workers use the same dictionary, so the check and add are
                        // done together under the lock.
                        lock (m_links)
                        {
                            // When several sites share a link, the first site to reach it stores
                            // the LinkInfo and later copies are dropped.
                            if (!m_links.ContainsKey(link.Name)) //unique
                            {
                                m_links.Add(link.Name, linkInfo);
                            }
                        }
                    }
                }
                siteInfo.LinkNames.Sort((x, y) => { return string.Compare(x, y, StringComparison.OrdinalIgnoreCase); });
            }
            catch (Exception e) //log and carry on, final output should reflect missing info
            {
                stringBuilder.Append(@"Exception while getting siteInfo.Links: ");
                stringBuilder.Append(e.ToString() + "\n");
            }

            try
            {
                foreach (ActiveDirectorySubnet subnet in site.Subnets)
                {
                    using (subnet)
                    {

                        if (m_cancellationToken.IsCancellationRequested)
                        {
                            s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                            break;
                        }

                        // The subnet's own site is read back, so SiteName is the name reported by
                        // AD for that subnet.
                        var subnetInfo = new SubnetInfo
                        {
                            Name = subnet.Name,
                            Location = subnet.Location,                            
                            SiteName = subnet.Site.Name
                        };
                        siteInfo.Subnets.Add(subnetInfo);
                    }
                }
                siteInfo.Subnets.Sort((x, y) => { return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });
            }
            catch (Exception e) //log and carry on, final output should reflect missing info
            {
                stringBuilder.Append(@"Exception while getting siteInfo.Subnets: ");
                stringBuilder.Append(e.ToString() + "\n");
            }

            try
            {
                if (m_shouldGetSiteServers)
                {
                    foreach (DirectoryServer server in site.BridgeheadServers)
                    {
                        using (server)
                        {
                            if (m_cancellationToken.IsCancellationRequested)
                            {
                                s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                                break;
                            }

                            var bridgeheadServerInfo = new BridgeheadServerInfo
                            {
                                Name = server.Name,
                                IPAddress = server.IPAddress
                            };
                            siteInfo.BridgeheadServers.Add(bridgeheadServerInfo);
                        }
                    }
                    siteInfo.BridgeheadServers.Sort((x, y) => { return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });
                }
            }
            catch (Exception e) //log and carry on, final output should reflect missing info
            {
                stringBuilder.Append(@"Exception while getting siteInfo.BridgeheadServers: ");
                stringBuilder.Append(e.ToString() + "\n");
            }

            // SiteException stays null when every part succeeded.
            if (stringBuilder.Length > 0)
            {
                siteInfo.SiteException = stringBuilder.ToString();
                s_logger.WarnFormat("siteInfo.SiteException={0}", siteInfo.SiteException);
            }

            return siteInfo;
        }
        #endregion

        #region private trust methods
        /// <summary>
        /// Records each trust of the forest and queues the target of every two-way forest trust not
        /// yet visited, which is how GetForests reaches foreign forests.
        /// </summary>
        private List<TrustInfo> GetTrusts(Forest forest, ForestInfo forestInfo)
        {
            var trustInfos = new List<TrustInfo>();
            // When foreign-forest discovery is off, no trusts are read and nothing is queued, so
            // only the current forest is discovered.
            if (m_shouldGetTrustedForestsInfo)
            {
                try
                {
                    foreach (TrustRelationshipInformation trust in forest.GetAllTrustRelationships())
                    {
                        if (m_cancellationToken.IsCancellationRequested)
                        {
                            s_logger.DebugFormat("Canceling AD topology finding due to cancellation token set");
                            break;
                        }

                        var trustInfo = new TrustInfo
                        {
                            SourceName = trust.SourceName,
                            TargetName = trust.TargetName,
                            TrustDirection = trust.TrustDirection.ToString(),
                            TrustType = trust.TrustType.ToString()
                        };

                        // Every trust is listed, including one-way and non-forest trusts; only the
                        // test below limits which forests are walked.
                        trustInfos.Add(trustInfo);

                        //Check whether there are trusted forests not yet covered in our general domain covering algorithm
                        if (trust.TrustDirection == TrustDirection.Bidirectional //Can read the foreign forest
                            && trust.TrustType == TrustType.Forest //Only forest trusts
                            && !m_visitedForests.Contains(trust.TargetName)) //Don't bother with already read forest
                        {
                            // The queue may receive the same name from more than one forest before
                            // that forest is visited, since visited is only updated when a name is
                            // dequeued.
                            m_pendingForestNames.Enqueue(trust.TargetName);
                        }
                    }
                }
                catch (Exception e) //ignore this forest, don't crash whole proxy
                {
                    forestInfo.ForestException = e.ToString();
                    s_logger.WarnFormat("Unexpected exception caught and swallowed when getting trust for forest {0}: {1}", forest.Name, e);
                }
                // Sorted by target name ignoring case; on failure the list holds the trusts read
                // before the error.
                trustInfos.Sort((x, y) => { return string.Compare(x.TargetName, y.TargetName, StringComparison.OrdinalIgnoreCase); });
            }
            return trustInfos;
        }
        #endregion
    }
}
