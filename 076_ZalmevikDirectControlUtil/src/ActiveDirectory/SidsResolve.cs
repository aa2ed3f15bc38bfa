using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.Runtime.InteropServices;

using Zalmevik.DirectControl.Util.AD;

namespace Zalmevik.DirectControl.Util.ActiveDirectory
{
    /// <summary>
    /// Utility class to search sid according to the setting properties
    /// <remarks>
    /// It is quite useful to resolve the sids in batch mode
    /// </remarks>
    /// </summary>
    public class SidsResolve
    {
        /// <summary>
        /// Handle flush situation 
        /// </summary>
        const int FLUSH_NUM = 1;

        /// <summary>
        /// Handle flush event
        /// </summary>
        bool m_isFlushed;
        /// <summary>
        /// Keep one session copy
        /// </summary>
        Session m_session;

        /// <summary>
        /// Keep propertyload to search
        /// </summary>
        List<string> m_propertiesToLoad = new List<string>();

        /// <summary>
        /// default sids count
        /// </summary>
        int m_count = 500;

        /// <summary>
        /// Cache for Sids according to the specific domain
        /// </summary>
        Dictionary<Domain, HashSet<SecurityIdentifier>> m_sidsInDomains = new Dictionary<Domain, HashSet<SecurityIdentifier>>();

        /// <summary>
        /// Cache for sidshistory search
        /// </summary>
        HashSet<SecurityIdentifier> m_sidsInSidHistory = new HashSet<SecurityIdentifier>();

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="session">Session information</param>
        /// <param name="propertiesToLoad">Propertyload names</param>
        public SidsResolve(Session session, string[] propertiesToLoad)
        {
            m_session = session;
            if (propertiesToLoad != null)
            {
                m_propertiesToLoad.AddRange(propertiesToLoad);
            }
        }

        /// <summary>
        /// constructor with count default
        /// </summary>
        /// <param name="session">Session information</param>
        /// <param name="propertiesToLoad">Propertyload names</param>
        /// <param name="count">Maxsize for cached sids</param>
        public SidsResolve(Session session, string[] propertiesToLoad, int count)
            : this(session, propertiesToLoad)
        {
            m_count = count;
        }

        /// <summary>
        /// Check whether we have results for search
        /// <remarks>Result can have some existing sids,also we have flushed</remarks>
        /// </summary>
        public bool HasResults
        {
            get
            {
                bool result = false;
                // A single domain set at or above the batch size is enough to start a search;
                // other domains below it wait.
                foreach (HashSet<SecurityIdentifier> sids in m_sidsInDomains.Values)
                {
                    //If the SID count reached the default size, we start to search them
                    if (sids.Count >= m_count)
                    {
                        result = true;
                        break;
                    }
                }

                if (!result)
                {
                    //Also, if the cache of sidhistory reaches the default size
                    if (m_sidsInSidHistory.Count >= m_count)
                    {
                        //Start Search
                        result = true;
                    }
                }

                // After Flush this stays true for the life of the instance, so every later
                // CollectResults drains all caches regardless of size.
                return (result || m_isFlushed);
            }
        }

        /// <summary>
        /// Add Sid to the cache list
        /// </summary>
        /// <param name="sids">Array for sids</param>
        public void AddSid(params SecurityIdentifier[] sids)
        {
            foreach (SecurityIdentifier sid in sids)
            {
                Domain domain;
                try
                {
                    // A SID whose domain cannot be determined (null) goes straight to the SID
                    // history queue, skipping the per-domain search.
                    domain = m_session.GetDomain(sid);
                    if (domain != null)
                    {
                        //Need to find the specific forest. 
                        HashSet<SecurityIdentifier> sidsInDomain;
                        // Domain is the dictionary key, so SIDs group per domain by whatever
                        // equality Domain defines; a duplicate SID is absorbed by the HashSet.
                        if (m_sidsInDomains.TryGetValue(domain, out sidsInDomain))
                        {
                            sidsInDomain.Add(sid);
                        }
                        else
                        {
                            m_sidsInDomains.Add(domain, new HashSet<SecurityIdentifier>() { sid });
                        }
                    }
                    else
                    {
                        m_sidsInSidHistory.Add(sid);
                    }
                }
                catch (COMException e)
                {
                    // A COMException only skips this SID; the rest of the batch is still added.
                    var message = String.Format("Failed to get domain according sid: {0}", sid);
                    Trace.Warning(message, e);
                    continue;
                }
            }
        }

        /// <summary>
        /// Flush the cache information
        /// </summary>
        public void Flush()
        {
            m_isFlushed = true;
        }

