using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Newtonsoft.Json;
// using Quartz.Util; (Quartz 2's utility namespace; nothing from it is used)
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Helper class to send updates of trusted forests and domains
    /// to the cloud.
    /// </summary>
    /// <remarks>
    /// Given a list of updated trusted forests and domains, the
    /// cloud service expects to always have the complete lists in
    /// a single Rpc call for NotifyForest and NotifyDomains.
    /// 
    /// This class exists to consolidate both updates and to track
    /// what the cloud knows about the environment to make sure the
    /// next update calculates relative to what the cloud knows.
    /// </remarks>
    public static class EnvironmentNotifier
    {
        #region Declarations
        private static readonly ILog s_logger = LogManager.GetLogger("EnvironmentNotifier");

        /// <summary>
        /// One lock serialises every notification pass, so the three cached snapshots below are
        /// read and replaced by only one pass at a time.
        /// </summary>
        private static object s_notifyLock = new object();
        /// <summary>
        /// A null snapshot means the cloud has not yet acknowledged anything, so the next
        /// comparison always reports a change and sends.
        /// </summary>
        private static List<string> s_oldTrustedForests = null;
        private static List<ProxyDomainInfo> s_oldDomainInfo = null;
        private static EnvironmentInfo s_oldEnvironmentInfo = null;
        #endregion

        #region Public methods

        /// <summary>
        /// Notify cloud of trusted forests and domains.
        /// </summary>
        public static void Notify(CancellationToken cancelToken)
        {
            Notify(cancelToken, false);
        }

        /// <summary>
        /// Notify cloud of trusted forests and domains.
        /// </summary>
        /// <param name="force">Force update</param>
        public static void Notify(CancellationToken cancelToken, bool force)
        {
            // The whole sequence runs under the lock; a second caller waits for the first pass to
            // finish instead of interleaving RPCs or racing on the cached snapshots.
            lock (s_notifyLock)
            {
                // Cancellation is checked between steps, so an early return can leave later steps
                // unsent for this pass; they are retried on the next call because their snapshots
                // were not updated.
                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                // Capture and notify of trusted forests
                NotifyIfTrustedForestsChanged();

                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                // Capture and notify of trusted domains
                NotifyCloudIfDomainInfoChanged(cancelToken);

                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                // Only the topology step takes force; forests and domains are always compared
                // against their cached lists.
                NotifyIfEnvironmentChanged(cancelToken, force);

                // Health is reported only when the pass was not cancelled before this point.
                HealthNotifier.NotifyHealth();
            }
        }

        /// <summary>
        /// Gets trusted forests for current domain. This includes
        /// intransitive forest roots. (This requires one call to
        /// Rpc to cloud - which will be ignored if the forest list
        /// did not change since the last notification.)
        /// </summary>
        private static void NotifyIfTrustedForestsChanged()
        {
            try
            {
                s_logger.DebugFormat("Checking if trusted forests information is changed");

                List<string> newTrustedForests = ADHelper.GetTrustedForests();
                if (IsTrustedForestInfoChanged(newTrustedForests, s_oldTrustedForests))
                {
                    ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
                    {
                        s_logger.InfoFormat("Notifying cloud with forest list: {0}", newTrustedForests.Count);

                        channel.NotifyForests(newTrustedForests);
                    });

                    // The snapshot is replaced only after the RPC returns without throwing, so a
                    // failed call leaves the old list in place and the same change is sent again
                    // next time.
                    s_oldTrustedForests = newTrustedForests;
                }
                else
                {
                    s_logger.DebugFormat("No change in forest information");
                }
            }
            catch (Exception e)
            {
                s_logger.Error("Encountered unhandled exception when finding trusted forests", e);
            }
        }

        /// <summary>
        /// Return true if the two forest lists differ.
        /// </summary>
        private static bool IsTrustedForestInfoChanged(List<string> newTrustedForests, List<string> oldTrustedForests)
        {
            // Comparison is case-insensitive and ignores order: equal counts plus every new name
            // found in the old list. With duplicates this can miss a change, for example {a, a, b}
            // against {a, b, b}.
            return oldTrustedForests == null ||
                newTrustedForests.Count != oldTrustedForests.Count ||
                newTrustedForests.Any(p => !(oldTrustedForests.Any(fi => fi.EqualsIgnoreCase(p))));
        }

        /// <summary>
        /// Gets trusted domains for tenant. This includes the
        /// current domain as well as outbound, inbound, and
        /// bidirectional domain trusts. (This requires one call to
        /// Rpc to cloud - which will be ignored if the forest list
        /// did not change since the last notification.)
        /// </summary>
        internal static void NotifyCloudIfDomainInfoChanged(CancellationToken cancelToken)
        {
            try
            {
                s_logger.DebugFormat("Checking if domain information is changed");
                // Domains whose GUID lookup fails are dropped from this list, which then differs
                // from the cached one and triggers a resend.
                List<ProxyDomainInfo> newDomainInfo = FindDomainInfo();

                if (cancelToken.IsCancellationRequested)
                {
                    s_logger.DebugFormat("Skipping notifying domains to cloud due to cancellation token set");
                    return;
                }

                // Add alt UPNs to our domain info list.
                newDomainInfo.AddRange(FindUpnInfo());

                if (cancelToken.IsCancellationRequested)
                {
                    s_logger.DebugFormat("Skipping notifying domains to cloud due to cancellation token set");
                    return;
                }

                if (IsDomainInfoChanged(newDomainInfo, s_oldDomainInfo))
                {
                    ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
                    {
                        // Aggregate without a seed throws on an empty list; the outer catch then
                        // logs it and nothing is sent or cached.
                        s_logger.InfoFormat("Notifying cloud with domain list. Num domains {0}, Domains: {1}",
                            newDomainInfo.Count,
                            newDomainInfo.Select(i => i.DomainName).Aggregate((i, j) => i + ", " + j));
                        channel.NotifyDomains(newDomainInfo);
                        s_logger.DebugFormat("NotifyDomains succeeded.");

                        // The snapshot is set inside the RPC delegate, right after NotifyDomains
                        // returns, so it only changes when the call itself succeeded.
                        s_oldDomainInfo = newDomainInfo;
                    });
                }
                else
                {
                    s_logger.DebugFormat("No change in domain information");
                }
            }
            catch (Exception e)
            {
                s_logger.Error("Encountered unhandled exception when notifying domains", e);
            }
        }

        /// <summary>
        /// Little helper function to get the domain info list
        /// that we will send to the cloud, consolidating and
        /// error handling when looping over domains to generate
        /// the list.
        /// </summary>
        private static List<ProxyDomainInfo> FindDomainInfo()
        {
            List<ProxyDomainInfo> newDomainInfo = new List<ProxyDomainInfo>();

            foreach (string domainName in ADHelper.GetAllDomainNames())
            {
                try
                {
                    // IsUpn false marks a real domain; its object id is the directory's domain
                    // GUID.
                    ProxyDomainInfo proxyDomainInfo = new ProxyDomainInfo
                    {
                        DomainName = domainName,
                        DomainObjectId = ADHelper.GetDomainGuid(domainName).ToString(),
                        IsUpn = false
                    };

                    s_logger.DebugFormat("Adding domain {0} (Guid: {1})", proxyDomainInfo.DomainName, proxyDomainInfo.DomainObjectId);

                    newDomainInfo.Add(proxyDomainInfo);
                }
                catch (Exception e)
                {
                    s_logger.Error("Encountered unhandled exception when finding domain info", e);
                }
            }

            return newDomainInfo;
        }

        /// <summary>
        /// Return the new upn list.
        /// </summary>
        private static List<ProxyDomainInfo> FindUpnInfo()
        {
            IEnumerable<string> visibleAltUpns = ADHelper.GetVisibleAltUPNs();
            List<ProxyDomainInfo> newDomainInfo = new List<ProxyDomainInfo>();

            foreach (string upnString in visibleAltUpns)
            {
                ProxyDomainInfo proxyDomainInfo = new ProxyDomainInfo
                {
                    DomainName = upnString,
                    DomainObjectId = new Guid(upnString.ToLower().GetMurmur3Hash()).ToString(),
                    IsUpn = true
                };

                s_logger.DebugFormat("Adding alt upn {0} (Guid: {1})", proxyDomainInfo.DomainName, proxyDomainInfo.DomainObjectId);

                newDomainInfo.Add(proxyDomainInfo);
            }

            return newDomainInfo;
        }

        private static bool IsDomainInfoChanged(List<ProxyDomainInfo> newDomainInfo, List<ProxyDomainInfo> savedDomainInfo)
        {
            if ((savedDomainInfo == null) || (newDomainInfo.Count != savedDomainInfo.Count))
            {
                return true;
            }

            // A domain matches only when both object id and name agree, ignoring case. Count plus
            // containment ignores order, so reordering alone is not treated as a change.
            if (newDomainInfo.Any(proxyDomainInfo => !(savedDomainInfo.Any(di => di.DomainObjectId.EqualsIgnoreCase(proxyDomainInfo.DomainObjectId) && di.DomainName.EqualsIgnoreCase(proxyDomainInfo.DomainName)))))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Discovers environment information and report it to the cloud when the environment
        /// is changed.
        /// </summary>
        /// <param name="cancelToken"></param>
        private static void NotifyIfEnvironmentChanged(CancellationToken cancelToken, bool force)
        {
            try
            {
                s_logger.DebugFormat("Checking if topology information is changed");
                EnvironmentInfo currentEnvronmentInfo = null;
                // Both branches end with the same EnvironmentInfo shape; the newer cache only
                // refreshes discovery, and the details are then read from ADTopologyFinder.
                if (ADUtility.UseLegacyADEnvCache())
                {
                    currentEnvronmentInfo = ADTopologyFinder.GetOrDiscoverTopology(cancelToken, force);
                }
                else
                {
                    // Update the discovery info using new AD env cache. 
                    ADUtility.Environment.Update(cancelToken, force, "NotifyIfEnvironmentChanged");

                    // The new AD env cache doesn't populate the discovery info. Here we user old 
                    // API ADTopologyFinder::CurrentEnvironmentInfo to get the topology with details.
                    currentEnvronmentInfo = ADTopologyFinder.CurrentEnvironmentInfo;
                }

                if (cancelToken.IsCancellationRequested)
                {
                    s_logger.DebugFormat("Ignoring notifying environment change due to cancellation token set");
                    return;
                }

                // The comparison runs against the last snapshot the cloud accepted, not the last
                // one discovered.
                if (IsEnvironmentChanged(currentEnvronmentInfo, s_oldEnvironmentInfo))
                {
                    ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
                    {
                        s_logger.InfoFormat("Notifying cloud because topology information is changed");
                        // This creates a EnvironmentInfo and sends it to the cloud
                        channel.NotifyEnvironmentInfo(currentEnvronmentInfo);
                    });

                    s_oldEnvironmentInfo = currentEnvronmentInfo;
                }
                else
                {
                    s_logger.DebugFormat("No change in environment information");
                }
            }
            catch (Exception e)
            {
                s_logger.Error("Encountered unhandled exception when calculating change in environment.", e);
            }
        }

        /// <summary>
        /// Checks if the new environment info is really a change in the environment.
        /// </summary>
        private static bool IsEnvironmentChanged(EnvironmentInfo newEnvInfo, EnvironmentInfo oldEnvInfo)
        {
            bool debugDump = Settings.GetBool("Debug.DumpChangedEnvironment", false);

            // Everything changed if we do not have a saved copy, and Rpc not accessible
            if (oldEnvInfo == null ||
                newEnvInfo.Joined != oldEnvInfo.Joined ||
                newEnvInfo.CurrentSite != oldEnvInfo.CurrentSite ||
                newEnvInfo.CurrentUserDomain != oldEnvInfo.CurrentUserDomain ||
                newEnvInfo.DirectoryServiceUuid != oldEnvInfo.DirectoryServiceUuid ||
                newEnvInfo.ProxyUuid != oldEnvInfo.ProxyUuid)
            {
                if (debugDump)
                {
                    var oldEnvInfoStr = (oldEnvInfo == null) ? null : JsonConvert.SerializeObject(oldEnvInfo);
                    var newEnvInfoStr = JsonConvert.SerializeObject(newEnvInfo);
                    s_logger.DebugFormat("Environment changed. old: {0}, new: {1}", oldEnvInfoStr, newEnvInfoStr);
                }

                return true;
            }

            // do deep clone so that the nullification process do not interfere the original objects
            // in memory.
            EnvironmentInfo newEnvInfoClone = newEnvInfo.DeepClone();
            EnvironmentInfo oldEnvInfoClone = oldEnvInfo.DeepClone();
            NullifyNonRequiredProps(newEnvInfoClone);
            NullifyNonRequiredProps(oldEnvInfoClone);

            // The hash is of the JSON text, so property and list order count: the same data in a
            // different order reads as a change.
            string newEnvInfoCloneHash = ComputeHash(newEnvInfoClone);
            string oldEnvInfoCloneHash = ComputeHash(oldEnvInfoClone);

            bool changed = newEnvInfoCloneHash != oldEnvInfoCloneHash;

            if (changed)
            {
                if (debugDump)
                {
                    var oldEnvInfoCloneStr = (oldEnvInfoClone == null) ? null : JsonConvert.SerializeObject(oldEnvInfoClone);
                    var newEnvInfoCloneStr = (newEnvInfoClone == null) ? null : JsonConvert.SerializeObject(newEnvInfoClone);
                    s_logger.DebugFormat("Environment changed. old: {0}, new: {1}", oldEnvInfoCloneStr, newEnvInfoCloneStr);
                }
            }

            return changed;
        }

        /// <summary>
        /// Nullifies some discovered info that does not cause us to send extra data to the cloud. This way, 
        /// those fields are ignored in the equality test. (This is a workaround until a more appropriate way
        /// is implemented to support hash calculation for structural equality match. The problem with the 
        /// old fashion way of data model processing is that some model extension/property (which might have
        /// no functional interest) causes the data model to be changed while the processing logic is keeping
        /// the same. )
        /// </summary>
        private static void NullifyNonRequiredProps(EnvironmentInfo e)
        {
            // Timestamps, timings and exception details change on every discovery, so they are
            // reset here to stop them from producing a resend every pass.
            e.CloudReceiptTimestampUtc = DateTime.MinValue;
            e.CurrentDtUtc = DateTime.MinValue;
            e.MsSpentForDiscovery = 0;
            e.EnvironmentInfoException = null;

            if (e.Forests != null)
            {
                foreach (var f in e.Forests)
                {
                    f.ForestException = null;
                    if (f.Sites != null)
                    {
                        foreach (var s in f.Sites)
                        {
                            s.SiteException = null;
                        }
                    }

                    if (f.Domains != null)
                    {
                        foreach (var d in f.Domains)
                        {
                            d.DomainException = null;
                            if (d.Controllers != null)
                            {
                                foreach (var c in d.Controllers)
                                {
                                    c.ControllerException = null;
                                    // A controller's clock reading differs on every poll, so it is
                                    // excluded the same way.
                                    c.CurrentTime = DateTime.MinValue;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Helper method to compute a hash of any serializable object,
        /// used to test model equality by comparing hash rather than doing
        /// comparison of full model.
        /// </summary>
        private static string ComputeHash(object obj)
        {
            // The hash is SHA-512 over the UTF-8 bytes of compact JSON, rendered as hex text;
            // equal hashes stand in for structural equality.
            var obj_str = JsonConvert.SerializeObject(obj, Formatting.None);
            using (var h = Zalmevik.Dravonex.Core.Encryption.AlgorithmHelper.GetSha512())
            {
                return new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary(h.ComputeHash(Encoding.UTF8.GetBytes(obj_str))).ToString();
            }
        }
        #endregion
    }
}
