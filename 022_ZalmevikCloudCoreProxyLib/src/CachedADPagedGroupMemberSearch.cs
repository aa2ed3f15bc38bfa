/*
 * Pages through the members of one Active Directory group and keeps its place between calls, so it
 * can sit in a keyed object cache under SearchId and serve successive NextPage requests. The group
 * object and a member enumerator are opened lazily on the first page. Explicit members come first,
 * then those yielded by PrimaryGroupMemberEnumerator. Dispose or Invalidate releases both and
 * makes every later page empty.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Zalmevik.Dravonex.Core;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class CachedADPagedGroupMemberSearch : PagedADGroupMemberSearch, IKeyedObjectCacheEntry, IDisposable
    {
        private static readonly ILog s_logger = LogManager.GetLogger("CachedPagedGroupMemberSearch");
        private DirectoryEntry m_group;
        private IEnumerator<string> Enumerator;
        private bool disposed;
        private TimeSpan m_ttl;

        public CachedADPagedGroupMemberSearch(PagedADGroupMemberSearch args)
        {
            Timestamp = DateTime.Now;
            // 15 is the default passed to Settings.GetInt; the value is read once, when the search
            // is created.
            var ttlInMinutes = Settings.GetInt("CachedADPagedSearchTtlInMinutes", 15);
            m_ttl = TimeSpan.FromMinutes(ttlInMinutes);

            // A supplied SearchId is kept; a null or empty one is replaced by a new GUID string.
            if (string.IsNullOrEmpty(args.SearchId))
            {
                SearchId = Guid.NewGuid().ToString();
            }
            else
            {
                SearchId = args.SearchId;
            }

            GroupGuid = args.GroupGuid;
            GroupDn = args.GroupDn;
            PageSize = args.PageSize;

            s_logger.DebugFormat("Created CachedADPagedGroupMemberSearch: GroupGuid={0}, GroupDn={1}, PageSize={2}, SearchId={3}({4}), ttl={5}",
                GroupGuid,
                GroupDn,
                PageSize,
                SearchId,
                string.IsNullOrEmpty(args.SearchId) ? "new" : "existing",
                ttlInMinutes);
        }


        /// <summary>
        /// Moves through two enumerators in turn. When the explicit-member one runs out, it is
        /// disposed and replaced by the primary-group one, which is advanced at once so the switch
        /// does not produce an empty step. When that one runs out too, the type check fails and
        /// false is returned.
        /// </summary>
        private bool MoveNext() 
        {
            // After Dispose, including the one in NextPage's error path, the search reports no
            // more members.
            if (disposed)
            {
                return false;
            }

            if (m_group == null)
            {
                m_group = ADHelper.GetObjectByDN(GroupDn);
                s_logger.DebugFormat("m_group.Path={0}", m_group.Path);
            }

            if (Enumerator == null)
            {
                Enumerator = new ExplicitGroupMemberEnumerator(m_group);
            }

            bool more = Enumerator.MoveNext();
            if (!more)
            {
                var multiValueMemberEnumerator = Enumerator as ExplicitGroupMemberEnumerator;
                if (multiValueMemberEnumerator != null)
                {
                    multiValueMemberEnumerator.Dispose();
                    Enumerator = new PrimaryGroupMemberEnumerator(m_group);
                    more = Enumerator.MoveNext();
                }
                
            }
            return more;
        }

        public string Current => Enumerator.Current;

        public PagedADGroupMemberSearchResult NextPage()
        {
            try
            {
                var continues = true;
                var page = new List<string>();
                // Continues stays true whenever the page fills. For example, 5 members with
                // PageSize 2 give pages of 2, 2 and 1 with Continues true, true, false. 4 members
                // give 2, 2 and then an empty page with false. A PageSize of zero or less returns
                // an empty page with Continues true.
                while (page.Count < PageSize)
                {
                    if (!MoveNext())
                    {
                        continues = false;
                        break;
                    }

                    page.Add(Current);
                }

                return new PagedADGroupMemberSearchResult
                {
                    SearchId = SearchId,
                    PageSize = PageSize,
                    Continues = continues,
                    GroupGuid = GroupGuid,
                    GroupDn = GroupDn,
                    MemberDns = page
                };
            }
            catch (Exception e)
            {
                // Releases the directory objects at once. Later calls then get empty pages with
                // Continues false and no error code.
                Dispose();
                s_logger.WarnFormat("Exception caught in CachedADPagedGroupMemberSearch.NextPage: {0}", e);
                return new PagedADGroupMemberSearchResult
                {
                    SearchId = SearchId,
                    PageSize = PageSize,
                    Continues = false,
                    GroupGuid = GroupGuid,
                    GroupDn = GroupDn,
                    ErrorCode = PagedADGroupMemberSearchErrorCode.GenericError,
                    ErrorDetails = e.Message,
                    MemberDns = new List<string>()
                };
            }
        }

        public void Dispose()
        {
            if (Enumerator != null)
            {
                Enumerator.Dispose();
                Enumerator = null;
            }

            if (m_group != null)
            {
                m_group.Dispose();
                m_group = null;
            }

            // Both fields are nulled first, so a second Dispose only sets the flag again.
            disposed = true;
        }

        public void Invalidate()
        {
            s_logger.DebugFormat("Destroying paged group member search enumerator for: {0}", SearchId);
            this.Dispose();
        }

        public TimeSpan TimeToLive
        {
            get { return m_ttl; }
        }

        public DateTime Timestamp { get; set; }
    }

}
