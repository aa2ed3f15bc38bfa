/*
 * Serves internal RPC calls on the proxy. It refuses callers without a username, reports where
 * software updates come from, reports the health of the cloud link and asks the settings to reload
 * the web proxy configuration. A local setting supplies the update location when one is set.
 * Otherwise the cloud service is asked over RPC, and any failure becomes a result code instead of
 * an exception. Status is read from static values kept by the selected RPC transport and by the
 * ping helper, so the status calls do no network work themselves.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel;
using System.ServiceModel;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Rpc;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;
using static Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public class InternalProxy : ProxyBaseRpcController, IInternalProxy, IPingable
    {
        public InternalProxy()
        {
        }
        #region Authorize

        bool IPingable.Ping()
        {
            return true;
        }

        public override void Authorize(RpcContext context)
        {
            // Only the presence of a username is checked, so any non-empty name passes.
            if (string.IsNullOrEmpty(context.Username))
            {
                throw new RpcClientCredentialValidationException();
            }
        }

        #endregion

        #region Auto-Update

        public UpdateLocationActionResult GetAutoUpdateLocation(Dictionary<string, string> parameters)
        {
            // A non-empty local default wins and the cloud is not asked; only an empty one
            // triggers the RPC below.
            string updateLocation = Settings.DefaultAutoUpdateLocation;

            try
            {
                if (string.IsNullOrEmpty(updateLocation))
                {
                    ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
                    {
                        updateLocation = channel.GetSoftwareUpdateLocation(parameters);
                    });
                }

                return new UpdateLocationActionResult()
                {
                    Code = ResultCode.Success,
                    Value = updateLocation
                };
            }
            catch (Exception x)
            {
                // The message names the configured core URL and the full exception. The exception
                // is also mapped to a cloud exception so the caller gets a result code rather than
                // a throw.
                string message = $"Unable to connect to {Settings.CoreUrl} - Exception: {x}";
                m_logger.Error(message);
                CloudServiceException caughtException = CloudExceptionHandler.GetException(x);

                return new UpdateLocationActionResult()
                {
                    Code = CloudRpc.GetResultCodeFromException(caughtException),
                    Message = message
                };
            }
        }

        #endregion

        #region UA -> Status

        [SilentRpc]
        public CloudStatusResult GetCloudStatus()
        {
            return new CloudStatusResult()
            {
                Code = ResultCode.Success,
                LastConnectionTimestamp = Settings.UseRestRPC ? Zalmevik.Dravonex.Rpc.RestClientEndpoint.LastConnectionTimestamp : WcfClient.LastConnectionTimestamp,
                IsConnectionSuccessful = Settings.UseRestRPC ? Zalmevik.Dravonex.Rpc.RestClientEndpoint.LastConnectionSuccessful : WcfClient.LastConnectionSuccessful,
                LastPingTimestamp = ProxyStatusHelper.LastTimestamp,
                IsPingSuccessful = ProxyStatusHelper.IsOverallSuccessful,
                Exception = ProxyStatusHelper.LastException ?? ( Settings.UseRestRPC ? Zalmevik.Dravonex.Rpc.RestClientEndpoint.LastConnectionException : Zalmevik.Dravonex.Rpc.WcfClient.LastConnectionException ),
                Message = ProxyStatusHelper.LastFailureMessage
            };
        }

        public CloudStatusResult RefreshCloudStatus()
        {
            // Returns the same snapshot as GetCloudStatus; nothing is probed again.
            return GetCloudStatus();
        }

        #endregion

        #region WebProxy
        public AuthorizedActionResult RefreshWebProxySettings()
        {
            // The caller's Windows identity is read only for the debug log line.
            string windowsIdentity = System.ServiceModel.ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("RefreshWebProxySettings() by {0}", windowsIdentity);

            Settings.RefreshWebProxySettings(null, null, null);

            return new AuthorizedActionResult() { Code = ResultCode.Success };
        }
        #endregion

        private readonly ILog m_logger = LogManager.GetLogger("InternalProxy");
    }
}
