/*
 * Serves one directory search in pages by keeping its result enumerator alive between calls, so
 * each later page resumes where the previous one stopped instead of re-running the query. The
 * constructor copies the request and fills in a search id and scope when these are missing.
 * NextPage opens the enumerator on first use and checks whether the requested ContinueAt follows
 * on from LastIndex. If not, it moves forward, or restarts the query when asked for an earlier
 * position, and then collects up to PageSize entries. Invalidate disposes the enumerator, and
 * TimeToLive with Timestamp lets a cache decide when the entry has expired.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Cloud.Core.DsService.DirectoryServices
{
    public class CachedPagedActiveDirectorySearch : PagedActiveDirectorySearch, IKeyedObjectCacheEntry
    {
        /// <summary>
        /// Lifetime read from the CachedADPagedSearchTtlInMinutes setting, 15 minutes when unset.
        /// </summary>
        private TimeSpan m_ttl;

        /// <summary>
        /// Index of the item at Enumerator.Current whenever the enumerator is positioned; after a
        /// page it is one past the last index returned.
        /// </summary>
        public int LastIndex { get; set; }

        /// <summary>
        /// Kept across NextPage calls; it is not rewound except by the restart branch in NextPage.
        /// </summary>
        private IEnumerator<SearchResult> Enumerator;

        private static readonly ILog s_logger = LogManager.GetLogger("CachedPagedActiveDirectorySearch");

        public CachedPagedActiveDirectorySearch(PagedActiveDirectorySearch args)
        {
            var ttl = Settings.GetInt("CachedADPagedSearchTtlInMinutes", 15);
            m_ttl = TimeSpan.FromMinutes(ttl);

            // A caller-supplied id is kept so later page requests can find this entry; an empty id
            // gets a fresh one.
            if( args.SearchId != Guid.Empty )
            {
                this.SearchId = args.SearchId;
            }
            else
            {
                this.SearchId = Guid.NewGuid();
            }
            this.ContinueAt = args.ContinueAt;
            this.Filter = args.Filter;
            this.PageSize = args.PageSize;
            this.Attributes = args.Attributes;
            this.Tombstone = args.Tombstone;
            this.Base = args.Base;
            // A null scope becomes Subtree, which gives the SearchScope.Value reads in NextPage a
            // value.
            this.SearchScope = args.SearchScope ?? System.DirectoryServices.SearchScope.Subtree;
            this.SearchGCOnly = args.SearchGCOnly;
            this.LastIndex = 0;
            s_logger.DebugFormat("Created CachedPagedActiveDirectorySearch: SearchId={0}, Base={1}, Filter={2}, SearchScope={3}, ContinueAt={4}, PageSize={5}, Attributes={6}, SearchGCOnly={7}, Tombstone={8}, ttl={9}",
                SearchId, this.Base, this.Filter, this.SearchScope, this.ContinueAt, this.PageSize, this.Attributes == null ? null : String.Join(",", this.Attributes), this.SearchGCOnly, this.Tombstone, ttl );
        }

        public Zalmevik.Cloud.Core.Interfaces.PagedActiveDirectorySearchResult NextPage()
        {
            // Each call refreshes the timestamp, so an entry that is being paged through counts
            // from its last use.
            this.Timestamp = DateTime.Now;

            // The first MoveNext places Current on item 0, matching LastIndex = 0; an empty search
            // returns at once with Continues false.
            if (Enumerator == null)
            {
                Enumerator = ADHelper.SearchForMultiple(
                    this.Filter, this.Attributes, this.Base, 
                    this.Tombstone, this.SearchScope.Value, 
                    sizeLimit: null, searchGCOnly: this.SearchGCOnly
                    ).GetEnumerator();

                if (Enumerator.MoveNext() == false)
                {
                    return new PagedActiveDirectorySearchResult
                    {
                        ContinueAt = LastIndex,
                        Continues = false,
                        Filter = this.Filter,
                        PageSize = this.PageSize,
                        SearchId = this.SearchId,
                    };
                }
            }

            // A page of 10 leaves ContinueAt 9 and LastIndex 10, a difference of 1, so no
            // repositioning is done; ContinueAt 0 is treated as the start.
            if( this.ContinueAt != 0 && LastIndex - ContinueAt != 1)
            {
                // A request behind the current position re-runs the query and counts again from
                // item 0.
                if (LastIndex > ContinueAt)
                {
                    // Something wrong. The next page should be no less than last page. Destroy previous enumerator and create again.
                    Enumerator = ADHelper.SearchForMultiple(
                        this.Filter, this.Attributes, this.Base,
                        this.Tombstone, this.SearchScope.Value,
                        sizeLimit: null, searchGCOnly: this.SearchGCOnly
                        ).GetEnumerator();

                    if (Enumerator.MoveNext() == false)
                    {
                        return new PagedActiveDirectorySearchResult
                        {
                            ContinueAt = LastIndex,
                            Continues = false,
                            Filter = this.Filter,
                            PageSize = this.PageSize,
                            SearchId = this.SearchId,
                        };
                    }
                    LastIndex = 0;
                }

                    // Need to skip first.
                int toSkip = ContinueAt + 1 - LastIndex;
                for (int i = 0; i < toSkip; i++)
                {
                    if (Enumerator.MoveNext() == false)
                    {
                        // Running out while skipping ends the search, and the returned result
                        // carries no entries.
                        return new PagedActiveDirectorySearchResult
                        {
                            ContinueAt = LastIndex,
                            Continues = false,
                            Filter = this.Filter,
                            PageSize = this.PageSize,
                            SearchId = this.SearchId,
                        };
                    }

                    LastIndex++;
                }
            }

            var results = new PagedActiveDirectorySearchResult
            {
                Filter = this.Filter,
                PageSize = this.PageSize,
                SearchId = this.SearchId,
                Results = new List<SerializedDirectoryEntry>(),
            };

            // Percentage of the allowed operation time after which the page is cut short, 85 by
            // default.
            int timeThreshold = Settings.GetInt("AD.PercentageTimeThreshold", 85);

            // At most PageSize entries are added; a PageSize of zero or less leaves the list
            // empty.
            int endAt = LastIndex + PageSize;
            while( LastIndex < endAt )
            {
                var rawResult = Enumerator.Current;
                var sd = ADHelper.SerializeDirectoryEntry(rawResult, this.Attributes);
                // Password expiry and unlock time are filled only for non-GC searches whose entry
                // has a lockoutTime value.
                if (!SearchGCOnly && rawResult.Properties["lockoutTime"].Count > 0)
                {
                    ADHelper.FillPasswordExpiryDateAndAccountUnlockTime(sd);
                }
                results.Results.Add(sd);

                // Records the index of the entry just added, so the next request can pass it back
                // as ContinueAt.
                results.ContinueAt = LastIndex;
                if ( Enumerator.MoveNext() == false) 
                {
                    results.Continues = false;
                    break;
                }
                else
                {
                    results.Continues = true;
                }

                if (ProxyOperationContext.TimeThresholdPassed(timeThreshold))
                {
                    // If the use of time in preceding query has exceeded the threshold, 
                    // accumulating more results may add them marginal benefit.
                    s_logger.DebugFormat("Breaking NextPage(), return data to cloud.");
                    // Advancing here keeps LastIndex on the already fetched Current, which the
                    // next page will return first.
                    LastIndex++;
                    break;
                }

                LastIndex++;
            }

            return results;
        }

        public void Invalidate()
        {
            if (Enumerator != null)
            {
                s_logger.DebugFormat("Destroying paged search enumerator for: {0}", this.SearchId );
                // The enumerator is disposed but the field keeps its reference.
                Enumerator.Dispose();
            }
        }

        public TimeSpan TimeToLive { get { return m_ttl; } }
        public DateTime Timestamp { get; set; }
    }
}
