using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.DirectoryServices.Protocols;


namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Enumerating this object yields the same entities as ResultPage.
    /// </summary>
    public interface ILDAPPagedSearchResultInternal : IEnumerable<ILDAPSerializedDirectoryServiceEntity>
    {
        /// <summary>
        /// Pass this handle to PagedEntityQueryNextPage to get the next page.
        /// </summary>
        LDAPPagedSearchHandle Handle
        {
            get;
        }

        /// <summary>
        /// This holds the entities of the current page only.
        /// </summary>
        IEnumerable<ILDAPSerializedDirectoryServiceEntity> ResultPage
        {
            get;
        }

        //Those are in lieu of LDAPDirectoryServicePagedSearchResult's members.
        string DirectoryServiceUuid
        {
            // This is the directory service that the results come from.
            get;
        }
        /// <summary>
        /// Indicates whether this has reached the Final (= last) page.
        /// </summary>
        bool Final
        {
            // When true, no further page requests are needed.
            get;
        }
    }
}
