/*
 * Read-only identity of one paged LDAP search: the proxy and directory service it runs against, a
 * Guid key for the search, and a Final flag.
 */
using System;
using System.ServiceModel;
using System.DirectoryServices.Protocols;

namespace Zalmevik.Cloud.Core.Interfaces
{
    //
    //internal structures for serialized search results
    public interface ILDAPPagedSearchHandle
    {
        string ProxyUuid
        {
            get;
        }

        Guid SearchKey
        {
            get;
        }

        string DirectoryServiceUuid
        {
            get;
        }

        bool Final
        {
            get;
        }
    }
}