        /// <summary>
        /// Start to search the sids information
        /// </summary>
        /// <returns>Search results</returns>
        public List<SidsResolveResult> CollectResults()
        {
            List<SidsResolveResult> results = new List<SidsResolveResult>();
            //Check whether start search now.
            if (HasResults)
            {
                //Do real search
                if (m_isFlushed)
                {
                    // Flush mode drains every queued SID down to batches of one remaining; default
                    // mode searches only full batches of m_count.
                    results = CollectResultFlush();
                }
                else
                {
                    results = CollectResultFromDefaultCount();
                }

                //Assemblethe results.
                Dictionary<Domain, HashSet<SecurityIdentifier>> sidsInDomain = new Dictionary<Domain, HashSet<SecurityIdentifier>>(m_sidsInDomains);
                foreach (KeyValuePair<Domain, HashSet<SecurityIdentifier>> item in sidsInDomain)
                {
                    // Domains emptied by the search are dropped so they no longer count toward
                    // HasResults.
                    if (item.Value == null || item.Value.Count == 0)
                    {
                        m_sidsInDomains.Remove(item.Key);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Used to get the defulat count for sids.
        /// </summary>
        /// <param name="totalSids">Total sids</param>
        /// <returns>Sid collection after removing the last sids</returns>
        HashSet<SecurityIdentifier> GetDefaultCount(HashSet<SecurityIdentifier> totalSids)
        {
            HashSet<SecurityIdentifier> sids = new HashSet<SecurityIdentifier>();
            //Find the default count for search
            if (totalSids.Count >= m_count)
            {
                // Counter starts at 1, so exactly m_count SIDs are taken: with m_count 500 and
                // 1200 queued, the first call returns 500 and leaves 700.
                int i = 1;
                // HashSet order is unspecified, so which SIDs land in a batch is arbitrary.
                foreach (SecurityIdentifier sid in totalSids)
                {
                    //Default count reaches
                    if (i > m_count)
                    {
                        break;
                    }
                    sids.Add(sid);
                    ++i;
                }
            }
            else
            {
                sids = new HashSet<SecurityIdentifier>(totalSids);
            }

            //Remove searched sids
            foreach (var sid in sids)
            {
                totalSids.Remove(sid);
            }

            return sids;
        }

        /// <summary>
        /// Start to search according to the default cache size.
        /// </summary>
        /// <returns>Return search results</returns>
        List<SidsResolveResult> CollectResultFromDefaultCount()
        {
            List<SidsResolveResult> results = new List<SidsResolveResult>();
            foreach (KeyValuePair<Domain,HashSet<SecurityIdentifier>> searchSet in m_sidsInDomains)
            {
                HashSet<SecurityIdentifier> searchSids = searchSet.Value;
                HashSet<SecurityIdentifier> subSids = new HashSet<SecurityIdentifier>();

                //Find the default count for search
                if (searchSids.Count >= m_count)
                {
                    do
                    {
                        DirectorySearcherEx ds = null;
                        List<ISearchFilter> sfList = new List<ISearchFilter>();
                        subSids = GetDefaultCount(searchSids);
                        //Do the real search
                        ds = new DirectorySearcherEx(m_session, searchSet.Key);
                        ds.SearchScope = SearchScope.Subtree;
                        if (m_propertiesToLoad != null)
                        {
                            ds.PropertiesToLoad.AddRange(m_propertiesToLoad.ToArray());
                        }
                        // objectSid is always loaded because each hit is mapped back to its SID
                        // through it.
                        if (!m_propertiesToLoad.Contains("objectSid"))
                        {
                            ds.PropertiesToLoad.Add("objectSid");
                        }

                        foreach (SecurityIdentifier sid in subSids)
                        {
                            var bytes = new byte[sid.BinaryLength];
                            sid.GetBinaryForm(bytes, 0);
                            sfList.Add(SearchFilter.EqualityMatch("objectSid", bytes));
                        }
                        // One OR filter of equality matches per batch, so one directory round trip
                        // covers up to m_count SIDs.
                        ds.SearchFilter = SearchFilter.Or(sfList.ToArray());

                        try
                        {
                            //We only need to compare the objectSid
                            using (SearchResultCollection result = ds.FindAll())
                            {
                                foreach (SearchResult sr in result)
                                {
                                    SidsResolveResult src = new SidsResolveResult();
                                    ResultPropertyValueCollection propValue = DirectoryEntryEx.GetProperties(sr, "objectSid");
                                    // If a hit carries no objectSid the result's Sid is null and
                                    // no queued SID is removed, so that SID is also retried
                                    // through SID history.
                                    SecurityIdentifier sid = (propValue != null && propValue.Count > 0) ? new SecurityIdentifier((Byte[])propValue[0], 0) : null;
                                    src.Sid = sid;
                                    src.Result = sr;
                                    //We found, so it is another situation
                                    src.ResultType = ResultType.Success;
                                    results.Add(src);
                                    // Whatever remains in subSids after this loop was not matched
                                    // in its domain.
                                    subSids.Remove(sid);
                                }
                            }

                            //Check whether we cannot find it, or it should be found.
                            if (subSids.Count > 0)
                            {
                                foreach (SecurityIdentifier sid in subSids)
                                {
                                    //Put it into sidhistory cache queue.
                                    m_sidsInSidHistory.Add(sid);
                                }
                            }
                        }
                        //Will thrown this exception when failing to search
                        catch (COMException e)
                        {
                            // On search failure every SID of the batch is reported as an error and
                            // not retried through SID history.
                            foreach (SecurityIdentifier sid in subSids)
                            {
                                SidsResolveResult src = new SidsResolveResult();
                                src.Sid = sid;
                                src.Message = e.Message;
                                src.ResultType = ResultType.Error;
                                results.Add(src);
                            }
                        }
                    }
                    while (searchSids.Count >= m_count);
                }
            }


            //May be just enough to search, or not enough at all, we also need to cache the mirged one (sidhistory)
            if (m_sidsInSidHistory.Count >= m_count)
            {
                //It has something to search, right?
                List<SidsResolveResult> tmpResults = CollectResultFromSidHistory(m_count);
                if (tmpResults.Count > 0)
                {
                    results.AddRange(tmpResults);
                }
            }

            return results;
        }

        /// <summary>
        /// Do flush to collect results
        /// <remarks>Almost the same logic as default search , but only diff in search numbers</remarks>
        /// </summary>
        /// <returns>Search results</returns>
        List<SidsResolveResult> CollectResultFlush()
        {
            List<SidsResolveResult> results = new List<SidsResolveResult>();

            HashSet<SecurityIdentifier> subSids = new HashSet<SecurityIdentifier>();

            foreach (KeyValuePair<Domain, HashSet<SecurityIdentifier>> searchSet in m_sidsInDomains)
            {
                HashSet<SecurityIdentifier> searchSids = searchSet.Value;

                //Search all the sids here, so start very early
                //Find the default count for search
                do
                {
                    DirectorySearcherEx ds = null;
                    List<ISearchFilter> sfList = new List<ISearchFilter>();
                    subSids = GetDefaultCount(searchSids);
                    //Do the real search
                    ds = new DirectorySearcherEx(m_session, searchSet.Key);
                    ds.SearchScope = SearchScope.Subtree;
                    if (m_propertiesToLoad != null)
                    {
                        ds.PropertiesToLoad.AddRange(m_propertiesToLoad.ToArray());
                    }
                    if (!m_propertiesToLoad.Contains("objectSid"))
                    {
                        ds.PropertiesToLoad.Add("objectSid");
                    }

                    foreach (SecurityIdentifier sid in subSids)
                    {
                        var bytes = new byte[sid.BinaryLength];
                        sid.GetBinaryForm(bytes, 0);
                        sfList.Add(SearchFilter.EqualityMatch("objectSid", bytes));
                    }
                    // An empty batch yields an OR filter with no terms; how SearchFilter handles
                    // that is up to it.
                    ds.SearchFilter = SearchFilter.Or(sfList.ToArray());

                    try
                    {
                        //We only need to compare the objectSid
                        using (SearchResultCollection result = ds.FindAll())
                        {
                            foreach (SearchResult sr in result)
                            {
                                SidsResolveResult src = new SidsResolveResult();
                                ResultPropertyValueCollection propValue = DirectoryEntryEx.GetProperties(sr, "objectSid");
                                SecurityIdentifier sid = (propValue != null && propValue.Count > 0) ? new SecurityIdentifier((Byte[])propValue[0], 0) : null;
                                src.Sid = sid;
                                src.Result = sr;
                                //We found, so it is another situation
                                src.ResultType = ResultType.Success;
                                results.Add(src);
                                subSids.Remove(sid);
                            }
                        }

                        //Check whether we cannot find it, or it should be found.
                        if (subSids.Count > 0)
                        {
                            foreach (SecurityIdentifier sid in subSids)
                            {
                                //Put it into sidhistory cache queue.
                                m_sidsInSidHistory.Add(sid);
                            }
                        }
                    }
                    //Will thrown this exception when failing to search
                    catch (COMException e)
                    {
                        foreach (SecurityIdentifier sid in subSids)
                        {
                            SidsResolveResult result = new SidsResolveResult();
                            result.Sid = sid;
                            result.ResultType = ResultType.Error;
                            result.Message = e.Message;
                            results.Add(result);
                        }
                    }
                }
                while (searchSids.Count >= FLUSH_NUM);
            }

            //May be just enough to search, or not enough at all, we also need to cache the mirged one (sidhistory)
            if (m_sidsInSidHistory.Count >= FLUSH_NUM)
            {
                //It has something to search, right?
                List<SidsResolveResult> tmpResults = CollectResultFromSidHistory(FLUSH_NUM);
                if (tmpResults.Count > 0)
                {
                    results.AddRange(tmpResults);
                }
            }

            return results;
        }

        /// <summary>
        /// Serch the results from sidhistory cache queue
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        List<SidsResolveResult> CollectResultFromSidHistory(int count)
        {
            List<SidsResolveResult> results = new List<SidsResolveResult>();

            do
            {
                DirectorySearcherEx ds = null;
                List<ISearchFilter> sfList = new List<ISearchFilter>();
                HashSet<SecurityIdentifier> searchSids = GetDefaultCount(m_sidsInSidHistory);
                // History is searched across the default domain controller's forest, not per
                // domain, since the owning domain is unknown.
                ds = new DirectorySearcherEx(m_session,m_session.DefaultDomainController.Forest);
                if (m_propertiesToLoad != null)
                {
                    ds.PropertiesToLoad.AddRange(m_propertiesToLoad.ToArray());
                }

                foreach (SecurityIdentifier sid in searchSids)
                {
                    var bytes = new byte[sid.BinaryLength];
                    sid.GetBinaryForm(bytes, 0);
                    sfList.Add(SearchFilter.EqualityMatch("sIDHistory", bytes));
                }
                if (!m_propertiesToLoad.Contains("sIDHistory"))
                {
                    ds.PropertiesToLoad.Add("sIDHistory");
                }

                ds.SearchFilter = SearchFilter.Or(sfList.ToArray());

                try
                {
                    //Search the sidhistory results
                    using (SearchResultCollection result = ds.FindAll())
                    {
                        foreach (SearchResult sr in result)
                        {
                            ResultPropertyValueCollection propValue = DirectoryEntryEx.GetProperties(sr, "sIDHistory");
                            // An object can carry several history SIDs; each matching queued one
                            // is reported in its own result object.
                            foreach (var item in propValue)
                            {
                                if (searchSids.Contains(new SecurityIdentifier((Byte[])item, 0)))
                                {
                                    SidsResolveResult src = new SidsResolveResult();
                                    SecurityIdentifier sid = new SecurityIdentifier((Byte[])item, 0);
                                    //Assemble the results
                                    src.Sid = sid;
                                    src.Result = sr;
                                    //We found, so found
                                    src.ResultType = ResultType.Success;
                                    results.Add(src);
                                    searchSids.Remove(sid);
                                }
                            }
                        }
                    }

                    //Check whether we cannot find it, or it should be found.
                    if (searchSids.Count > 0)
                    {
                        foreach (SecurityIdentifier sid in searchSids)
                        {
                            SidsResolveResult src = new SidsResolveResult();
                            src.Sid = sid;
                            //Cannot find in sid history
                            src.ResultType = ResultType.NotFound;
                            src.Message = String.Format("Cannot found search result according to the sid: {0}", sid.ToString());
                            results.Add(src);
                        }
                    }
                }
                //Will thrown this exception when failing to search
                catch (COMException e)
                {
                    // A failed history search reports the whole batch as errors; those SIDs are
                    // already removed from the queue and are not retried.
                    foreach (SecurityIdentifier sid in searchSids)
                    {
                        SidsResolveResult result = new SidsResolveResult();
                        result.Sid = sid;
                        result.ResultType = ResultType.Error;
                        result.Message = e.Message;
                        results.Add(result);
                    }
                }
            }
            //Use the while to search the remaining sids in case that the remaining sids count large than default count.
            while (m_sidsInSidHistory.Count >= count);

            return results;
        }
    }

    /// <summary>
    /// Search results for sids
    /// </summary>
    public class SidsResolveResult
    {
        /// <summary>
        /// Result type, indicates the status
        /// </summary>
        public ResultType ResultType
        {
            get;
            set;
        }

        /// <summary>
        /// Sid information
        /// </summary>
        public SecurityIdentifier Sid
        {
            get;
            set;
        }

        /// <summary>
        /// Searchresult information
        /// </summary>
        public SearchResult Result
        {
            get;
            set;
        }

        /// <summary>
        /// Error message when thrown search exception
        /// </summary>
        public string Message
        {
            get;
            set;
        }
    }
}
