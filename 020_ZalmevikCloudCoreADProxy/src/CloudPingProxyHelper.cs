/*
 * Asks the cloud to ping this proxy if it is not online. The outcome is recorded in
 * ProxyStatusHelper only when the returned result says pinging is enabled, and the result is
 * passed back to the caller either way.
 */
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using static Zalmevik.Cloud.Core.ADProxy.Properties.Resources;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public static class CloudPingProxyHelper
    {
        public static PingResult PingProxy()
        {
            PingResult pingResult = null;
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel =>
                {
                    pingResult = channel.PingProxyIfNotOnline();
                });
            }
            catch (RemoteProcedureNotFoundException)
            {
                // When the remote procedure is not found, null is returned and no status is
                // reported. Other exceptions propagate.
                return pingResult;
            }

            if (pingResult != null && pingResult.IsPingEnabled)
            {
                if (pingResult.IsOnline)
                {
                    ProxyStatusHelper.ReportSuccess();
                }
                else
                {
                    ProxyStatusHelper.ReportException(Resx.GetString(() => FAILED_CONNECTING_FROM_SERVER));
                }
            }
            return pingResult;
        }
    }
}
