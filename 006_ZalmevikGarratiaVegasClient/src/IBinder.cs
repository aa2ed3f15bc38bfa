using System.Collections.Generic;
using Zalmevik.Garratia.Vegas.Common;

namespace Zalmevik.Garratia.Vegas.Client
{
    /// <summary>
    /// Interface to a class implementing a gateway server monitor for the broker.
    /// This helper interface allows the broker to be bound and unbound from
    /// potential gateway servers with the exact algorithm of selection and 
    /// configuring configurable at module loading time.
    /// </summary>
    public interface IBinder
    {
        /// <summary>
        /// Return a list of servers.  This list order is not guaranteed.
        /// </summary>
        /// <returns>List of gateway service endpoints</returns>
        IList<ServiceEndpoint> GetServers();
    }
}
