using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Contract for a manager hosted by the service: it is started and stopped, reports whether it
    /// is enabled, and lists the features and RPC interfaces it publishes.
    /// </summary>
    public interface IServiceManager
    {
        /// <summary>Name of the manager</summary>
        string Name { get; }

        /// <summary>Method to call when starting the manager</summary>
        void Start();

        /// <summary>Method to call when stopped the manager</summary>
        void Stop();

        /// <summary>Indicates if this service should be enabled, presumably by looking at LocalConfig &amp; RunSettings</summary>
        bool IsEnabled { get; }

        /// <summary>Gets the list of features provided by this manager</summary>
        ICollection<string> GetFeatures();

        /// <summary>Gets the names of the RPC interfaces this service publishes.</summary>
        ICollection<string> RpcInterfaces { get; }
    }

}
