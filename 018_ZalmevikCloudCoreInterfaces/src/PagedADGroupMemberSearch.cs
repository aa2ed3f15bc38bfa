using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Request for one page of a group's members; the result type derives from it, so the request
    /// fields come back with the page.
    /// </summary>
    [Serializable]
    public class PagedADGroupMemberSearch
    {
        /// <summary>
        /// Search ID
        /// </summary>
        public string SearchId { get; set; }

        /// <summary>
        /// Page size
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Whether or not the search continues
        /// </summary>
        public bool Continues { get; set; }

        /// <summary>
        /// Group GUID
        /// </summary>
        public string GroupGuid { get; set; }

        /// <summary>
        /// Group DN
        /// </summary>
        public string GroupDn { get; set; }

        /// <summary>
        /// Connector that runs the member search.
        /// </summary>
        public string ProxyId { get; set; }
    }

    /// <summary>
    /// Echoes the request, with the member DNs of this page or an error code and details.
    /// </summary>
    [Serializable]
    public class PagedADGroupMemberSearchResult : PagedADGroupMemberSearch
    {
        /// <summary>
        /// Error code
        /// </summary>
        public PagedADGroupMemberSearchErrorCode ErrorCode;

        /// <summary>
        /// error details for return to client
        /// regardless of report or not as there are exceptions not takend care of 
        /// by current catching blocks
        /// </summary>
        public string ErrorDetails;

        /// <summary>
        /// result load
        /// </summary>
        public List<string> MemberDns;
    }
}
