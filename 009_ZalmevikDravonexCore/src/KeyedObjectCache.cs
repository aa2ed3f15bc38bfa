using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zalmevik.Dravonex.Core {
    /// <summary>
    /// Timestamp comes from DateTime.Now (local time), matching the DateTime.Now comparisons the
    /// cache sweep makes.
    /// </summary>
    public class GenericKeyedObjectCacheEntry<T> : IKeyedObjectCacheEntry {
        public TimeSpan TimeToLive { get; set; }
        public DateTime Timestamp { get; set; }
        public T Value { get; set; }

        public GenericKeyedObjectCacheEntry(T obj, TimeSpan TTL) {
            this.Value = obj;
            this.TimeToLive = TTL;
            this.Timestamp = DateTime.Now;
        }

        /// <summary>
        /// Default time to live is 10 minutes.
        /// </summary>
        public GenericKeyedObjectCacheEntry(T obj) : this(obj, TimeSpan.FromMinutes(10)) { }

        /// <summary>
        /// Anyone still holding the entry afterwards sees default(T) as its Value.
        /// </summary>
        public void Invalidate() {
            var d = this.Value as IDisposable;
            if (d != null)
                d.Dispose();
            this.Value = default(T);
        }
    }

    /// <summary>
    /// Implements a concurrent cache whose entries expire and which can be limited in size
    /// </summary>
    /// <typeparam name="KeyType"></typeparam>
    /// <typeparam name="CacheType">This needs to implement the IKeyedObjectCacheEntry object interface, or
    /// be compatible to be cast to it - this is the type of object found in the Get() accessor</typeparam>
    public class KeyedObjectCache<KeyType, CacheType> where CacheType : IKeyedObjectCacheEntry {
        public class DuplicateKeyException : Exception
        {
            public DuplicateKeyException () { }
        }

        public virtual int SizeLimit { get; set; }
        public virtual TimeSpan SweepTime { get; set; }
        public virtual bool UpdateCacheItemTimestampOnRead { get; set; }

        /// <summary>
        /// Static, so every instance with the same type arguments shares one dictionary, and a
        /// sweep run by any of them covers all their entries. Each constructor call also replaces
        /// the shared timer reference.
        /// </summary>
        protected static ConcurrentDictionary<KeyType, CacheType> m_cache = new ConcurrentDictionary<KeyType, CacheType>();
        private static Timer m_invalidate_timer = null;

        /// <summary>
        /// Sweeps every 5 seconds. int.MaxValue as the size limit means no trimming.
        /// </summary>
        public KeyedObjectCache() : this(TimeSpan.FromSeconds(5), int.MaxValue) { }
        public KeyedObjectCache(TimeSpan sweepTime) : this (sweepTime, int.MaxValue) { }
        public KeyedObjectCache(int sizeLimit) : this(TimeSpan.FromSeconds(5), sizeLimit) { }
        public KeyedObjectCache(TimeSpan sweepTime, int sizeLimit) : this (sweepTime, sizeLimit, false) { }
        public KeyedObjectCache(TimeSpan sweepTime, int sizeLimit, bool updateCacheItemTimestampOnRead) {
            SweepTime = sweepTime;
            SizeLimit = sizeLimit;

            // We don't want the timer to start firing right away
            m_invalidate_timer = new Timer(this.InvalidatePass_Internal, null, this.SweepTime, TimeSpan.FromMilliseconds(-1));
            UpdateCacheItemTimestampOnRead = updateCacheItemTimestampOnRead;
        }

        /// <summary>
        /// Gets the number of objects in the local cache.
        /// </summary>
        public virtual int Count {
            get {
                return m_cache.Count;
            }
        }

        /// <summary>
        /// Adds an item to the cache
        /// </summary>
        /// <param name="key"></param>
        /// <param name="item"></param>
        /// <remarks>Duplicate keys are not allowed</remarks>
        public virtual void Add(KeyType key, CacheType item) {
            Add(key, item, false);
        }

        /// <summary>
        /// Adds an item to the cache
        /// </summary>
        /// <param name="key"></param>
        /// <param name="item"></param>
        /// <param name="overwrite">
        /// If set to true, the key will be overwritten if it exists. It will throw DuplicateKeyException if false.
        /// </param>
        public virtual void Add(KeyType key, CacheType item, bool overwrite) {
            if (overwrite) {
                // The displaced entry is invalidated, which disposes its value, so holders of the
                // old entry see a default Value.
                m_cache.AddOrUpdate(
                    key,
                    item,
                    (k, oldValue) => {
                        oldValue.Invalidate();
                        return item;
                    }
                );
            } else {
                // TryAdd fails on an existing key, expired or not, until a sweep or Remove takes
                // it out.
                if (!m_cache.TryAdd(key, item))
                    throw new DuplicateKeyException();
            }
        }

        /// <summary>
        /// Gets the specified key
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException"></exception>
        public virtual CacheType this[KeyType key] {
            get {
                return Get(key);
            }
        }

        /// <summary>
        /// Gets the specified key
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException"></exception>
        public virtual CacheType Get(KeyType key) {
            // Expiry is not checked here, so an expired entry is still returned until a sweep
            // removes it, up to SweepTime later.
            CacheType tempObject = default(CacheType);
            bool found = m_cache.TryGetValue(key, out tempObject);
            if (found) {
                // Sliding expiry: with a 10-minute time to live, a read at minute 9 pushes expiry
                // to minute 19.
                if (UpdateCacheItemTimestampOnRead) {
                    tempObject.Timestamp = DateTime.Now;
                }
                return tempObject;
            } else {
                throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// Used to attempt to take an item out of the cache.
        /// </summary>
        /// <returns><c>true</c>, if get value was successful, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="obj">Target object.</param>
        public virtual bool TryGetValue(KeyType key, out CacheType obj) {
            if (m_cache.TryGetValue(key, out obj)) {
                if (UpdateCacheItemTimestampOnRead && obj != null) {
                    obj.Timestamp = DateTime.Now;
                }
                // A stored null counts as not found.
                return obj != null;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the cache contains a particular key
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true if key exists in cache, false otherwise</returns>
        public virtual bool Contains(KeyType key) {
            return m_cache.ContainsKey(key);
        }

        /// <summary>
        /// Removes a key from the cache and invalidates its entry
        /// </summary>
        /// <param name="key"></param>
        public virtual void Remove(KeyType key) {
            CacheType outputObject;
            if (m_cache.TryRemove(key, out outputObject)) {
                // Invalidate as needed
                outputObject.Invalidate();
            }
        }

        /// <summary>
        /// The timer is one-shot and rearmed in finally, so the next pass starts SweepTime after
        /// this one ends. The lock serialises passes only; Add, Get and Remove do not take it.
        /// </summary>
        private void InvalidatePass_Internal(object args) {
            lock (m_cache)
            {
                // An exception escaping a timer callback would end the process, so it is logged
                // and swallowed.
                try
                {
                    InvalidatePass();
                }
                catch (Exception ex)
                {
                    var logger = CoreLogger.GetLogger("KeyedObjectCache");
                    logger.ErrorFormat("Unhandled exception in cache cleanup timer proc. Supressing it. Error: {0}", ex);
                }
                finally
                {
                    m_invalidate_timer.Change(this.SweepTime, TimeSpan.FromMilliseconds(-1));
                }
            }
        }

        /// <summary>
        /// Removes expired entries and trims the cache down to its size limit.
        /// </summary>
        protected virtual void InvalidatePass() {
            ILogger logger = CoreLogger.GetLogger("KeyedObjectCache");

            List<KeyType> removeList = new List<KeyType>();
            foreach (KeyValuePair<KeyType, CacheType> t in m_cache) {
                try {
                    // An entry whose expiry check throws is removed as well.
                    if (CacheEntryExpired(t.Value)) {
                        removeList.Add(t.Key);
                        continue;
                    }
                } catch (Exception ex) {
                    logger.WarnFormat("Removing cache key '{0}' due to exception. Ex: {1}", t.Key, ex);
                    removeList.Add(t.Key);
                }
            }
            foreach (KeyType t in removeList) {
                Remove(t);
            }

            // Keeps the SizeLimit entries with the latest expiry time and removes the rest. E.g.
            // with a limit of 100 and 130 entries left after expiry removal, the 30 expiring
            // soonest are dropped. Entries with a non-positive time to live rank by Timestamp
            // alone, so they go early.
            if ((SizeLimit < int.MaxValue) && (m_cache.Count > SizeLimit)) {
                removeList = (from p in m_cache orderby GetDateTime(p) descending select p.Key).Skip(SizeLimit).ToList();
                foreach (KeyType t in removeList) {
                    Remove(t);
                }
            }
        }
        static DateTime GetDateTime(KeyValuePair<KeyType, CacheType> p) {
            try {
                // Timestamp plus TimeToLive can pass DateTime.MaxValue, e.g. with
                // TimeSpan.MaxValue. That throws, and the entry is then ranked by its Timestamp.
                return p.Value.Timestamp.Add(p.Value.TimeToLive);
            } catch (ArgumentOutOfRangeException ex) {
                ILogger logger = CoreLogger.GetLogger("KeyedObjectCache");
                logger.ErrorFormat("Encountered bad cache key. Key type: {0}, Value type: {1}, Key: {2}, Value: {3}, Exception: {4}",
                    p.Key != null ? p.Key.GetType() : null, p.Value != null ? p.Value.GetType() : null,
                    p.Key != null ? p.Key.ToString() : null, p.Value != null ? p.Value.ToString() : null, ex);
                return p.Value.Timestamp;
            }
        }

        // The cache entry has expired once its time to live has passed since its timestamp
        private static bool CacheEntryExpired(IKeyedObjectCacheEntry ct) {
            // Entries with a non-positive time to live never expire
            return ((ct.TimeToLive.TotalMilliseconds > 0) && DateTime.Now - ct.Timestamp > ct.TimeToLive);
        }
    }
}
