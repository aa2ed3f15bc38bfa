/*
 * Holds one page of LDAP search entries plus a flag, as returned by SearchPaged and GetNextPage.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;

namespace Zalmevik.Cloud.Core.ProxyLDAP
{
    class PagedSearchResponse
    {
        public IEnumerable<SearchResultEntry> Response { get; set; }
        public bool Final { get; set; }
    }
}
