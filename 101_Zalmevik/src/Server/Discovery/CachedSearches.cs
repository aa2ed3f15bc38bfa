using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;
using Zalmevik.Server.Interface;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Server.Discovery
{
    /// <summary>
    /// The discovery searches a cloud caller pages through: each search is a lazy enumeration kept
    /// under its SearchId between calls, read a page at a time, and dropped when the caller closes it
    /// (or the last page was read).
    /// </summary>
    public class CachedSearches<T>
    {
        private static readonly ILog s_logger = LogManager.GetLogger("Server.Discovery.CachedSearches");

        private readonly string m_name;
        private readonly ConcurrentDictionary<string, CachedSearch> m_searches = new ConcurrentDictionary<string, CachedSearch>();

        public CachedSearches(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// The search that args.SearchId names; with no (or an unknown) SearchId, a new search over
        /// what <paramref name="search"/> returns, under a new id.
        /// </summary>
        public CachedSearch AddOrGetPagedSearch(PagedSearchArgument args, Func<IEnumerable<T>> search)
        {
            CachedSearch cached;
            if (!string.IsNullOrEmpty(args.SearchId) && m_searches.TryGetValue(args.SearchId, out cached))
                return cached;

            cached = new CachedSearch(Guid.NewGuid().ToString(), search);
            m_searches[cached.Id] = cached;
            s_logger.DebugFormat("{0}: new search {1}", m_name, cached.Id);
            return cached;
        }

        public void ClosePagedSearch(PagedSearchArgument args)
        {
            CachedSearch cached;
            if (!string.IsNullOrEmpty(args.SearchId) && m_searches.TryRemove(args.SearchId, out cached))
            {
                cached.Dispose();
                s_logger.DebugFormat("{0}: search {1} closed", m_name, args.SearchId);
            }
        }

        public class CachedSearch : IDisposable
        {
            private readonly Func<IEnumerable<T>> m_search;
            private IEnumerator<T> m_enumerator;

            internal CachedSearch(string id, Func<IEnumerable<T>> search)
            {
                Id = id;
                m_search = search;
                HasMore = true;
                CurrentPage = new T[0];
            }

            public string Id { get; }

            public bool HasMore { get; private set; }

            public T[] CurrentPage { get; private set; }

            /// <summary>
            /// Log entries the search writes while it runs, kept until a page's caller takes them.
            /// </summary>
            public List<LogEntry> LogEntries { get; } = new List<LogEntry>();

            /// <summary>
            /// Reads up to pageSize results (all, when pageSize is 0 or less), stopping early once
            /// timeoutSeconds (when above 0) have passed.
            /// </summary>
            public void MoveNext(int pageSize, int timeoutSeconds)
            {
                lock (this)
                {
                    if (m_enumerator == null)
                        m_enumerator = m_search().GetEnumerator();

                    var page = new List<T>();
                    var watch = Stopwatch.StartNew();
                    while (HasMore && (pageSize <= 0 || page.Count < pageSize))
                    {
                        if (timeoutSeconds > 0 && watch.Elapsed.TotalSeconds >= timeoutSeconds)
                            break;
                        if (m_enumerator.MoveNext())
                            page.Add(m_enumerator.Current);
                        else
                            HasMore = false;
                    }
                    CurrentPage = page.ToArray();
                }
            }

            public void Dispose()
            {
                m_enumerator?.Dispose();
            }
        }
    }
}
