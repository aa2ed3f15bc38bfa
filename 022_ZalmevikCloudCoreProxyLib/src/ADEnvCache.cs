using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// The AD environment (forests, domains, controllers) the connector searches, kept as an
    /// ADTopologyCache over the topology ADTopologyFinder discovered (or read back from its
    /// file). The legacy manager: Update rebuilds the cache only when discovery gave a new
    /// topology; the first use before any Update discovers it.
    /// </summary>
    public class ADEnvCache : IADEnvManager
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ADEnvCache");

        private readonly object m_lock = new object();
        private ADTopologyCache m_cache;
        private EnvironmentInfo m_environmentInfo;

        protected virtual bool ForceDiscovery
        {
            get { return false; }
        }

        public void Update(CancellationToken cancelToken, bool force, string tag)
        {
            s_logger.DebugFormat("Update({0}, force={1})", tag, force);
            var environmentInfo = ADTopologyFinder.GetOrDiscoverTopology(cancelToken, force || ForceDiscovery);
            lock (m_lock)
            {
                if (m_cache == null || !ReferenceEquals(environmentInfo, m_environmentInfo))
                {
                    m_cache = new ADTopologyCache(environmentInfo, cancelToken);
                    m_environmentInfo = environmentInfo;
                }
            }
        }

        private ADTopologyCache Cache
        {
            get
            {
                lock (m_lock)
                {
                    if (m_cache != null)
                        return m_cache;
                }
                Update(CancellationToken.None, false, "first use");
                lock (m_lock)
                {
                    return m_cache;
                }
            }
        }

        public List<DataEntity> GetForests(Func<DataEntity, bool> predicate) { return Cache.GetForests(predicate); }

        public List<DataEntity> GetDomains(Func<DataEntity, bool> predicate) { return Cache.GetDomains(predicate); }

        public DataEntity GetDomain(string domainName) { return Cache.GetDomain(domainName); }

        public IEnumerable<DataEntity> GetDomainControllers(Func<DataEntity, bool> predicate) { return Cache.GetDomainControllers(predicate); }

        public DataEntity GetDomainController(string serverName) { return Cache.GetDomainController(serverName); }

        public IEnumerable<DataEntity> GetAvailableDomainControllers(Func<DataEntity, bool> predicate, Func<DataEntity, bool> isPreferredDC) { return Cache.GetAvailableDomainControllers(predicate, isPreferredDC); }

        public void MarkDomainControllerOnline(DataEntity dcInfo) { Cache.MarkDomainControllerOnline(dcInfo); }

        public void MarkDomainControllerOffline(DataEntity dcInfo) { Cache.MarkDomainControllerOffline(dcInfo); }

        public string GetForestNameFromUserOrComputerSid(SecurityIdentifier principalSid) { return Cache.GetForestNameFromUserOrComputerSid(principalSid); }

        public string GetDomainNameFromUserOrComputerSid(SecurityIdentifier principalSid) { return Cache.GetDomainNameFromUserOrComputerSid(principalSid); }
    }

    /// <summary>
    /// The current manager (AD.UseLegacyADEnvCache off): every Update discovers the topology
    /// afresh.
    /// </summary>
    public class ADEnvManager : ADEnvCache
    {
        protected override bool ForceDiscovery
        {
            get { return true; }
        }
    }
}
