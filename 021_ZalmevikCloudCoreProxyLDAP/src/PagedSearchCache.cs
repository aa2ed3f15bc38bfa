using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zalmevik.Cloud.Core.ProxyLDAP
{
    /// <summary>
    /// A cache consisting of open LDAP connections with outstanding paged searches to be serviced
    /// </summary>
    internal class PagedSearchCache : ConcurrentDictionary<Guid, ExpireableDNContext>, IDisposable
    {
        // This task is responsible for managing expiring old conexts from the PagedSearchCache
        private static readonly Thread s_cleanupTask;
        private bool m_disposed = false;

        /// <summary>
        /// Returns the <see cref="PagedSearchCache"/> instance
        /// </summary>
        public static PagedSearchCache Instance { get; private set; }

        /// <summary>
        /// One time static initalizer that starts the background thread to manage old contexts
        /// </summary>
        static PagedSearchCache()
        {
            // The first sweep waits a full TTL because nothing added at startup can expire sooner;
            // after that the cache is swept once a minute.
            s_cleanupTask = new Thread(() =>
            {
                Thread.Sleep(ExpireableDNContext.ContextTTL);
                while (true)
                {
                    // delete all the expired entries from the cache
                    IEnumerable<Guid> expiredKeys = Instance.SkipWhile(kvp => kvp.Value.Expire >
                        DateTime.UtcNow).Select(kvp => kvp.Key);
                    foreach (Guid key in expiredKeys)
                    {
                        // DisposeCtxIfExpired rechecks expiry, so a context touched after this key
                        // list was built is kept.
                        Instance.DisposeCtxIfExpired(key);
                    }
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                }
            });
            // Instance is assigned before the thread starts, so the loop never sees it null.
            Instance = new PagedSearchCache();
            // Background so the endless loop does not keep the process alive at shutdown.
            s_cleanupTask.IsBackground = true;
            s_cleanupTask.Start();
        }

        /// <summary>
        /// private constructor for singleton
        /// </summary>
        private PagedSearchCache()
        {
        }

        /// <summary>
        /// Add a context
        /// </summary>
        /// <param name="key">search guid</param>
        /// <param name="ctx">context</param>
        public bool Add(Guid key, PooledDNContext ctx)
        {
            // Returns false and keeps the existing entry if the key is already present.
            return TryAdd(key, new ExpireableDNContext(ctx));
        }

        /// <summary>
        /// Get a context by search guid
        /// </summary>
        /// <param name="key">search guid</param>
        /// <returns>the associated context or null if not found</returns>
        public PooledDNContext Get(Guid key)
        {
            ExpireableDNContext pAge;
            PooledDNContext response;
            if ((base.TryGetValue(key, out pAge) == true))
            {
                // Locks the wrapper so Touch cannot interleave with the Dispose done under the
                // same lock by DisposeCtx or the cleanup sweep.
                lock (pAge)
                {
                    pAge.Touch();
                    response = pAge.Ctx;
                }
            }
            else
            {
                return null;
            }
            return response;
        }

        /// <summary>
        /// Gets a context by search guid
        /// </summary>
        /// <param name="key">search guid</param>
        /// <param name="ctx">the associated context or null if not found</param>
        /// <returns>true or false, indicating whether or not the associated context was a real object</returns>
        public bool TryGet(Guid key, out PooledDNContext ctx)
        {
            // Goes through Get, so a successful lookup also extends the context's expiry.
            ctx = this[key];
            return ctx != null;
        }

        /// <summary>
        /// Attempts to remove and return the search context with the specified search EntityIds. 
        /// Dispose should take care of connections that can't be restored in the pool.
        /// </summary>
        /// <param name="key">The search EntityIds of the search context to remove.</param>
        /// <param name="ctx">If the EntityIds are successfully removed, the removed search context object. Otherwise, null.</param>
        /// <returns>True if an element with the specified search EntityIds was successfully removed; otherwise, false.</returns>
        public bool TryRemove(Guid key, out PooledDNContext ctx)
        {
            ctx = null;
            ExpireableDNContext pAge;
            // Removal does not dispose; from here the caller owns the returned context.
            bool hmm = base.TryRemove(key, out pAge);
            if (hmm == false) return false;
            ctx = pAge.Ctx;
            return true;
        }

        /// <summary>
        /// Get or Add
        /// </summary>
        /// <param name="key">search guid</param>
        public PooledDNContext this[Guid key]
        {
            get
            {
                return Get(key);
            }
            set
            {
                // Setting a key that already exists does nothing, unlike a dictionary indexer that
                // overwrites.
                Add(key, value);
            }
        }

        /// <summary>
        /// Dispose a context
        /// </summary>
        /// <param name="key">search guid</param>
        public bool DisposeCtx(Guid key)
        {
            // get the context out, dispose it
            ExpireableDNContext pAge;
            bool response = base.TryRemove(key, out pAge);
            if (response)
            {
                lock (pAge)
                {
                    pAge.Dispose();
                }
            }
            return response;
        }

        // this is only for the cleanup task - it optimistically checks the expire time first
        // and only disposes if the context hasn't been revived since
        private void DisposeCtxIfExpired(Guid key)
        {
            ExpireableDNContext pAge;
            // Expiry is checked before removal so a context revived by Get after the sweep read it
            // stays cached.
            if (base.TryGetValue(key, out pAge) && pAge.Expire <= DateTime.UtcNow &&
                base.TryRemove(key, out pAge))
            {
                lock (pAge)
                {
                    pAge.Dispose();
                }
            }
        }

        #region IDisposable
        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// dispose managed state
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            if (disposing && !m_disposed)
            {
                // Keys on a ConcurrentDictionary is a snapshot, so removing entries inside this
                // loop is allowed.
                foreach (Guid key in Keys)
                {
                    DisposeCtx(key);
                }
            }
            m_disposed = true;
        }
        #endregion
    }
}
