using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Internal proxy.
    /// </summary>
    public class DsInternalProxy : ProxyBaseRpcController, IDsInternalProxy, IPingable
    {
        /// <summary>
        /// Get ProxyVisibilityStatus.
        /// </summary>
        /// <returns>ProxyVisibilityStatusResult.</returns>
        [SilentRpc]
        public ProxyVisibilityStatusResult GetProxyVisibilityStatus()
        {
            // The result code is always Success. The caller learns whether the proxy can be
            // discovered only from ProxyCanBeFound.
            var result = new ProxyVisibilityStatusResult
            {
                Code = ProxyVisibilityStatusResult.ResultCode.Success,
                ProxyCanBeFound = DsService.ProxyCanBeFound
            };

            return result;
        }

        /// <summary>
        /// Get EnvoirnmentInfo.
        /// </summary>
        /// <returns>EnvironmentInfoResult.</returns>
        public EnvironmentInfoResult GetEnvironmentInfo()
        {
            // CurrentEnvironmentInfo is passed through exactly as it stands, so the result may
            // hold whatever state ADTopologyFinder has at the moment of the call.
            var result = new EnvironmentInfoResult
            {
                Code = EnvironmentInfoResult.ResultCode.Success,
                EnvironmentInfo = ADTopologyFinder.CurrentEnvironmentInfo
            };

            return result;
        }

        /// <summary>
        /// This API is used to check status.
        /// </summary>
        /// <returns>Always returns true.</returns>
        public bool Ping()
        {
            return true;
        }

        /// <summary>
        /// Override Authorize method.
        /// </summary>
        /// <param name="context">RpcContext instance.</param>
        public override void Authorize(RpcContext context)
        {
            // A caller with a null or empty user name is turned away before any RPC method runs.
            // This rule applies to every method on this proxy, Ping included.
            if (string.IsNullOrEmpty(context.Username))
            {
                throw new RpcClientCredentialValidationException();
            }
        }
    }
}
