using System.Linq;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// This interface defines all RPC calls to Directory Service
    /// </summary>
    public interface IDsInternalProxy : IPingable
    {
        /// <summary>
        /// Checks if proxy is visible and reachable from Zalmevik Cloud Service
        /// </summary>
        /// <returns>status</returns>
        ProxyVisibilityStatusResult GetProxyVisibilityStatus();

        /// <summary>
        /// Runs diagnosis tests on the connector to identity health issues
        /// </summary>
        /// <returns>test results</returns>
        EnvironmentInfoResult GetEnvironmentInfo();
    }
}
