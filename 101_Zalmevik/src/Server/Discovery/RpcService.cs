using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;

namespace Zalmevik.Server.Discovery
{
    #region RpcService
    /// <summary>
    /// Exposes discovery operations that the cloud can call on the proxy.
    /// </summary>
    public class RpcService: CloudOnlyRpcController, IDiscoveryCloudToProxy
    {
        #region IDiscoveryCloudToProxy implementation
        public DiscoveredAccount DiscoverAccount(string username, string password, string host, string accountName)
        {
            AccountSearcher accountSearcher = new AccountSearcher(username, password);
            return accountSearcher.FindAccount(host, accountName);
        }

        public long CountResources(DiscoverResourcesArgument args)
        {
            return GetResourceSearcher(args).Count();
        }

        /// <summary>
        /// Do not wrap the return value with Returns & ReturnValue, result will be empty.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public DiscoverResourcesResult PagedDiscoverResources(DiscoverResourcesArgument args)
        {
            DiscoverResourcesResult result = new DiscoverResourcesResult
            {
                SearchId = args.SearchId,
                PageSize = args.PageSize
            };
            try
            {
                // The first call, with no SearchId, registers a new lazy enumeration; later calls
                // carrying the returned Id continue that same enumeration, and the factory is not
                // run again.
                var cached = s_cachedResourceSearches.AddOrGetPagedSearch(
                    args, 
                    () => GetResourceSearcher(args).FindAll());

                // Get the next page of results. We may get less than requested or even zero, but HasMore will be false if there are no more results.
                cached.MoveNext(args.PageSize, args.TimeoutSeconds);

                // Return the requested page of results, we have all the results at this point
                result.SearchId = cached.Id;

                // Must be the first result returned and remain constant for the entire paged result cycle.
                result.Continues = cached.HasMore;

                // Results can have fewer than PageSize items, or none at all, while Continues is
                // still true; callers must keep paging until Continues is false.
                result.Results = cached.CurrentPage;

                // If we've retrieved all the results, don't need to keep the cached result anymore
                // However - keep the search id, return the info back for debugging purpose
                if (!cached.HasMore)
                {
                    // The Id is copied back into args so ClosePagedSearch finds the cache entry
                    // even on the first call, when args came in with no SearchId.
                    args.SearchId = cached.Id;
                    s_cachedResourceSearches.ClosePagedSearch(args);
                }

                s_logger.DebugFormat("PagedDiscoverResources {0} found {1} results. more:{2}", 
                    result.SearchId, result.Results.Length, result.Continues);
            }
            catch (Exception e)
            {
                // 0x8007052E ERROR_LOGON_FAILURE: the user name or password is incorrect.
                if (e.HResult == -2147023570)
                {
                    s_logger.InfoFormat("PagedDiscoverResources failed authentication: {0}", e.Message);
                    result.Exception = new DomainAuthenticationException("Authentication failed", e);
                }
                else if (e.HResult == -2147016646)
                {
                    // Server down/blocked
                    // 0x8007203A: The server is not operational.
                    s_logger.InfoFormat("PagedDiscoverResources failed due to server down: {0}", e.Message);
                    result.Exception = new HostNotFoundException("Domain controller not availble", e);
                }
                else
                {
                    s_logger.WarnFormat("PagedDiscoverResources failed: {0}", e);
                    // Only unclassified exceptions are rethrown; a page that is partly filled is
                    // not returned in that case.
                    throw;
                }
            }

            return result;
        }

        private ResourceSearcher GetResourceSearcher(DiscoverResourcesArgument args)
        {
            return new ResourceSearcher(args.Server, args.UserName, args.Password)
            {
                OUs = args.OUs,
                LastCheckinDays = args.LastCheckinDays,
                LdapFilter = args.LdapFilter,
                GroupDNs = args.Groups,
            };
        }

        /// <summary>
        /// This should be called when main thread closes a paged search result
        /// </summary>
        /// <param name="args">Contains searchId.</param>
        /// <returns></returns>
        public void ClosePagedDiscoverResources(DiscoverResourcesArgument args)
        {
            s_cachedResourceSearches.ClosePagedSearch(args);
        }

