using log4net;
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Request for one page of an Active Directory search; the result type derives from it, so
    /// every request field also comes back with the page.
    /// </summary>
    [Serializable]
    public class PagedActiveDirectorySearch
    {
        /// <summary>
        /// The SearchID that can be used to continue the query
        /// </summary>
        public Guid SearchId { get; set; }

        /// <summary>
        /// Desired maximum number of results to return
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// The Index to continue at
        /// </summary>
        public int ContinueAt { get; set; }

        /// <summary>
        /// Information about the query. May be less than (as specified by the server to connect to)
        /// PageSize. Empty results but Continues==true is as valid record
        /// </summary>
        public bool Continues { get; set; }

        /// <summary>
        /// The AD query
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Whether or not the query include tombstone object
        /// </summary>
        public bool Tombstone { get; set; }

        /// <summary>
        /// The attributes to return in the query results
        /// </summary>
        public string[] Attributes { get; set; }

        /// <summary>
        /// Search root for the query.
        /// </summary>
        public string Base { get; set; }

        /// <summary>
        /// Connector that runs the search.
        /// </summary>
        public string ProxyId { get; set; }

        /// <summary>
        /// SearchScope for the search, maps to the SearchScope of the DirectorySearcher
        /// </summary>
        public SearchScope? SearchScope { get; set; }

        /// <summary>
        /// Whether or not we should only search global catalog for the search
        /// If it's true, we will create GC searcher, otherwise we will create normal searcher for 
        /// non-global-catalog-only search
        /// </summary>
        public bool SearchGCOnly { get; set; }
    }

    /// <summary>
    /// Carries the request fields back along with the page, so a caller can resend it with SearchId
    /// and ContinueAt to fetch the next page.
    /// </summary>
    [Serializable]
    public class PagedActiveDirectorySearchResult : PagedActiveDirectorySearch
    {
        /// <summary>
        /// We use these in leiu of SearchResults since SearchResult doesn't fully implement ISerializeable
        /// and the relatively expensive remapping of the results object is necessary anyway.
        /// </summary>
        public List<SerializedDirectoryEntry> Results { get; set; }
    }
}
