/*
 * Declares the contract for an object that reports a type name and applies a configuration entity
 * to a connector.
 */
using System.Security.Cryptography.X509Certificates;
using Zalmevik.Garratia.Core;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public interface IConnectorConfigurator
    {
        string GetConnectorConfiguratorTypeName();
        void ConfigConnector(DataEntity configData);
    }
}
