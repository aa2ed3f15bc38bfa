/*
 * Implements the ICfw2Service lifecycle contract with no behavior. Every start, stop, pause,
 * continue, session, shutdown and web event callback is empty, and PowerEvent always returns true,
 * accepting every power change.
 */
using System;
using Zalmevik.Dravonex.ServiceModel.Service;

namespace Zalmevik.Server.ADEdit
{

    public class Plugin : ICfw2Service
    {
        public Plugin() : base()
        {
        }
        public void Start(string[] args)
        {
        }
        public void Stop()
        {
        }
        public void Continue()
        {
        }
        public void Pause()
        {
        }
        public bool PowerEvent(PowerChangeEvent powerEvent)
        {
            return true;
        }
        public void SessionChange(SessionChangeEvent changeEvent, int sessionId)
        {
        }
        public void Shutdown()
        {
        }
        public void WebEvent(WebEvent eventType, Object sender, EventArgs args)
        {
        }
    }
}