        public DiscoverSystemsResult PagedDiscoverSystems(DiscoveryBucket bucket)
        {
            s_logger.DebugFormat("PagedDiscoverSystems starting with bucket = {0}", bucket);

            DiscoverSystemsResult result = new DiscoverSystemsResult
            {
                SearchId = bucket.SearchId,
                PageSize = bucket.PageSize,
                LogEntries = new List<string>(),
                LogEntryList = new List<LogEntry>()
            };
            CachedSearches<DataEntity>.CachedSearch cached = null;
            try
            {
                // The searcher logs into the cached search's own list, since later pages continue
                // the same enumeration; each call hands on the entries written so far.
                cached = s_cachedSystemSearches.AddOrGetPagedSearch(
                    bucket,
                    () => GetSystemSearcher(bucket, cached.LogEntries).FindAll());

                // Get the next page of results. We may get less than requested or even zero, but HasMore will be false if there are no more results.
                cached.MoveNext(bucket.PageSize, bucket.TimeoutSeconds);

                // Return the requested page of results, we have all the results at this point
                result.SearchId = cached.Id;

                // Must be the first result returned and remain constant for the entire paged result cycle.
                result.Continues = cached.HasMore;

                result.Results = cached.CurrentPage;

                // If we've retrieved all the results, don't need to keep the cached result anymore
                // However - keep the search id, return the info back for debugging purpose
                if (!cached.HasMore)
                {
                    bucket.SearchId = cached.Id;
                    s_cachedSystemSearches.ClosePagedSearch(bucket);
                }

                s_logger.DebugFormat("PagedDiscoverSystems {0} found {1} results. more:{2}",
                    result.SearchId, result.Results.Length, result.Continues);
            }
            catch (Exception e)
            {
                // 0x8007052E ERROR_LOGON_FAILURE: the user name or password is incorrect.
                if (e.HResult == -2147023570)
                {
                    s_logger.InfoFormat("PagedDiscoverSystems failed authentication: {0}", e.Message);
                    result.Exception = new DomainAuthenticationException("Authentication failed", e);
                }
                else if (e.HResult == -2147016646)
                {
                    // Server down/blocked
                    // 0x8007203A: The server is not operational.
                    s_logger.InfoFormat("PagedDiscoverSystems failed due to server down: {0}", e.Message);
                    result.Exception = new HostNotFoundException("Domain controller not availble", e);
                }
                else
                {
                    s_logger.WarnFormat("PagedDiscoverSystems failed: {0}", e);
                    throw;
                }
            }
            finally
            {
                if (cached != null)
                {
                    lock (cached.LogEntries)
                    {
                        result.LogEntryList.AddRange(cached.LogEntries);
                        cached.LogEntries.Clear();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This should be called when main thread closes a paged search result
        /// </summary>
        /// <param name="bucket">Contains searchId.</param>
        /// <returns></returns>
        public void ClosePagedDiscoverSystems(DiscoveryBucket bucket)
        {
            s_cachedSystemSearches.ClosePagedSearch(bucket);
        }

        /// <summary>
        /// Run the connector script against the bucket of systems and results
        /// </summary>
        /// <param name="bucket">the bucket containing the systems to test, as well as the script to
        /// use and options</param>
        /// <returns>results of probing the systems</returns>
        public ProbingResult ProbeSystems(ProbingBucket bucket)
        {
            s_logger.DebugFormat("ProbeSystems starting with bucket = {0}", bucket);

            List<LogEntry> logEntries = new List<LogEntry>();
            // logEntries is filled by the prober and its workers while they run, and is returned
            // to the caller together with the results.
            var prober = new SystemProber(bucket.Script, bucket.Options, logEntries);
            var results = prober.Probe(bucket.SystemInfoList);
            return new ProbingResult
            {
                Results = results,
                LogEntryList = logEntries
            };
        }

        private SystemSearcher GetSystemSearcher(DiscoveryBucket bucket, List<LogEntry> logEntries)
        {
            return new SystemSearcher(bucket, logEntries);
        }
        #endregion

        #region private members
        /// <summary>
        /// Log4Net logging.
        /// </summary>
        private static readonly ILog s_logger = LogManager.GetLogger("Server.Discovery.RpcService");

        /// <summary>
        /// Search results shared statically among all callers.
        /// </summary>
        private static readonly CachedSearches<DiscoveredResource> s_cachedResourceSearches = new CachedSearches<DiscoveredResource>("PagedDiscoverResources");
        private static readonly CachedSearches<DataEntity> s_cachedSystemSearches = new CachedSearches<DataEntity>("PagedDiscoverSystems");
        #endregion
    }
    #endregion

}
