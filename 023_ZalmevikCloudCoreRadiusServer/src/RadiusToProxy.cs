using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.RadiusServer
{
    /// <summary>
    /// The cloud's handle on the connector's RADIUS server: the configuration it sends starts
    /// the one server of this connector, restarts it when its port or workers change, and a
    /// configuration without clients' port leaves it stopped.
    /// </summary>
    public class RadiusToProxy : CloudOnlyRpcController, IRadiusToProxy
    {
        private static readonly Server s_server = new Server();

        public void SetConfig(DataEntity config)
        {
            s_server.SetConfig(config);
        }
    }
}
