using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Internal implementation of search gandle to be exposed via other APIs
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LDAPPagedSearchHandle : ILDAPPagedSearchHandle
    {
        /// <summary>
        /// Cloud Platform Proxy UUID
        /// </summary>
        [JsonProperty]
        public string ProxyUuid { get; private set; }

        /// <summary>
        /// Unique signature given by CloudPlatformProxy
        /// </summary>
        [JsonProperty]
        public System.Guid SearchKey { get; private set; }

        /// <summary>
        /// Uuid for the directory service referenced
        /// </summary>
        [JsonProperty]
        public string DirectoryServiceUuid { get; private set; }

        /// <summary>
        /// Whether this container has the last entity in the search
        /// </summary>
        [JsonProperty]
        public bool Final { get; set; }

        /// <summary>
        /// The most recent count of entities collected; zero if the same page
        /// </summary>
        [JsonProperty]
        public int LastEntityCount { get; set; }

        /// <summary>
        /// Total entity count of the search collected
        /// </summary>
        [JsonProperty]
        public int TotalEntityCount { get; private set; }

        /// <summary>
        /// Jsonify Constructor
        /// </summary>
        /// <param name="DirectoryServiceUuid">The uuid of the directory service</param>
        /// <param name="ProxyUuid">The connector that is conducting this search</param>
        /// <param name="SearchKey">The search's unique signature</param>
        /// <param name="Final">Whether this was the last page of results for this search</param>
        /// <param name="LastEntityCount">The most recent count of entities</param>
        /// <param name="TotalEntityCount">The total count of entities in the search</param>
        [JsonConstructor]
        public LDAPPagedSearchHandle(string DirectoryServiceUuid, string ProxyUuid, System.Guid SearchKey, bool Final, int LastEntityCount, int TotalEntityCount)
        {
            // All counters are taken as given so a deserialized handle keeps the running totals of
            // the search.
            this.ProxyUuid = ProxyUuid;
            this.SearchKey = SearchKey;
            this.DirectoryServiceUuid = DirectoryServiceUuid;
            this.Final = Final;
            this.LastEntityCount = LastEntityCount;
            this.TotalEntityCount = TotalEntityCount;
        }
        
        // ctor for first time search only
        /// <summary>
        /// Constructor for first pagination of a search
        /// </summary>
        /// <param name="directoryServiceUuid">The uuid of the directory service</param>
        /// <param name="ProxyUuid">The connector that is conducting this search</param>
        /// <param name="SearchKey">The search's unique signature</param>
        /// <param name="Final">Whether this was the last page of results for this search</param>
        /// <param name="LastEntityCount">The most recent count of entities</param>
        public LDAPPagedSearchHandle(string directoryServiceUuid, string ProxyUuid, System.Guid SearchKey, bool Final, int LastEntityCount): 
            this(directoryServiceUuid, ProxyUuid, SearchKey, Final, LastEntityCount, LastEntityCount) {}

        /// <summary>
        /// Updates the entity count statistics for this search container
        /// </summary>
        /// <param name="count">One page of entity count</param>
        public void UpdateEntityCount(int count)
        {
            // LastEntityCount is replaced while the total accumulates; for example, a total of 500
            // plus a page of 200 gives Last 200 and Total 700.
            this.LastEntityCount = count;
            this.TotalEntityCount += count;
        }
    }

    /// <summary>
    /// Callbackable container to contain one search result from CloudProxy workers
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LDAPPagedSearchResultInternal:ILDAPPagedSearchResultInternal
    {
        /// <summary>
        /// Unique signature for pagination
        /// </summary>
        [JsonProperty]
        public LDAPPagedSearchHandle Handle { get; private set; }
        /// <summary>
        /// One page of results from serialized LDAP objects
        /// </summary>
        [JsonProperty]
        public IEnumerable<ILDAPSerializedDirectoryServiceEntity> ResultPage { get; private set; }
        
        /// <summary>
        /// The unique ID for the Directory Service
        /// </summary>
        public string DirectoryServiceUuid { get { return Handle.DirectoryServiceUuid; } }

        /// <summary>
        /// Whether this page of results is the last one
        /// </summary>
        public bool Final { get { return Handle.Final; } }

        /// <summary>
        /// Constructor for searches to be processed
        /// </summary>
        /// <param name="Handle">The unique search ID given by the proxy for continuation</param>
        /// <param name="ResultPage">One page of results from LDAP server</param>
        [JsonConstructor]
        public LDAPPagedSearchResultInternal(LDAPPagedSearchHandle Handle, IEnumerable<ILDAPSerializedDirectoryServiceEntity> ResultPage)
        {
            this.Handle = Handle;
            this.ResultPage = ResultPage;
        }

        /// <summary>
        /// Gets the enumerator for the internal serialized entities collection
        /// </summary>
        /// <returns>Implement IEnumerable</returns>
        public IEnumerator<ILDAPSerializedDirectoryServiceEntity> GetEnumerator()
        {
            // ResultPage must be non-null before enumerating; the constructor does not check it.
            return ResultPage.GetEnumerator();
        }
        /// <summary>
        /// Gets the enumerator for the internal serialized entities collection
        /// </summary>
        /// <returns>Implement IEnumerable</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards to the generic one so both walk the same page.
            return this.GetEnumerator();
        }
    }
}
