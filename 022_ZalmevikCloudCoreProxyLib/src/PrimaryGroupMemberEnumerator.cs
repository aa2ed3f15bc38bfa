/*
 * Enumerates the distinguished names of directory objects whose primary group is a given group. It
 * does this by lazily running ADHelper.FindMemberDnsByPrimaryGroupId against the group's server
 * and domain and reading each result's distinguishedName.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class PrimaryGroupMemberEnumerator : IEnumerator<string>
    {
        private static readonly ILog s_logger = LogManager.GetLogger("PrimaryGroupMemberEnumerator");

        private string m_server;
        private string m_domainDn;
        private string m_primaryGroupId;

        IEnumerator<SearchResult> Enumerator;

        /// <summary>
        /// Derives the search inputs from the group entry: the server from its LDAP path, the
        /// domain DN from its distinguishedName, and the primary group id from its objectSid; a
        /// missing attribute leaves the matching field null.
        /// </summary>
        public PrimaryGroupMemberEnumerator(DirectoryEntry group)
        {
            m_server = ADHelper.GetServerFromLdapPath(group.Path);

            var groupDn = group.Properties.Contains("distinguishedName") ? (string)group.Properties["distinguishedName"][0] : null;
            m_domainDn = groupDn == null ? null : ADHelperUtil.DomainDnFromObjectDn(groupDn);

            if (group.Properties.Contains("objectSid"))
            {
                var sidString = ADHelperUtil.SidBytesToSidString((byte[]) group.Properties["objectSid"][0]);
                m_primaryGroupId = ADHelperUtil.GetRidFromSid(sidString);
            }

            s_logger.DebugFormat("PrimaryGroupMemberEnumerator: groupDn={0}, m_primaryGroupId={1}, m_server={2}", groupDn, m_primaryGroupId, m_server);
        }

        /// <summary>
        /// The search runs on the first call, not in the constructor; after Dispose, a further call
        /// would run it again.
        /// </summary>
        public bool MoveNext()
        {
            if (Enumerator == null)
            {
                IEnumerable<SearchResult> memberDNs = ADHelper.FindMemberDnsByPrimaryGroupId(m_server, m_domainDn, m_primaryGroupId, null);
                Enumerator = memberDNs.GetEnumerator();
            }

            return Enumerator.MoveNext();
        }

        /// <summary>
        /// Valid only after MoveNext has returned true; before the first MoveNext the inner
        /// enumerator is null.
        /// </summary>
        public string Current
        {
            get { return Enumerator.Current.Properties["distinguishedName"][0] as string; }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public void Reset()
        {
            throw new NotImplementedException("PrimaryGroupMemberEnumerator. Reset not supported");
        }

        /// <summary>
        /// Disposes the search-results enumerator and nulls it, so repeated Dispose calls do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (Enumerator != null)
            {
                Enumerator.Dispose();
                Enumerator = null;
            }
        }
    }
}
