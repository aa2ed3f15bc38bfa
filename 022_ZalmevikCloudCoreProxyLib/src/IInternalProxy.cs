using System.Collections.Generic;
using System.Linq;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// This interface defines all RPC calls to Installation Manager
    /// </summary>
    public interface IInternalProxy : IPingable
    {
        /// <summary>
        /// Retrieves all require cloud info from the database
        /// </summary>
        CloudStatusResult GetCloudStatus();

        /// <summary>
        /// Retrieves all require cloud info from the database, and updates the search engine if the status is different from our webproxy information
        /// </summary>
        CloudStatusResult RefreshCloudStatus();

        /// <summary>
        /// Forces a refresh of the webproxy settings, and updates the search engine if the status is different from the current connector status
        /// </summary>
        AuthorizedActionResult RefreshWebProxySettings();

        /// <summary>
        /// Gets the specific service location for an autoupdater. This can be used for either a cloud based service, or a connector based service
        /// </summary>
        UpdateLocationActionResult GetAutoUpdateLocation(Dictionary<string, string> parameters);
    }

}
