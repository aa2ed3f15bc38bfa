/*
 * Receives SignalR settings over RPC and stores them in the static Config that HubManager reads.
 * It then connects or disconnects the hubs on a work item, depending on SignalRClientEnabled.
 */
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Core;
using System;
using log4net;

namespace Zalmevik.Cloud.Core.ProxySignalR
{
    public static class Config
    {
        public static ProxySignalRSettings SignalRSettings;
    }

    /// <summary>
    /// Names are matched case-insensitively against the SignalRTransport setting; ForeverFrame has
    /// no transport of its own in HubManager.Start.
    /// </summary>
    public enum TransportType
    {
        Auto,
        Websockets,
        ServerSentEvents,
        ForeverFrame,
        LongPolling,
    }

    public class ProxySignalRRpcEndpoint : CloudOnlyRpcController, IProxySignalR
    {
        public void SetProxySignalRSettings(ProxySignalRSettings settings)
        {
            Config.SignalRSettings = settings;
            // Do this on a new thread, since the platform will wait for ever for our return value!
            Threading.QueueUserWorkItem(new Action(() => { HandleSetProxySignalRSettings(); }), "SetProxySignalRSettings");
        }

        /// <summary>
        /// Enabling turns auto-reconnect back on before Connect, since an earlier Disconnect(false)
        /// may have switched it off. Disabling switches it off so closed connections stay closed.
        /// Exceptions are logged rather than thrown, because nothing waits on this work item.
        /// </summary>
        private void HandleSetProxySignalRSettings()
        {
            try
            {
                if (Config.SignalRSettings.SignalRClientEnabled)
                {
                    Logger.Debug("Connecting to SignalR");
                    HubManager.SetAllowAutoReconnectFlag(true);
                    HubManager.Connect();
                    Logger.Debug("Connected to SignalR hubs");
                }
                else
                {
                    Logger.Debug("Disconnecting from SignalR");
                    HubManager.Disconnect(false);
                    Logger.Debug("Disconnected from SignalR hubs");
                }
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("Unable to connect to SignalR: {0}", e);
            }
        }
    }
}
