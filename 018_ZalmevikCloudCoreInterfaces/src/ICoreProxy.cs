using System.Collections.Generic;
using System.ServiceModel;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// CoreProxy interface
    /// </summary>
    public interface ICoreProxy
    {
        /// <summary>
        /// The Proxy shutsdown if there is no activity
        /// </summary>
        void Exit();

        /// <summary>
        /// Configures the dependent IadProxy
        /// </summary>
        /// <param name="connectorConfiguratorType">String giving the type of connector needing to be configured.</param>
        /// <param name="configData">List of dynamic objects giving the config data pairs. The types must be Bools, Ints and Strings for now. Others may be supported later.</param>
        void Config(string connectorConfiguratorType, DataEntity configData);

        /// <summary>
        /// Inform the proxy of new setting
        /// </summary>
        /// <param name="settings"></param>
        void UpdateSettings(DataEntity settings);

        /// <summary>
        /// Starts the service name requested
        /// </summary>
        /// <param name="serviceName"></param>
        void StartService(string serviceName);

        /// <summary>
        /// Stops the service name requested
        /// </summary>
        /// <param name="serviceName"></param>
        void StopService(string serviceName);

        /// <summary>
        /// Gets the allowed proxy rpc interfaces
        /// </summary>
        /// <returns></returns>
        ICollection<string> GetRpcInterfaces();

        /// <summary>
        /// Gets the enabled features for the proxy.
        /// </summary>
        /// <returns></returns>
        ICollection<string> GetFeatures();
    }
}
