using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.GP;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Microsoft.Isam.Esent.Collections.Generic;
using Newtonsoft.Json;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Zalmevik.Cloud.iOS.Proxy
{
    /// <summary>
    /// Provides a service that starts and stops the iOS proxy,
    ///  registering itself with the service manager.
    /// {ServiceManager.Instance().Add(ICfw2Service)}
    /// </summary>
    public class iOSProxyService : ICfw2Service
    {
        private static iOSProxy m_singletonProxyObject;
        private Thread m_startThread;
        private ILog m_logger;

        /// <summary>
        /// Singleton proxy instance
        /// </summary>
        public static iOSProxy SingletonProxy
        {
            get
            {
                return m_singletonProxyObject;
            }
        }

        public iOSProxyService()
        {
            this.m_logger = LogManager.GetLogger("iOSProxy");
            // Registration happens in the constructor, so creating the service is enough for the
            // service manager to call Start and Stop on it.
            ServiceManager.Instance().Add(this);
        }

        /// <summary>
        /// Called when the component gets started. Event thrown by the Service Manager
        /// once the service is registered.
        /// </summary>
        /// <param name="args">Arguments passed in from the service manager</param>
        public void Start(string[] args)
        {
            // The start thread stays non-null until Stop joins it, so a second Start before Stop
            // does nothing.
            if (m_startThread != null)
            {
                m_logger.Debug("iOSService Start skipped. Service already started");
                return;
            }
            // When the service is disabled or not joined to a domain, no thread is created and the
            // proxy is never built.
            if (ServiceManager.Instance().IsEnabled)
            {
                m_logger.Debug("iOSService Start");

                // DON'T BLOCK the cfw2 main thread
                m_startThread = new Thread(StartHelper);
                // Building the scheduler and starting the proxy run on this thread so Start
                // returns to the service manager right away.
                m_startThread.Start();
            }
        }

        private void StartHelper()
        {
            // The static field is assigned only on the start thread, so it stays null until that
            // thread runs.
            m_singletonProxyObject = new iOSProxy(new StdSchedulerFactory().GetScheduler());
            m_singletonProxyObject.Start();
        }

        /// <summary>
        /// Called when the service gets stopped.
        /// </summary>
        public void Stop()
        {
            // Mirrors the domain check in IsEnabled: outside a domain nothing was started, so
            // there is nothing to stop or dispose.
            if (!ADHelper.IsADIntegrated)
            {
                return;
            }
            m_logger.Debug("iOSService Stop");
            if (this.m_startThread != null)
            {
                if (m_startThread.ThreadState == System.Threading.ThreadState.Running)
                {
                    m_logger.Warn("Stopping before initial start finished, waiting on initial start thread...");
                }
                // Joined before using the proxy so that StartHelper has finished assigning and
                // starting it.
                this.m_startThread.Join();
                // Cleared so a later Start can create a new start thread.
                this.m_startThread = null;
            }
            if (m_singletonProxyObject == null)
            {
                return;
            }
            m_singletonProxyObject.Stop();
            // The policy cache is released only after the proxy has stopped.
            GroupPolicy.DisposePolicyCache();
        }

        /// <summary>
        /// Called when the service gets unpaused.
        /// </summary>
        public void Continue()
        {
        }

        /// <summary>
        /// Called when the service gets paused.
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// Called when the power status of the system is changed.
        /// </summary>
        /// <param name="powerEvent">The power event type.</param>
        public bool PowerEvent(PowerChangeEvent powerEvent)
        {
            return true;
        }

        /// <summary>
        /// Called to notify when a session event occurs
        /// </summary>
        /// <param name="changeEvent">The type of session event.</param>
        /// <param name="sessionId">The session Id.</param>
        public void SessionChange(SessionChangeEvent changeEvent, int sessionId)
        {
        }

        /// <summary>
        /// Called when the system is stopped.
        /// </summary>
        public void Shutdown()
        {
        }

        /// <summary>
        /// Called when an HTTP or HTTPS event occurs
        /// </summary>
        /// <param name="eventType">The type of event</param>
        /// <param name="sender">The source of the event</param>
        /// <param name="args">Event args containing event specific data</param>
        public void WebEvent(WebEvent eventType, Object sender, EventArgs args)
        {
        }
    }

    //-----------------------------------------------------------------------------

    /// <summary>
    /// To cache the group policy for orginal unit. To check if there's update for each device.
    /// Group policy per OU will be cached showing as <code>PolicyCacheEntry</code>s in memory and on disk.
    /// All stored information is:<br />
    /// For each managed device:<br />
    /// * update flags */
    /// </summary>
    /// <seealso cref="GroupPolicy.CreatePolicyCache"/>
    /// <seealso cref="GroupPolicy.DisposePolicyCache"/>
    [Serializable]
    class PolicyCacheEntry
    {
        /// <summary>
        /// Organizational unit which corresponding policy is cached for.
        /// </summary>
        public string OU { get; set; }

        /// <summary>
        /// Policy to be cached.
        /// </summary>
        public RegistryPolicy Policy { get; set; }

        /// <summary>
        /// Last updated time of the whole policy.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Tell if group policy has been updated.
        /// </summary>
        public bool Dirty { get; set; }

        /// <summary>
        /// Devices to be updated with new policy.
        /// </summary>
        public List<string> DirtyDevices { get; set; }

        /// <summary>
        /// Last updated devices bound with given OU.
        /// </summary>
        public List<string> ManageDevices { get; set; }
    }

    /// <summary>
    /// Class represents cache for group policies bound with organizational units, with the help of <seealso cref="PersistentDictionary"/>.
    /// 'PolicyCache' is disposable.
    /// </summary>
    public class PolicyCache : IDisposable
    {
        /// <summary>
        /// Source file name where policy are cached to.
        /// </summary>
        private const string STORE_FILE_NAME = @"Zalmevik.Cloud.Proxy.Cache";
        private const string KEY_CUSTOMER_ID = "_customerId";

        /// <summary>
        /// Dictionary to store redundant group policies cache.
        /// </summary>
        private volatile PersistentDictionary<string, string> m_cache;
        /// <summary>
        /// Lock object to guard cache trim and dispose.
        /// </summary>
        private object m_cacheFileLock = new object();

        /// <summary>
        /// Constructor, initializing PolicyCache instance and deserialize and load cached policies.
        /// </summary>
        public PolicyCache()
        {
            // Reserved to check if PolicyCacheEntry is serializable and so is 'Policy'.
            Debug.Assert(typeof(PolicyCacheEntry).IsSerializable && typeof(RegistryPolicy).IsSerializable);
            // One store file per user application data folder; all PolicyCache instances built in
            // this process open this same path.
            string storeFilePath = Path.Combine(EnvironmentConfig.GetFolderPath(Environment.SpecialFolder.ApplicationData), STORE_FILE_NAME);
            m_cache = new PersistentDictionary<string, string>(storeFilePath);
            string proxyId = Settings.ProxyId;
            // A store left by another proxy id is wiped, so cached policy and device lists never
            // carry over between proxy ids; only the id key survives.
            if (!m_cache.ContainsKey(KEY_CUSTOMER_ID) || m_cache[KEY_CUSTOMER_ID] != proxyId)
            {
                m_cache.Clear();
                m_cache[KEY_CUSTOMER_ID] = proxyId;
            }
        }

        /// <summary>
        /// Cleanly release resources before exiting.
        /// </summary>
        public void Dispose()
        {
            if (m_cache != null)
            {
                lock (m_cacheFileLock)
                {
                    // Checked again inside the lock so two concurrent Dispose calls dispose the
                    // store only once.
                    if (m_cache != null)
                    {
                        m_cache.Dispose();
                        // Cleared so later Dispose calls do nothing.
                        m_cache = null;
                    }
                }
            }
        }

        /// <summary>
        /// To check if there is any update of group policy belongs to a organizational unit since given timestamp from mobile devices.
        /// </summary>
        /// <param name="ou">Organizational unit to be checked.</param>
        /// <param name="timeStamp">Timestamp that a mobile device records.</param>
        /// <returns><code>true</code> if group policy has been updated, <code>false</code> otherwise.</returns>
        public bool HasPolicyChangedSince(string ou, DateTime timeStamp)
        {
            // Reads lock on the dictionary instance itself, while Dispose locks m_cacheFileLock.
            lock (m_cache)
            {
                // Callers must handle NoCacheEntryForOUException or check HasPolicy first.
                if (!m_cache.ContainsKey(ou)) 
                    throw new NoCacheEntryForOUException();
                // Strictly later only: a device timestamp equal to the cached one counts as
                // unchanged. An OU with no entry throws rather than returning false.
                return JsonConvert.DeserializeObject<PolicyCacheEntry>(m_cache[ou]).TimeStamp > timeStamp;
            }
        }

        /// <summary>
        /// Exception indicates no group policy has been cached for given organizational unit.
        /// </summary>
        public class NoCacheEntryForOUException : Exception
        {
        }

        /// <summary>
        /// Get group policy for a organizational unit.
        /// </summary>
        /// <param name="ou">Organizational unit to be queried.</param>
        /// <returns>Group policy with matched organizational unit.</returns>
        public RegistryPolicy GetPolicy(string ou)
        {
            lock (m_cache)
            {
                if (!m_cache.ContainsKey(ou))
                    throw new NoCacheEntryForOUException();
                return JsonConvert.DeserializeObject<PolicyCacheEntry>(m_cache[ou]).Policy;
            }
        }

        /// <summary>
        /// Check if policy cache has group policy for given organizational unit.
        /// </summary>
        /// <param name="ou">Organizational unit to be queried.</param>
        /// <returns><code>true</code> if has, <code>false</code> otherwise.</returns>
        public bool HasPolicy(string ou)
        {
            lock (m_cache)
            {
                return m_cache.ContainsKey(ou);
            }
        }

        /// <summary>
        /// Get all organizational units for which group policy is cached.
        /// </summary>
        /// <returns>List of organizational unit names.</returns>
        public List<string> GetManagedOus()
        {
            lock (m_cache)
            {
                // The proxy id lives in the same dictionary as the OU entries, so it is filtered
                // out here; every other key is an OU name.
                return m_cache.Keys.Where(key => key != KEY_CUSTOMER_ID).ToList();
            }
        }

        /// <summary>
        /// Get cache entry stored for given organizational unit.
        /// </summary>
        /// <param name="ou">Organizational unit to be queried.</param>
        /// <returns>Stored cache entry, <code>null</code> if no matching cache entry found.</returns>
        private PolicyCacheEntry GetCacheEntry(string ou)
        {
            lock (m_cache)
            {
                return m_cache.ContainsKey(ou) ? JsonConvert.DeserializeObject<PolicyCacheEntry>(m_cache[ou]) : null;
            }
        }

        /// <summary>
        /// Update existing cache entry for organizational unit or create a new cache entry if not exists.
        /// </summary>
        /// <param name="ou">Organizational unit the policy is bound with.</param>
        /// <param name="entry">Cache entry to be updated.</param>
        private void UpdateCacheEntry(string ou, PolicyCacheEntry entry)
        {
            // Serialization runs before taking the lock so the lock is held only for the store
            // write.
            string entryJson = JsonConvert.SerializeObject(entry);
            lock (m_cache)
            {
                if (m_cache.ContainsKey(ou))
                {
                    m_cache[ou] = entryJson;
                    // Flushed after each write so an entry survives a process exit before Dispose.
                    m_cache.Flush();
                }
                else
                {
                    m_cache.Add(ou, entryJson);
                    m_cache.Flush();
                }
            }
        }

        /// <summary>
        /// Create an update session for a organizational unit with new group policy.
        /// </summary>
        /// <param name="ou">Organizational unit the policy is bound with.</param>
        /// <param name="policy">New incoming group policy.</param>
        /// <returns>The new update session.</returns>
        public UpdateSession CreateUpdateSession(string ou, RegistryPolicy policy)
        {
            return new UpdateSession(this, policy, ou);
        }

        /// <summary>
        /// Create a update session in scope of which no other update could happen. To get new group policy for a organizational unit
        /// with certain device and specify if the policy is dirty.
        /// This class is nested within scope of PolicyCache.
        /// </summary>
        public class UpdateSession
        {
            /// <summary>
            /// Make sure not change cache entries belongs to different policy caches.
            /// </summary>
            private readonly string m_ou;
            /// <summary>
            /// Flag indicates if policy has been updated accroding to the cache.
            /// </summary>
            private bool m_dirty;
            /// <summary>
            /// The devices need to be updated.
            /// </summary>
            private List<string> m_dirtyDevices;
            /// <summary>
            /// The devices cached.
            /// </summary>
            private List<string> m_manageDevices;
            /// <summary>
            /// The cache the session belongs to.
            /// </summary>
            private PolicyCache m_cache;
            /// <summary>
            /// If the group policy is updated.
            /// </summary>
            private readonly bool m_isGpUpdated;
            /// <summary>
            /// Devices newly arrived.
            /// </summary>
            private List<string> m_newManageDevices;
            /// <summary>
            /// New-coming group policy.
            /// </summary>
            private RegistryPolicy m_newPolicy;
            /// <summary>
            /// Flag indicates if the updated group policy committed.
            /// </summary>
            private bool m_isCommited;

            /// <summary>
            /// Flag indicates if the new-coming group policy updates the original one.
            /// </summary>
            public bool IsGpUpdated
            {
                get
                {
                    return m_isGpUpdated;
                }
            }

            /// <summary>
            /// New-coming group policy.
            /// </summary>
            public RegistryPolicy NewPolicy
            {
                get
                {
                    return m_newPolicy;
                }
            }

            /// <summary>
            /// Constructor. Initialize update session instance.
            /// </summary>
            /// <param name="cache">The cache belongs to.</param>
            /// <param name="newPolicy">New incoming group policy.</param>
            /// <param name="ou">Organizational unit the policy is bound with.</param>
            public UpdateSession(PolicyCache cache, RegistryPolicy newPolicy, string ou)
            {
                m_ou = ou;
                m_newPolicy = newPolicy;
                m_newManageDevices = new List<string>();
                m_cache = cache;
                m_isCommited = false;

                // copy flags from policy cache
                var entry = cache.GetCacheEntry(ou);
                if (entry != null)
                {
                    // The flags are copied once here; later writes to the cache by other sessions
                    // for this OU are not seen by this session.
                    m_dirty = entry.Dirty;
                    m_dirtyDevices = entry.DirtyDevices ?? new List<string>();
                    m_manageDevices = entry.ManageDevices ?? new List<string>();
                    // Comparison is against the cached policy, so a policy equal to the cached one
                    // leaves IsGpUpdated false.
                    m_isGpUpdated = !newPolicy.SameAs(entry.Policy);
                }
                else
                {
                    m_dirty = false;
                    m_dirtyDevices = new List<string>();
                    m_manageDevices = new List<string>();
                    // With no cached entry, any incoming policy counts as new and every device
                    // starts unknown to the cache.
                    m_isGpUpdated = true;
                }
            }

            /// <summary>
            /// To see if the device cares about the update.
            /// </summary>
            /// <param name="deviceId">Device to be updated.</param>
            /// <returns><code>true</code> if the device should be updated with given group policy, <code>false</code> otherwise.</returns>
            public bool UpdateDevice(string deviceId)
            {
                // There may not be any HDID written into registry.
                if (deviceId == null)
                    return false;

                // we always need to save the latest management list - but do not change Dirty flag until policy is used
                m_newManageDevices.Add(deviceId);

                // because we only update when device is in the managed list
                // if the device was added and reported in immediately, new policy should be used to sync
                if (m_manageDevices != null && !m_manageDevices.Contains(deviceId))
                {
                    // A device missing from the last stored managed list gets the new policy at
                    // once, whatever the dirty flag says.
                    return true;
                }

                // only update cache when policy is dirty
                return (m_dirty && (m_dirtyDevices == null || m_dirtyDevices.Contains(deviceId)))
                    || (m_dirty && m_dirtyDevices == null);
            }

            /// <summary>
            /// Commit change of group policy to cache.
            /// </summary>
            /// <param name="dirtyDevices">Devices need to be updated the new group policy to.</param>
            public void Commit(List<string> dirtyDevices)
            {
                if (!m_isCommited)
                {
                    // A null or empty list both mean no device needs the policy, so the entry is
                    // stored as not dirty.
                    bool dirty = (dirtyDevices != null && dirtyDevices.Any());
                    // A new entry is written only when the policy differs, the managed device set
                    // changed in either direction, or some devices were marked dirty. For example,
                    // cached {A, B} and reported {A} write an entry because B left; reported {A,
                    // B} with the same policy and no dirty devices writes nothing and keeps the
                    // old timestamp.
                    if (IsGpUpdated 
                            || m_newManageDevices.Except(m_manageDevices).Any() 
                            || m_manageDevices.Except(m_newManageDevices).Any() 
                            || dirty)
                    {
                        // TimeStamp is reset on every write, including one caused only by a device
                        // list change, so HasPolicyChangedSince reports a change for any earlier
                        // device timestamp.
                        PolicyCacheEntry entry = new PolicyCacheEntry
                        {
                            OU = m_ou,
                            Policy = m_newPolicy,
                            TimeStamp = DateTime.UtcNow,
                            Dirty = dirty,
                            ManageDevices = m_newManageDevices
                        };
                        // When nothing is dirty, DirtyDevices stays null in the stored JSON; the
                        // session constructor turns it back into an empty list on load.
                        if (dirty)
                            entry.DirtyDevices = dirtyDevices;
                        m_cache.UpdateCacheEntry(m_ou, entry);
                    }
                    // Set even when nothing was written, so a second Commit on the same session is
                    // ignored.
                    m_isCommited = true;
                }
            }
        }
    }

    //-----------------------------------------------------------------------------

    /// <summary>
    /// Provides a mechanism for registering more than one service with the
    /// same executable.
    /// </summary>
    public class ServiceManager : ServiceManagerBase<iOSProxyService>
    {
        /// <summary>
        /// Gets a service manager instance.
        /// </summary>
        /// <returns></returns>
        public static ServiceManager Instance()
        {
            // Each call returns a new manager, so IsEnabled is evaluated again every time rather
            // than cached.
            return new ServiceManager();
        }

        private static ILog m_logger = LogManager.GetLogger("ServiceManager");

        /// <summary> Gets the service name. </summary>
        public override string Name
        {
            get { return "Zalmevik.Cloud.iOS.Proxy"; }
        }

        /// <summary> Gets the service is IsEnabled. </summary>
        public override bool IsEnabled
        {
            get
            {
                // The base enable check runs first, so the domain check only runs, and only logs,
                // when the service itself is enabled.
                if (!base.IsEnabled)
                {
                    m_logger.Debug("Mobile service is disabled");
                    return false;
                }
                if (!ADHelper.IsADIntegrated)
                {
                    m_logger.Debug("Mobile service is disabled in non-AD environment");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Invoked by the service manager after starting a service. A service
        /// should return a a collection (possibly empty) of feature names that it supports
        /// </summary>
        /// <returns>The feature collection</returns>
        public override ICollection<string> GetFeatures()
        {
            // Feature names are returned as a new list on every call.
            return new List<string>()
            {
                "mobile.gpupdate",
                "mobile.stateSync"
            };
        }
    }
}
