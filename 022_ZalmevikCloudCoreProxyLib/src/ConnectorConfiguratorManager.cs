using System;
using System.Linq;
using log4net;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Hands a configuration the cloud sent (ICoreProxy.Config) to the loaded feature that
    /// configures itself under that type name (IConnectorConfigurator.GetConnectorConfiguratorTypeName).
    /// </summary>
    public static class ConnectorConfiguratorManager
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ConnectorConfiguratorManager");

        public static void Dispatch(string connectorConfiguratorType, DataEntity configData)
        {
            var configurators = new PluginFactory<IConnectorConfigurator>().Instances
                .Where(c => string.Equals(c.GetConnectorConfiguratorTypeName(), connectorConfiguratorType, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (configurators.Count == 0)
            {
                throw new ArgumentException(string.Format("No connector configurator for type {0}", connectorConfiguratorType));
            }
            foreach (var configurator in configurators)
            {
                s_logger.DebugFormat("Configuring {0} with {1}", configurator.GetType().FullName, connectorConfiguratorType);
                configurator.ConfigConnector(configData);
            }
        }
    }
}
