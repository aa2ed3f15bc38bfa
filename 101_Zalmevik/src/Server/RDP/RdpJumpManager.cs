/*
 * Fetches the RDP jump session description for a token through a cloud RPC on IPVToCloud; desc
 * stays null unless the callback assigns it.
 */
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.RDP
{
    public class RdpJumpManager : IRdpJumpManager
    {
        public JumpSessionDescription GetSession(string token)
        {
            JumpSessionDescription desc = null;
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
            {
                desc = channel.GetRdpDescFromToken(token);
            });
            return desc;
        }
    }
}
