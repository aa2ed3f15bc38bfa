/*
 * Exposes the JSON RPC contract over WCF by forwarding each ExecuteJsonMethod call unchanged to
 * the registered endpoint; the two subclasses add no members.
 */
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Zalmevik.Dravonex.Rpc {
    public class HttpWcfHost : IWcfRpc {
        public string ExecuteJsonMethod(string methodName, string callInfo, string args) {
            return RpcHostEndpointRegistrar.Endpoint.ExecuteJsonMethod(methodName, callInfo, args);
        }
    }
    public class HttpCertificateSecuredHost : HttpWcfHost {
    }
    public class HttpCertificateSecuredMessage : HttpWcfHost {
    }

}
