/*
 * Keeps a disk-backed map from user SIDs to lists of prioritized user names, and tracks each SID's
 * last access time in a second disk-backed file and an in-memory linked list so the oldest entries
 * can be evicted. The constructor loads both files, moving any file that fails to load into the
 * corrupt-cache directory and starting it empty. It then gives every SID without an access record
 * a fresh one, orders the list by access time and trims it. Search and Update work under a private
 * lock and end in UpdateLruCacheItem, which moves the SID to the tail of the list and evicts from
 * the head. Eviction removes a SID from the list and from both files together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class MFAUserSidCache : IDisposable
    {
        private bool m_disposed;
        /// <summary>
        /// Keyed by the SID string in upper case, the form that Update, Search and
        /// LruCacheRemoveFirst build with ToUpperInvariant.
        /// </summary>
        private PersistentCacheDictionary<MfaUserSidCacheItem> m_mfaUserSids;

        private int MaxCacheItem { get { return AgentSettings.UserSidCacheMaxSize; } }

        /// <summary>
        /// Despite the name this is a whole TimeSpan; ClearLruCache subtracts it from now, so a
        /// 30-day span at noon puts the cutoff at noon 30 days earlier.
        /// </summary>
        private TimeSpan MaxDurationDays { get { return AgentSettings.UserSidCacheMaxDuration; } }

        // LRU Cache implementation
        private PersistentCacheDictionary<MfaSidLRUCacheItem> m_mfaSidLRUCacheFile;

        /// <summary>
        /// Taken by Search and Update only; the constructor and Dispose run without it.
        /// </summary>
        private object m_lockObj = new object(); // use private field to lock instead of lock(this)
        /// <summary>
        /// Ordered from the oldest access at the head to the newest at the tail, which is why
        /// eviction always takes the first node.
        /// </summary>
        private LinkedList<MfaSidLRUCacheItem> m_mfaSidLruCache = new LinkedList<MfaSidLRUCacheItem>();


        public MFAUserSidCache(string cacheDirectory, string usersidCacheFileName)
        {
            // Load or create mfa user sids cache
            string fullUserSidCachePath = Path.Combine(cacheDirectory, usersidCacheFileName);
            try
            {
                // OpenOrCreate lets a first run start with an empty file instead of failing.
                m_mfaUserSids = PersistentCacheDictionary<MfaUserSidCacheItem>.Load(fullUserSidCachePath, FileMode.OpenOrCreate);
            }
            catch (Exception e)
            {
                Log.Error("Unable to load mfa user sid cache from disk. Cache will be reset, details: {0}", e);
                // Exceptions thrown by Move or Create here are not caught and leave the
                // constructor.
                PersistentCacheDictionary<MfaUserSidCacheItem>.Move(fullUserSidCachePath, AgentSettings.CorruptCacheDirectory);
                m_mfaUserSids = PersistentCacheDictionary<MfaUserSidCacheItem>.Create(fullUserSidCachePath);
            }

            // Creating LRU cache file
            var fullLruCachePath = Path.Combine(cacheDirectory, Path.GetFileNameWithoutExtension(usersidCacheFileName) + ".lrucache" + Path.GetExtension(fullUserSidCachePath));
            try
            {
                // The path inserts ".lrucache" before the extension, so "sids.dat" becomes
                // "sids.lrucache.dat" in the same directory.
                Log.Verbose("Creating LRU Cache: {0}", fullLruCachePath);
                m_mfaSidLRUCacheFile = PersistentCacheDictionary<MfaSidLRUCacheItem>.Load(fullLruCachePath, FileMode.OpenOrCreate);

            }
            catch(Exception e)
            {
                Log.Error("Unable to load mfa user sid lru cache from disk. Cache will be reset, details: {0}", e);
                PersistentCacheDictionary<MfaSidLRUCacheItem>.Move(fullLruCachePath, AgentSettings.CorruptCacheDirectory);
                m_mfaSidLRUCacheFile = PersistentCacheDictionary<MfaSidLRUCacheItem>.Create(fullLruCachePath);
            }
            // The list must be filled before trimming; SIDs given new records here get the current
            // time, so they are not evicted by the age check.
            UpdateSidLruCacheItems();
            ClearLruCache();
        }

        // Update LRU caches where the key in SidCache is not in LruCache
        private void UpdateSidLruCacheItems()
        {
            // Walks only the keys of the SID file, so an LRU record whose SID is no longer there
            // is not put into the list.
            Log.Verbose("Constructing User Sid LRU Cache...");
            var sids = m_mfaUserSids.Keys;
            var lrusids = m_mfaSidLRUCacheFile.Keys;

            List<MfaSidLRUCacheItem> tmp = new List<MfaSidLRUCacheItem>();

            // Create a new Cached Object and added into Lru Cache with new access time
            foreach (var sid in sids)
            {
                if (!lrusids.Contains(sid))
                {
                    var lruCacheItem = new MfaSidLRUCacheItem
                    {
                        Sid = new SerializableSid(sid),
                        LastAccess = DateTime.Now
                    };
                    m_mfaSidLRUCacheFile.Add(sid, lruCacheItem);
                    tmp.Add(lruCacheItem);
                }
                else
                {
                    MfaSidLRUCacheItem lruCacheItem = null;
                    // An existing record keeps its saved LastAccess, so older SIDs sort ahead of
                    // the ones stamped just now.
                    m_mfaSidLRUCacheFile.TryGetValue(sid, out lruCacheItem);
                    tmp.Add(lruCacheItem);
                }
            }

            // OrderBy is stable, so SIDs with equal access times keep the order of the SID file's
            // keys.
            tmp.OrderBy(x => x.LastAccess).ToList().ForEach(x =>
            {
                m_mfaSidLruCache.AddLast(x);
            });
        }

        private void LruCacheRemoveFirst(string reason)
        {
            // Requires a non-empty list, because First is null when it is empty; both loops in
            // ClearLruCache check the count first.
            MfaSidLRUCacheItem sid = m_mfaSidLruCache.First.Value;

            Log.Verbose("Removing user: {0} from User Sid Cache{1}.", sid.Sid, reason ?? String.Empty);
            m_mfaSidLruCache.RemoveFirst();
            // The key is rebuilt in upper case from the stored Sid to match the keys used when the
            // entries were added.
            m_mfaSidLRUCacheFile.Remove(sid.Sid.ToString().ToUpperInvariant());
            m_mfaUserSids.Remove(sid.Sid.ToString().ToUpperInvariant());
        }

        private void ClearLruCache()
        {
            // The size is enforced first, then the age; with a limit of 100 and 103 entries, the
            // three oldest are removed here.
            while (m_mfaSidLruCache.Count() > MaxCacheItem && (m_mfaSidLruCache.Count() > 0))
            {
                LruCacheRemoveFirst(" (max cache size reached)");
            }

            var timeDuration = DateTime.Now.Subtract(MaxDurationDays);
            // Because the list is sorted by access time, the loop can stop at the first entry
            // newer than the cutoff.
            while (m_mfaSidLruCache.Count() > 0 && m_mfaSidLruCache.First.Value.LastAccess <= timeDuration)
            {
                // The message is built before the removal, so it reports the age of the head entry
                // being removed.
                LruCacheRemoveFirst(String.Format(" (timeout with duration {0})", DateTime.Now - m_mfaSidLruCache.First.Value.LastAccess));
            }
        }

        // Update the last access time of LRU cacha item to be upto date every time it is visited
        // Move to the bottom of the linklist
        // Lock is required (in the calling function)  as touching multiple places (SidCache, LinkedList, LruCache)
        private void UpdateLruCacheItem(string sid)
        {
            Log.Verbose("Updating User Sid cache for user {0} on access", sid);
            MfaSidLRUCacheItem item;

            if (m_mfaSidLRUCacheFile.TryGetValue(sid, out item))
            {
                // The record is changed in place and then moved to the tail, keeping the list
                // sorted with the newest access last.
                item.LastAccess = DateTime.Now;
                m_mfaSidLruCache.Remove(item);
                m_mfaSidLruCache.AddLast(item);

                // Write to File if unlocked
                m_mfaSidLRUCacheFile.SetValueIfUnlocked(sid, item);
            }
            else
            {
                item = new MfaSidLRUCacheItem
                {
                    Sid = new SerializableSid(sid),
                    LastAccess = DateTime.Now
                };
                // Reached when the SID has no LRU record yet, such as the first Update for a new
                // SID.
                m_mfaSidLRUCacheFile.Add(sid, item);
                m_mfaSidLruCache.AddLast(item);
            }

            // Trimming after every access can evict other SIDs; with a size limit of 0, even the
            // SID just touched is removed.
            ClearLruCache();
        }


        ~MFAUserSidCache()
        {
            // On this path Dispose(false) disposes neither dictionary and only marks the object as
            // disposed.
            Dispose(false);
        }

        public void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // The dictionaries are disposed only on an explicit Dispose call, since during
                // finalization they may already have been finalized.
                if (disposing && m_mfaUserSids != null)
                {
                    m_mfaUserSids.Dispose();
                }
                if (disposing && m_mfaSidLRUCacheFile != null)
                {
                    m_mfaSidLRUCacheFile.Dispose();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private class MfaSidLRUCacheItem : Serializable
        {
            // SID of the cached user
            public SerializableSid Sid { get; set; }

            // Last Access timespan of this cached item
            public DateTime LastAccess { get; set; }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Deserialize must read the fields back in this same order: Sid, then LastAccess.
                simpleBinaryWriter.Write(Sid);
                simpleBinaryWriter.Write(LastAccess);
            }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                Sid = simpleBinaryReader.Read<SerializableSid>();
                // A missing date becomes DateTime.MinValue, which sorts oldest and falls before
                // any age cutoff.
                LastAccess = simpleBinaryReader.ReadDateTime() ?? DateTime.MinValue;
            }
        }

        public class UserName : Serializable
        {
            public readonly static int DOWNLEVEL = 0;
            /// <summary>
            /// DOWNLEVEL and EXPLICIT share the value 0, and MAX_PRIORITY is 1, so Search makes two
            /// passes: 0, then 1.
            /// </summary>
            public readonly static int EXPLICIT = 0;
            public readonly static int IMPLICIT = 1;
            internal readonly static int MAX_PRIORITY = IMPLICIT;

            public string Name { get; set; }

            public int Priority { get; set; }

            public UserName()
            {
                Priority = DOWNLEVEL;
            }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                Name = simpleBinaryReader.ReadString();
                // Fields are read in the order Serialize writes them: Name, then Priority.
                Priority = simpleBinaryReader.ReadInt32();
            }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.Write(Name);
                simpleBinaryWriter.Write(Priority);
            }
        }

        private class MfaUserSidCacheItem : Serializable
        {
            public List<UserName> UserNames { get; set; }

            public SerializableSid Sid { get; set; }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Fields are read in the order Serialize writes them: UserNames, then Sid.
                UserNames = simpleBinaryReader.ReadList<UserName>();
                Sid = simpleBinaryReader.Read<SerializableSid>();
            }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.WriteList(UserNames);
                simpleBinaryWriter.Write(Sid);
            }

            public bool IsUserNameExists(string username, int priority)
            {
                if (username == null)
                {
                    throw new ArgumentNullException(nameof(username));
                }

                Log.Verbose("Searching {0} on list {1}", username, string.Join(", ", UserNames.Where(x => x.Priority == priority).Select(x => x.Name).ToArray()));

                // A match needs the same priority and a name equal under an invariant-culture,
                // case-insensitive comparison.
                return UserNames.FirstOrDefault(item => item.Priority == priority && String.Equals(item.Name, username, StringComparison.InvariantCultureIgnoreCase)) != null;
            }
        }

        public SerializableSid Search(string username)
        {
            if (username == null)
            {
                return null;
            }
            lock (m_lockObj)
            {
                // Iterate all
                Log.Verbose("Searching user: {0}", username);
                // Copies every cached value into a list under the lock so both priority passes
                // scan the same set.
                var sidCacheValueList = m_mfaUserSids.Keys.Select( x => {
                     MfaUserSidCacheItem value;
                     m_mfaUserSids.TryGetValue(x, out value);
                     return value;
                }).ToList();
                // The whole cache is searched at priority 0 before priority 1, so a priority-0
                // match on any SID wins over a priority-1 match on a SID listed earlier.
                for (int priority = 0; priority <= UserName.MAX_PRIORITY; ++priority)
                {
                    Log.Verbose("Searching on priority: {0}", priority);
                    MfaUserSidCacheItem cachedUserName = sidCacheValueList.FirstOrDefault(x => x.IsUserNameExists(username, priority));
                    if (cachedUserName != null)
                    {
                        // Only a hit refreshes the LRU; a miss leaves access times unchanged.
                        UpdateLruCacheItem( cachedUserName.Sid.ToString().ToUpperInvariant());
                        return cachedUserName.Sid;
                    }

                }
                return null;
            }
        }

        public void Update(SerializableSid sid, List<UserName> username)
        {
            if (username == null)
            {
                throw new ArgumentNullException(nameof(username));
            }
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }

            // Upper-casing the key makes SID strings that differ only in letter case map to one
            // entry.
            string sidKey = sid.ToString().ToUpperInvariant();

            // check sid and set it
            MfaUserSidCacheItem sidItem = null;

            Log.Verbose("Update SID Cache for SID: {0}, Usernames: {1}", sid, String.Join(", ", username.Select(x => x.Name).ToArray()));
            lock (m_lockObj)
            {
                try
                {
                    m_mfaUserSids.TryGetValue(sidKey, out sidItem);
                }
                catch (Exception e)
                {
                    // A failed read is only logged; sidItem stays null, so a fresh item is built
                    // below.
                    Log.Error("Detected invalid usersid cache, details: {0}", e);
                }

                if (sidItem == null)
                {
                    sidItem = new MfaUserSidCacheItem();
                    sidItem.Sid = sid;
                }
                // The passed list replaces the stored names entirely and is not merged with them.
                sidItem.UserNames = username;

                try
                {
                    m_mfaUserSids.SetValueIfUnlocked(sidKey, sidItem);
                }
                catch (Exception e)
                {
                    // A write failure is logged and not rethrown, so the LRU update below still
                    // runs.
                    Log.Error("Failed to update usersid cache, details: {0}", e);
                }

                // Refreshing the LRU here can also evict older SIDs once the size or age limit is
                // exceeded.
                UpdateLruCacheItem(sidKey);
            }
        }
    }
}
