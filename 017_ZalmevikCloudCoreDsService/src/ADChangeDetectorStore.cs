/*
 * Persists the AD change detector's state in an ESENT-backed PersistentDictionary of JSON strings.
 * Directory objects live under "h_"+GUID keys, domain and container markers under "dm_"/"ct_"
 * keys, and the layout version under a "VERSION" key. The constructor opens the store
 * synchronously and upgrades older layouts through ConvertOldData. On failure it retries after a
 * configured wait, deleting the store folder when it looks broken. Object writes and removals
 * first load the existing record so CleanUpOldData can drop keys indexed by its DN, SID or primary
 * group. The cancellation token given to the constructor is checked during initialization and in
 * the conversion loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalmevik.Dravonex.Core;
using Microsoft.Isam.Esent.Collections.Generic;
using Newtonsoft.Json;
using Zalmevik.Cloud.Core.Interfaces;
using System.IO;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Microsoft.Database.Isam.Config;
using System.Threading;
using Zalmevik.Cloud.Core.ProxyLib;
using Microsoft.Isam.Esent.Interop;
using System.DirectoryServices;

namespace Zalmevik.Cloud.Core.DsService
{
    #region class ADChangeDetectorStore
    /// <summary>
    /// Owns m_store for its whole lifetime, and Dispose releases the database.
    /// </summary>
    internal class ADChangeDetectorStore : IDisposable
    {
        /// <summary>
        /// Null until InitializeStore succeeds, and null again after Dispose or a failed
        /// initialization; every value stored is a JSON string.
        /// </summary>
        private PersistentDictionary<string, string> m_store;
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("ADChangeDetector.Store");

        private const string STORE_FILE_NAME = "Zalmevik.Cloud.Proxy.ADUserMonitor";

        /// <summary>
        /// Written to the VERSION key after conversion. ConvertOldData skips conversion when the
        /// stored or forced version is at least this.
        /// </summary>
        private const int STORE_CURRENT_VERSION = 5;

        // Old, V1 data keys
        private const string KEY_V1_ROOT = "adobjects";

        // Write
        // Domain marker's key
        private const string KEY_PREFIX_DOMAIN_MARKER = "dm_";
        private const string KEY_FORMAT_DOMAIN_MARKER = "{0}"; // Domain FQDN
        // Container marker's key
        private const string KEY_PREFIX_CONTAINER_MARKER = "ct_";
        private const string KEY_FORMAT_CONTAINER_MARKER = "{0}"; // Domain FQDN

        /// <summary>
        /// Prefix of the earlier layout. ConvertStoreObjectsToHashedObjects rewrites such entries
        /// under KEY_PREFIX_OBJECT, and CleanUpOldData removes DN and SID keys under both prefixes.
        /// </summary>
        private const string OLD_KEY_PREFIX_OBJECT = "o_";
        private const string KEY_PREFIX_OBJECT = "h_";
        /// <summary>
        /// Prefix for a primary group member index keyed by SID; within this class such keys are
        /// only removed.
        /// </summary>
        private const string KEY_PREFIX_PRIMARY_GROUP_INDEX = "p_";

        private System.Threading.CancellationToken m_cancelToken;
        /// <summary>
        /// Counts initialization failures other than attribute-filter-not-ready. Reaching
        /// MaxStoreInitializationRetryCount deletes the store and resets the count to 0.
        /// </summary>
        private int m_storeInitializationFailureCount;
        private const int MaxStoreInitializationRetryCount = 5;

        /// <summary>
        /// Blocks until the store opens, the token is cancelled, or retry is disabled by a negative
        /// wait setting. In the last two cases m_store is left null.
        /// </summary>
        public ADChangeDetectorStore(System.Threading.CancellationToken cancelToken)
        {
            s_logger.DebugFormat("Initialize");
            this.m_cancelToken = cancelToken;

            System.Threading.Interlocked.Exchange(ref m_storeInitializationFailureCount, 0);
            InitializeStore();
        }

        /// <summary>
        /// An empty or whitespace MonitorStoreFolderPath setting falls back to the application data
        /// folder from EnvironmentConfig.
        /// </summary>
        public static string GetStoreFolderPath()
        {
            string folderPath = Settings.GetString("MonitorStoreFolderPath");
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                folderPath = EnvironmentConfig.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            return folderPath;
        }

        /// <summary>
        /// Retries by calling itself after each wait. Every failed attempt therefore nests one call
        /// deeper, until an attempt succeeds, the wait is cancelled, or retry is disabled.
        /// </summary>
        private void InitializeStore()
        {
            s_logger.DebugFormat("InitializeStore");

            string snapshotFolderPath = GetStoreFolderPath();
            string snapshotPath = Path.Combine(snapshotFolderPath, STORE_FILE_NAME);

            try
            {
                // Do all the work sequentially here
                // If concurrent operations were to be implemented, we'll need to think about synchronization
                LintBall.Build(typeof(ADChangeDetectorStore).Name).Get("Store/Init").Drop(() =>
                {
                    s_logger.DebugFormat("InitializeStore: Create store");
                    this.m_cancelToken.ThrowIfCancellationRequested();

                    // The setting is in megabytes, and values below 64 are replaced by the 512
                    // default.
                    int stratageCacheSizeMax = Settings.GetInt("ADChangeDetector.StorePersistedDictionaryCacheSizeMaxInMB", 512);
                    if (stratageCacheSizeMax < 64)
                    {
                        s_logger.WarnFormat(
                            "storePersistedDictionaryCacheSizeMaxInMB ({0}) must at least be 64. Will use default ({1})",
                            stratageCacheSizeMax,
                            512
                            );
                        stratageCacheSizeMax = 512;
                    }

                    // CacheSizeMax receives the megabyte value times 128; for example, the default
                    // 512 gives 65536.
                    DatabaseConfig dbConfig = new DatabaseConfig()
                    {
                        CacheSizeMax = stratageCacheSizeMax * 128
                    };
                    m_store = new PersistentDictionary<string, string>(snapshotPath, dbConfig);
                    s_logger.DebugFormat("m_store file {0} created with cacheSizeMax={1}", snapshotPath, dbConfig.CacheSizeMax);

                    // Conversion runs inside the same try. A conversion failure therefore closes
                    // the store and takes the retry path below.
                    ConvertOldData();
                });
                s_logger.DebugFormat("Store is ready.");
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Failed to initialize store. Exception: {0}", ex);

                // A store opened before the failure is closed, so its files can be deleted or
                // reopened on the next attempt.
                if (m_store != null)
                {
                    m_store.Dispose();
                    m_store = null;
                }

                bool failureTooMany = false;
                // An attribute filter that is not ready is retried without counting toward
                // MaxStoreInitializationRetryCount, so it never triggers deletion by count.
                if (ex is Zalmevik.Cloud.Core.ProxyLib.ADUserMonitorAttributeFilterNotReadyException)
                {
                    s_logger.WarnFormat("ADChangeDetector attribute filter NOT yet ready.");
                }
                else
                {
                    int initFailCount = Interlocked.Increment(ref this.m_storeInitializationFailureCount);
                    s_logger.WarnFormat("Failed to convert store, storeInitializationFailureCount={0}: {1}", initFailCount, ex);
                    failureTooMany = initFailCount >= MaxStoreInitializationRetryCount;
                }

                // Any ESENT error deletes the store at once. Other counted errors do so when the
                // count reaches 5, on the fifth consecutive counted failure.
                if (ex is EsentErrorException || failureTooMany)
                {
                    // This is basically a broken store, delete it!
                    s_logger.InfoFormat("Deleting broken store and reset storeInitializationFailureCount...");
                    DeleteStoreFile(snapshotPath);

                    Interlocked.Exchange(ref this.m_storeInitializationFailureCount, 0);
                }

                s_logger.DebugFormat("MySettings.InitializationRetryWaitTime={0}", ADChangeDetectorSettings.InitializationRetryWaitTime);
                // TimeSpan.MaxValue, from a negative setting, ends initialization here with
                // m_store null.
                if (ADChangeDetectorSettings.InitializationRetryWaitTime != TimeSpan.MaxValue)
                {
                    // WaitAny returns WaitTimeout only when the full wait has elapsed. A cancelled
                    // token returns index 0 at once, so no retry happens. A cancellation thrown
                    // inside the init body also lands in this catch, is counted, and then stops at
                    // this wait.
                    if (WaitHandle.WaitAny(new WaitHandle[] { this.m_cancelToken.WaitHandle }, 
                        ADChangeDetectorSettings.InitializationRetryWaitTime) == WaitHandle.WaitTimeout)
                    {
                        s_logger.DebugFormat("Calling InitializeStore again");
                        InitializeStore();
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the store path the same way InitializeStore does. All errors are logged and
        /// none are thrown.
        /// </summary>
        public static void DeleteStoreFile()
        {
            try
            {
                string fullDeleteFilePath = Path.Combine(GetStoreFolderPath(), STORE_FILE_NAME);
                ADChangeDetectorStore.DeleteStoreFile(fullDeleteFilePath);
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Exception caught and swallowed when clearing the store files: {0}", ex);
            }
        }

        private static void DeleteStoreFile(string filePath)
        {
            try
            {
                // The PersistentDictionary path is a folder of database files, so it is removed
                // recursively. A missing folder only logs a warning through the catch below.
                Directory.Delete(filePath, true);
                s_logger.DebugFormat("Store file {0} deleted", filePath);
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Failed to delete store file {0}: {1}", filePath, ex);
            }
        }

        /// <summary>
        /// A second call does nothing, because m_store is nulled after disposal.
        /// </summary>
        public void Dispose()
        {
            if (m_store != null)
            {
                LintBall.Build(typeof(ADChangeDetectorStore).Name).Get("Store/Uninit").Drop(() =>
                {
                    m_store.Dispose();
                    m_store = null;
                });
            }
        }
        
        internal void DumpStats()
        {
            s_logger.DebugFormat("Store stats: Count={0}, DatabasePath={1}", m_store.Count, m_store.DatabasePath);
        }

        /// <summary>
        /// Returns null when the GUID has no entry or the stored value is blank.
        /// </summary>
        public HashedDirectoryEntry GetHashedDirectoryEntryByGuid(Guid guid)
        {
            string key = KEY_PREFIX_OBJECT + guid.ToString();
            return GetHashedDirectoryEntryByKey(key);
        }

        /// <summary>
        /// Null is ignored. The existing record is read before being overwritten, so CleanUpOldData
        /// can remove the DN, SID and primary group keys derived from it.
        /// </summary>
        public void AddOrUpdateHashedDirectoryEntry(HashedDirectoryEntry hde)
        {
            if (hde == null)
            {
                return;
            }

            LintBall.Build(typeof(ADChangeDetectorStore).Name).Get("Store/AddOrUpdateHashedDirectoryEntry").Drop(() =>
            {
                // Save new data, Add or Update
                string adObjectGuidKey = GetADObjectGuidKey(hde);
                HashedDirectoryEntry adObject = GetHashedDirectoryEntryByKey(adObjectGuidKey);

                
                // Stamped on the caller's object before serializing, so the caller also sees the
                // new time.
                hde.__HashedDirectoryEntry_LastModified = DateTime.UtcNow;
                string hdeString = JsonConvert.SerializeObject(hde);
                m_store[adObjectGuidKey] = hdeString;
                if (ADChangeDetectorSettings.ShouldDumpStoreOperation)
                {
                    s_logger.DebugFormat("AddOrUpdateHashedDirectoryEntry: Key={0}, Value={1}", adObjectGuidKey, hdeString);
                }

                // Cleanup uses the previous record, not hde; if no record existed, nothing is
                // removed.
                CleanUpOldData(adObject);
            });
        }

        public void RemoveHashedDirectoryEntry(HashedDirectoryEntry adObject)
        {
            if (adObject == null)
            {
                return;
            }

            LintBall.Build(typeof(ADChangeDetectorStore).Name).Get("Store/RemoveHashedDirectoryEntry").Drop(() =>
            {
                // The key comes from the argument's GUID, but cleanup below uses the stored copy,
                // whose DN or SID may differ from the argument's.
                string adObjectGuidKey = GetADObjectGuidKey(adObject);
                HashedDirectoryEntry existingAdObject = GetHashedDirectoryEntryByKey(adObjectGuidKey);

                m_store.Remove(adObjectGuidKey);
                if (ADChangeDetectorSettings.ShouldDumpStoreOperation)
                {
                    s_logger.DebugFormat("RemoveHashedDirectoryEntry: Key={0}", adObjectGuidKey);
                }

                CleanUpOldData(existingAdObject);
            });
        }

        /// <summary>
        /// Domains and containers use different prefixes, so a domain and a container with the same
        /// name keep separate markers; for example, "corp" gives "dm_corp" or "ct_corp".
        /// </summary>
        private string GetDomainMarkerKey(string domainOrContainerName, bool isDomain)
        {
            if (!isDomain)
            {
                return KEY_PREFIX_CONTAINER_MARKER + string.Format(KEY_FORMAT_CONTAINER_MARKER, domainOrContainerName);
            }
            return KEY_PREFIX_DOMAIN_MARKER + string.Format(KEY_FORMAT_DOMAIN_MARKER, domainOrContainerName);
        }

        /// <summary>
        /// Returns null when no marker is stored for that name and kind.
        /// </summary>
        public DomainMarker LoadDomainMarker(string domainOrContainerName, bool isDomain)
        {
            DomainMarker marker = null;
            string key = GetDomainMarkerKey(domainOrContainerName, isDomain);
            string markerStr = null;
            if (m_store.TryGetValue(key, out markerStr))
            {
                marker = JsonConvert.DeserializeObject<DomainMarker>(markerStr);
                s_logger.DebugFormat("LoadDomainMarker for {0} '{1}': Server={2}, UsnChanged={3}, StoredTimeStamp={4}",
                    isDomain ? "domain" : "container", domainOrContainerName, marker.Server, marker.UsnChanged, marker.StoredTimeStamp);
            }

            return marker;
        }

        public void SaveDomainMarker(DomainMarker domainMarker)
        {
            if (domainMarker == null)
            {
                throw new InvalidOperationException("domainMarker must not be null");
            }

            // The stamp is set on the caller's object and then serialized along with it.
            domainMarker.StoredTimeStamp = DateTime.UtcNow;

            string key = GetDomainMarkerKey(domainMarker.Name, domainMarker.IsDomain);
            string markerStr = JsonConvert.SerializeObject(domainMarker);
            m_store[key] = markerStr;
            s_logger.DebugFormat("SaveDomainMarker for {0} '{1}': Server={2}, UsnChanged={3}, StoredTimeStamp={4}",
                    domainMarker.IsDomain ? "domain" : "container", domainMarker.Name, domainMarker.Server, domainMarker.UsnChanged, domainMarker.StoredTimeStamp);
        }

        #region Converters
        // Right now we support upgrade from the very first version
        private void ConvertOldData()
        {
            // Detect version
            int storeVersion = Settings.GetInt("Debug.ForceStoreVersion", -1);
            // The version comes from Debug.ForceStoreVersion when that is set, otherwise from the
            // VERSION key. A missing or unparseable value stays -1, which also covers a freshly
            // created store.
            string storedVersionStr;
            if (storeVersion == -1 && m_store.TryGetValue("VERSION", out storedVersionStr))
            {
                if (!int.TryParse(storedVersionStr, out storeVersion))
                {
                    storeVersion = -1;
                }
            }
            s_logger.InfoFormat("storeVersion={0}, CURRENT_VERSION={1}", storeVersion, STORE_CURRENT_VERSION);

            // Stores already at version 5 or later are left untouched.
            if (storeVersion >= STORE_CURRENT_VERSION)
            {
                return;
            }

            // Convert!
            s_logger.InfoFormat("Starting to converting user cache.");

            // Versions -1, 0 and 1 take the V1 path, where the whole object list sits as one JSON
            // array under adobjects and is re-added entry by entry. A new store has no such key,
            // so only the VERSION key ends up written.
            if (storeVersion <= 1)
            {
                IEnumerable<SerializedDirectoryEntry> oldEntries = null;
                string entriesNode = null;

                if (m_store.TryGetValue(KEY_V1_ROOT, out entriesNode) && !string.IsNullOrWhiteSpace(entriesNode))
                {
                    oldEntries = JsonConvert.DeserializeObject<List<SerializedDirectoryEntry>>(entriesNode);
                }
                if (oldEntries != null)
                {
                    foreach (SerializedDirectoryEntry oldEntry in oldEntries)
                    {
                        m_cancelToken.ThrowIfCancellationRequested();

                        HashedDirectoryEntry converted = new HashedDirectoryEntry(oldEntry);
                        AddOrUpdateHashedDirectoryEntry(converted);
                    }
                }

                // Legacy key remove left here:
                m_store.Remove(KEY_V1_ROOT);
            }
            else if (storeVersion <= 4)
            {
                // Versions 2 to 4 hold per-object entries under the old o_ prefix.
                ConvertStoreObjectsToHashedObjects();
            }

            // Written only after conversion returns. An exception thrown earlier leaves the old
            // version in place, so the next initialization converts again.
            m_store["VERSION"] = STORE_CURRENT_VERSION.ToString();
            s_logger.InfoFormat("Finish converting user cache to CURRENT_VERSION {0}", STORE_CURRENT_VERSION);
        }

        /// <summary>
        /// Removes the index keys derived from the given record: its lowercased DN and its SID
        /// under both h_ and o_, and its p_ primary group key. The GUID key itself is kept.
        /// </summary>
        private void CleanUpOldData(HashedDirectoryEntry adObject)
        {
            if (adObject == null)
            {
                return;
            }

            // Clean up
            string oldEntryByDNKey = GetADObjectDNKey(adObject, shouldGetOldKey: false);
            m_store.Remove(oldEntryByDNKey);
            string entryByDNKey = GetADObjectDNKey(adObject, shouldGetOldKey: true);
            m_store.Remove(entryByDNKey);

            // Clean up Sid entry
            string oldEntryBySidKey = GetSidKey(adObject, shouldGetOldKey: false);
            m_store.Remove(oldEntryBySidKey);
            string entryBySidKey = GetSidKey(adObject, shouldGetOldKey: true);
            m_store.Remove(entryBySidKey);

            // Clean up the primary group member index
            string primaryGroupMemberKey = GetPrimaryGroupMemberKey(adObject);
            m_store.Remove(primaryGroupMemberKey);
        }
        #endregion Converters

        #region Util methods
        /// <summary>
        /// Missing keys and blank values both yield null. A value that is not valid JSON for
        /// HashedDirectoryEntry throws from the deserializer.
        /// </summary>
        private HashedDirectoryEntry GetHashedDirectoryEntryByKey(string key)
        {
            return LintBall.Build(typeof(ADChangeDetectorStore).Name).Get("Store/GetADObjectByKey").Drop(() =>
            {
                string adObjectString;
                if (!m_store.TryGetValue(key, out adObjectString))
                {
                    return null;
                }

                return string.IsNullOrWhiteSpace(adObjectString) ? null : JsonConvert.DeserializeObject<HashedDirectoryEntry>(adObjectString);
            });
        }

        private string GetSid(HashedDirectoryEntry entry)
        {
            if (entry == null)
            {
                return null;
            }

            // Get the value of Sid
            string sid = null;

            // Only the first objectSid value is used, and a blank value counts as absent.
            if (entry.Properties.ContainsKey("objectSid") && entry.Properties["objectSid"].Count > 0)
            {
                sid = entry.Properties["objectSid"][0];
            }

            if (!string.IsNullOrWhiteSpace(sid))
            {
                return sid;
            }

            return null;
        }

        private string GetSidKey(HashedDirectoryEntry entry, bool shouldGetOldKey)
        {
            string sid = GetSid(entry);
            if (sid != null)
            {
                return (shouldGetOldKey ? OLD_KEY_PREFIX_OBJECT : KEY_PREFIX_OBJECT) + sid;
            }
            return null;
        }

        private static string GetDNFromPath(string path)
        {
            if (path == null)
            {
                return null;
            }

            string key = path;
            int eqPos = path.IndexOf("=") - 1; //assume CN under CN is unlikely
            for (; eqPos > 0; eqPos--) //0: assume CN=xxx cannot be the path
            {
                if (path[eqPos - 1] == '/') //assume / is rare in attribute values
                {
                    break;
                }
            }
            if (eqPos >= 0)
            {
                key = path.Substring(eqPos);
            }

            return key;
        }

        private string GetADObjectDNKey(HashedDirectoryEntry entry, bool shouldGetOldKey)
        {
            if (entry == null)
            {
                return null;
            }

            string key = GetDNFromPath(entry.Path);
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            // Lowercased so that paths differing only in case map to one key.
            return (shouldGetOldKey ? OLD_KEY_PREFIX_OBJECT : KEY_PREFIX_OBJECT) + key.ToLower();
        }

        private string GetADObjectGuidKey(HashedDirectoryEntry entry)
        {
            if (entry == null)
            {
                return null;
            }

            // All object records are written and removed under this key.
            return KEY_PREFIX_OBJECT + entry.GetGuidString();
        }

        private string GetPrimaryGroupMemberKey(HashedDirectoryEntry entry)
        {
            string sid = GetSid(entry);
            if (sid != null)
            {
                return KEY_PREFIX_PRIMARY_GROUP_INDEX + sid;
            }
            return null;
        }

        // TEST ONLY
        private void TestAddDummyOldEntries()
        {
            // When Debug.DummyDnToAdd names an existing directory object, writes it in the old o_
            // layout so the conversion loop that follows picks it up.
            string dummyDn = Settings.GetString("Debug.DummyDnToAdd");
            if (!string.IsNullOrWhiteSpace(dummyDn))
            {
                DirectoryEntry desObjByDN = ADHelper.GetObjectByDN(dummyDn);
                if (desObjByDN != null)
                {
                    SerializedDirectoryEntry sde = ADHelper.SerializeDirectoryEntry(desObjByDN);
                    var sdeGuidKey = OLD_KEY_PREFIX_OBJECT + desObjByDN.Guid;
                    var sdeStr = JsonConvert.SerializeObject(sde);
                    m_store[sdeGuidKey] = sdeStr;
                    s_logger.DebugFormat("Added dummy DN: {0} with key {1}", dummyDn, sdeGuidKey);
                }
                else
                {
                    s_logger.DebugFormat("Cannot find dummy DN: {0}", dummyDn);
                }
            }
        }

        /// <summary>
        /// Sets HashedDirectoryEntry.PropertiesToSave before converting anything. An
        /// ADUserMonitorAttributeFilterNotReadyException from that step reaches InitializeStore,
        /// which retries without counting a failure. Each o_ entry is then rewritten as a
        /// HashedDirectoryEntry under its h_ GUID key, and the o_ key is deleted.
        /// </summary>
        public void ConvertStoreObjectsToHashedObjects()
        {
            // Set up the property filter - very important
            HashedDirectoryEntry.PropertiesToSave = ADUserMonitorAttributeFilterHelper.GetAllAttributeFilters();

            // TEST ONLY
            TestAddDummyOldEntries();

            // Keys are copied first because the loop adds and removes entries while it iterates.
            var keys = m_store.Keys.ToList();
            s_logger.DebugFormat("ConvertStoreObjectsToHashedObjects: total keys.Count={0}", keys.Count);
            int keysConverted = 0;
            foreach (string key in keys)
            {
                m_cancelToken.ThrowIfCancellationRequested();

                try
                {
                    if (key.StartsWith(OLD_KEY_PREFIX_OBJECT))
                    {
                        string oldValue = m_store[key];

                        // Blank old values are dropped without conversion.
                        if (string.IsNullOrWhiteSpace(oldValue))
                        {
                            m_store.Remove(key);
                            s_logger.DebugFormat("ConvertStoreObjectsToHashedObjects: Removed empty key {0}", key);
                            continue;
                        }

                        HashedDirectoryEntry newValue = new HashedDirectoryEntry(
                            JsonConvert.DeserializeObject<SerializedDirectoryEntry>(oldValue));

                        // This also runs CleanUpOldData on any h_ record already stored for that
                        // GUID.
                        AddOrUpdateHashedDirectoryEntry(newValue);
                        m_store.Remove(key);
                        s_logger.DebugFormat("ConvertStoreObjectsToHashedObjects: Converted key {0} to {1}", key, GetADObjectGuidKey(newValue));
                        keysConverted++;
                    }
                }
                catch(Exception ex)
                {
                    // A failing key is logged and left under o_, and the loop continues. VERSION
                    // is still written afterwards, so that key is not converted again on later
                    // starts.
                    s_logger.WarnFormat("ConvertStoreObjectsToHashedObjects: Exception caught and swallowed when converting key {0}: {1}", key, ex);
                }
            }
            s_logger.DebugFormat("ConvertStoreObjectsToHashedObjects: Successfully converted {0} keys", keysConverted);
        }
        #endregion Util methods

    }
    #endregion class ADChangeDetectorStore

}
