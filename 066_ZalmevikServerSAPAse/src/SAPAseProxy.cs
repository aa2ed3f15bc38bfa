/*
 * Service lifecycle object for the SAP ASE plugin: it registers itself with a ServiceManager when
 * constructed and tracks only whether it has started. Start marks it started only when the manager
 * reports the plugin enabled, which includes the provider load check; Stop clears the flag
 * unconditionally. The remaining lifecycle and event hooks do nothing, and PowerEvent always
 * returns true.
 */
using System;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;

namespace Zalmevik.Server.SAPAse
{
    public class SAPAseProxy : ICfw2Service
    {
        static private ILog m_logger;
        private bool m_hasStarted;

        static SAPAseProxy()
        {
            m_logger = LogManager.GetLogger("SAPAseProxy");
        }

        public SAPAseProxy()
        {
            ServiceManager.Instance().Add(this);
        }

        public void Start(string[] args)
        {
            if (m_hasStarted)
            {
                m_logger.Error("Skip starting SAPAseProxy. Service already started");
                return;
            }

            // If the manager is disabled, m_hasStarted stays false and nothing is logged, so a
            // later Start call tries again.
            if (ServiceManager.Instance().IsEnabled)
            {
                m_hasStarted = true;
                m_logger.Info("Started SAPAseProxy");
            }
        }

        public void Stop()
        {
            m_hasStarted = false;
            m_logger.Info("Stopped SAPAseProxy");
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

        public void SessionChange(SessionChangeEvent changeEvent, Int32 sessionId)
        {

        }

        public void Shutdown()
        {
        }

        public void WebEvent(WebEvent eventType, object sender, EventArgs args)
        {
            
        }
    } // class SAPAseProxy
} // namespace
