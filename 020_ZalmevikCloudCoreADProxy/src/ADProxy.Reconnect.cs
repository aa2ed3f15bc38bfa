/*
 * Handles a cloud request for a hard reconnect by queuing background work. The work sleeps 60
 * seconds and then calls CloudPipeHostManager.Reconnect, so the call itself returns at once.
 */
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Zalmevik.Dravonex.ServiceModel.Service;
using System.ServiceModel;
using Zalmevik.Dravonex.Core;
using Zalmevik.Garratia.Core;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public partial class ADProxy
    {
        public void ReconnectServiceBus()
        {
            m_logger.DebugFormat("Cloud says reconnect (hard), queuing to do so in 60 seconds");

            Threading.QueueUserWorkItem(() =>
            {
                System.Threading.Thread.Sleep(60 * 1000);
                m_logger.DebugFormat("Cloud said reconnect, so we are doing so now...");
                CloudPipeHostManager.Reconnect();
                m_logger.DebugFormat("Cloud initiated reconnect complete");

            }, "ReconnectServiceBus");
        }
    }
}
