/*
 * Exposes a cloud-only RPC endpoint that turns a host name into a list of address strings by
 * passing it to CheckMachineHelper.AddressLookup.
 */
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;
using System.Collections.Generic;

namespace Zalmevik.Server.ProxyGroup
{
    public class ProxyGroupRpcService : CloudOnlyRpcController, IProxyGroupCloudToProxy
    {
        public List<string> AddressLookup(string host)
        {
            return CheckMachineHelper.AddressLookup(host);
        }
    }
}
