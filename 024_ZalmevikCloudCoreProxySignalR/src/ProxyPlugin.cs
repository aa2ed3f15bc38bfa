/*
 * Service hooks for the SignalR proxy: stopping or shutting down drops both hub connections with
 * auto-reconnect turned off, and the other hooks do nothing.
 */
using Zalmevik.Dravonex.ServiceModel.Service;
using System;
namespace Zalmevik.Cloud.Core.ProxySignalR
{
    public class ProxyPlugin : ICfw2Service
    {
        public void Start(string[] args)
        {
        }

        public void Stop()
        {
            // Passes false so a close during shutdown does not queue a reconnect.
            HubManager.Disconnect(false);
        }

        public void Shutdown()
        {
            Stop();
        }

        public void Continue()
        {
        }

        public void Pause()
        {
        }

        public bool PowerEvent(Zalmevik.Dravonex.ServiceModel.Service.PowerChangeEvent powerEvent)
        {
            // Always reports the power event as accepted.
            return true;
        }

        public void SessionChange(SessionChangeEvent changeEvent, int sessionId)
        {
        }

        public void WebEvent(WebEvent eventType, object sender, EventArgs args)
        {
        }
    }
}
