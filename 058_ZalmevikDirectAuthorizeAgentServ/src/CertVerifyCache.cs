/*
 * Caches, per file path, whether the file's primary code signing verification passed, and rethrows
 * a stored failure on later calls instead of verifying again. Entries sit in a case-insensitive
 * dictionary for lookup and in a doubly linked list ordered from most recently used at m_head to
 * least recently used at m_tail. Both structures change only under m_lock. Each entry owns a
 * FileSystemWatcher on its file, and a change, create, delete, rename or watcher error removes
 * that entry, so the next call verifies afresh. When a new entry pushes the count past capacity,
 * the tail entry is evicted and disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    //
    // LRU cache of code signing certificate verification results.
    // An entry is invalidated when its file changes on disk.
    //
    internal class CertVerifyCache
    {
        const int DEFAULT_MAX_ITEM_COUNT = 500;
        readonly Dictionary<string, CacheItem> m_items;
        readonly int m_capacity;
        CacheItem m_head;
        CacheItem m_tail;
        object m_lock = new object();

        public CertVerifyCache(int capacity = DEFAULT_MAX_ITEM_COUNT)
        {
            if (!(capacity > 0))
            {
                throw new ArgumentOutOfRangeException("capacity", "Capacity must be > 0");
            }
            m_capacity = capacity;
            // Keys compare without regard to case, so "C:\App.exe" and "c:\app.exe" share one
            // entry. The extra slot covers the moment between storing a new item and evicting the
            // tail.
            m_items = new Dictionary<string, CacheItem>(capacity + 1, StringComparer.InvariantCultureIgnoreCase);
            m_head = m_tail = null;
        }

        public void VerifyCodeSigningCert(string application)
        {
            CacheItem item;
            lock (m_lock)
            {
                m_items.TryGetValue(application, out item);
            }
            // Verification runs outside the lock, so two threads that miss on the same path can
            // both verify it. The second thread to store its item replaces and disposes the first
            // one.
            if (item == null)
            {
                Zalmevik.Garratia.Log.Trace("Verify cert cache miss, add cache: '{0}'", application);
                item = CreateCacheItem(application);
                lock (m_lock)
                {
                    // Any existing item for the path is unlinked and disposed before the new one is stored.
                    Remove(application);
                    m_items[application] = item;
                    // At this point the new item is in the dictionary but not yet linked, so
                    // m_tail is still the least recently used older entry. With capacity 500,
                    // storing the 501st distinct path evicts that tail before the new item is
                    // linked at the head.
                    if (m_items.Count > m_capacity)
                    {
                        Zalmevik.Garratia.Log.Trace("Remove LRU verify cert cache: '{0}'", m_tail.Key);
                        Remove(m_tail.Key);
                    }
                    MoveToHead(item);
                }
            }
            else
            {
                Zalmevik.Garratia.Log.Trace("Verify cert cache hit: '{0}'", application);
                lock (m_lock)
                {
                    CacheItem current;
                    // Between the two locks another thread can invalidate or replace the entry.
                    // Only an item still stored under the path is moved, and the result already
                    // read from it is still used below.
                    if (m_items.TryGetValue(application, out current) && current == item)
                    {
                        MoveToHead(item);
                    }
                }
            }
            // Failed results are cached too. Each call for a failing path rethrows the stored
            // error code and signature index until the file changes or the entry is evicted.
            if (!item.IsSucceeded)
            {
                throw new CodeSigningCertVerifierException(item.ErrorCode, item.Key, item.ErrorSignatureIndex);
            }
        }

        public void Clear()
        {
            Zalmevik.Garratia.Log.Trace("Clear all verify cert cache");
            lock (m_lock)
            {
                // Disposing each item clears its cache reference and stops its watcher, so a late
                // file event cannot remove anything from the emptied cache.
                foreach (var item in m_items.Values)
                {
                    item.Dispose();
                }
                m_items.Clear();
                m_head = m_tail = null;
            }
        }

        private CacheItem CreateCacheItem(string application)
        {
            CacheItem item;
            uint errorcode;
            int errorSigIndex;
            bool succeeded = GetVerifyResult(application, out errorcode, out errorSigIndex);
            if (succeeded)
            {
                item = CacheItem.CreateSuccess(this, application);
            }
            else
            {
                item = CacheItem.CreateFail(this, application, errorcode, errorSigIndex);
            }
            return item;
        }

        private bool GetVerifyResult(string application, out uint errorcode, out int errorSigIndex)
        {
            errorcode = 0;
            errorSigIndex = 0;
            bool ret;
            // Only CodeSigningCertVerifierException becomes a failure result. Any other exception
            // leaves this method and VerifyCodeSigningCert, and nothing is cached for the path.
            try
            {
                CodeSigningCertVerifier.VerifyPrimary(application);
                ret = true;
            }
            catch (CodeSigningCertVerifierException e)
            {
                ret = false;
                errorcode = e.ErrorCode;
                errorSigIndex = e.SignatureIndex;
            }
            return ret;
        }

        // caller holds m_lock
        private void Remove(string application)
        {
            CacheItem item;
            m_items.TryGetValue(application, out item);
            if (item != null)
            {
                // Joins the neighbours around the item, and moves head or tail to a neighbour when
                // the item sits at an end. A path that is not in the dictionary is ignored.
                var next = item.Next;
                var previous = item.Previous;
                if (next != null)
                {
                    next.Previous = item.Previous;
                }
                if (previous != null)
                {
                    previous.Next = item.Next;
                }
                if (m_head == item)
                {
                    m_head = next;
                }
                if (m_tail == item)
                {
                    m_tail = previous;
                }
                m_items.Remove(application);
                // Disposal unhooks and stops the item's watcher and clears its cache reference.
                item.Dispose();
            }
        }

        // caller holds m_lock
        private void MoveToHead(CacheItem item)
        {
            // An item already at the head needs no change. A not-yet-linked item has null Next and
            // Previous, so only the head link is set; in an empty list it becomes both head and
            // tail.
            if (item == m_head || item == null)
                return;
            var next = item.Next;
            var previous = item.Previous;
            if (next != null)
            {
                next.Previous = item.Previous;
            }
            if (previous != null)
            {
                previous.Next = item.Next;
            }
            if (m_head != null)
            {
                m_head.Previous = item;
            }
            // When the tail item moves up, its previous neighbour becomes the new tail.
            if (m_tail == item)
            {
                m_tail = previous;
            }
            item.Previous = null;
            item.Next = m_head;
            m_head = item;
            if (m_tail == null)
            {
                m_tail = item;
            }
        }

        /// <summary>
        /// Holds one stored result and its list links: Next points toward the tail (older items),
        /// Previous toward the head.
        /// </summary>
        private class CacheItem : IDisposable
        {
            CertVerifyCache m_cache;
            FileSystemWatcher m_watcher;

            public CacheItem Next { get; set; }
            public CacheItem Previous { get; set; }
            public string Key { get; private set; }
            public bool IsSucceeded { get; private set; }
            public uint ErrorCode { get; private set; }
            public int ErrorSignatureIndex { get; private set; }

            public static CacheItem CreateSuccess(CertVerifyCache cache, string application)
            {
                var item = new CacheItem();
                item.m_cache = cache;
                item.Key = application;
                item.IsSucceeded = true;
                item.InitFileWatcher();
                return item;
            }

            public static CacheItem CreateFail(CertVerifyCache cache, string application, uint errorcode, int errorSigIndex)
            {
                var item = new CacheItem();
                item.m_cache = cache;
                item.Key = application;
                item.IsSucceeded = false;
                item.ErrorCode = errorcode;
                item.ErrorSignatureIndex = errorSigIndex;
                item.InitFileWatcher();
                return item;
            }

            private void InitFileWatcher()
            {
                m_watcher = new FileSystemWatcher();
                // Watches only the entry's directory, filtered to its file name and not recursing,
                // so events for other files in that folder are ignored.
                m_watcher.Path = Path.GetDirectoryName(Key);
                m_watcher.Filter = Path.GetFileName(Key);
                m_watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                m_watcher.IncludeSubdirectories = false;
                m_watcher.Changed += FileChanged;
                m_watcher.Created += FileChanged;
                m_watcher.Deleted += FileChanged;
                m_watcher.Renamed += FileRenamed;
                // A watcher error can mean events were lost, so it is handled like a change and
                // drops the entry.
                m_watcher.Error += FileErrorOut;
                m_watcher.EnableRaisingEvents = true;
            }

            private void FileChanged(object sender, FileSystemEventArgs e)
            {
                Zalmevik.Garratia.Log.Trace("File updated, invalidate verify cert cache: '{0}'", Key);
                Invalidate();
            }

            private void FileRenamed(object sender, RenamedEventArgs e)
            {
                Zalmevik.Garratia.Log.Trace("File renamed, invalidate verify cert cache: '{0}'", Key);
                Invalidate();
            }

            private void FileErrorOut(object sender, ErrorEventArgs e)
            {
                Zalmevik.Garratia.Log.Trace("File watcher error, invalidate verify cert cache: '{0}'", Key);
                Invalidate();
            }

            private void Invalidate()
            {
                // Events arrive on a watcher thread, hence the cache lock. The reference is read
                // once because Dispose may clear m_cache meanwhile; a disposed item finds null and
                // does nothing.
                var cache = m_cache;
                if (cache != null)
                {
                    lock (cache.m_lock)
                    {
                        cache.Remove(Key);
                    }
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_cache = null;
                    if (m_watcher != null)
                    {
                        m_watcher.Changed -= FileChanged;
                        m_watcher.Created -= FileChanged;
                        m_watcher.Deleted -= FileChanged;
                        m_watcher.Renamed -= FileRenamed;
                        m_watcher.Error -= FileErrorOut;
                        m_watcher.Dispose();
                    }
                }
            }
        }
    }
}
