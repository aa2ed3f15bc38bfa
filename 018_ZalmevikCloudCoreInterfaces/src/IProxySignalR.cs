/*
 * Contract with one method that hands SignalR settings to the proxy.
 */
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IProxySignalR
    {
        void SetProxySignalRSettings(ProxySignalRSettings settings);
    }
}
