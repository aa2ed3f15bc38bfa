using System.Collections.Generic;
using Newtonsoft.Json;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Rpc;

namespace Zalmevik.Cloud.Core.ADProxy
{
    /// <summary>
    /// The on-premises event sink (072 InternalClient calls it over the OnPremRpc host): the
    /// connector hands the events on to the cloud, which writes them to the customer's log pipe.
    /// </summary>
    public class InternalService : ProxyBaseRpcController, IInternalService, IPingable
    {
        bool IPingable.Ping()
        {
            return true;
        }

        /// <summary>
        /// As the other on-premises services: only anonymous calls are rejected.
        /// </summary>
        public override void Authorize(RpcContext context)
        {
            if (string.IsNullOrEmpty(context.Username))
            {
                throw new RpcClientCredentialValidationException();
            }
        }

        public void WriteEvent(IDictionary<string, object> ev)
        {
            Forward(JsonConvert.SerializeObject(ev));
        }

        /// <summary>
        /// The batch goes to the cloud as one array of event nodes.
        /// </summary>
        public void WriteEvents(IEnumerable<IDictionary<string, object>> events)
        {
            Forward(JsonConvert.SerializeObject(events));
        }

        private void Forward(string jsonEvent)
        {
            Logger.Debug("Forwarding event(s) to the cloud");
            ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => channel.ForwardedWriteEvent(jsonEvent));
        }
    }
}
