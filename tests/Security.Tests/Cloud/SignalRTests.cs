using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxySignalR;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud switches the connector's SignalR channel through ProxySignalRRpcEndpoint.
    /// Turning it on opens https://&lt;CoreUrl host&gt;/cert_signalr (the cloud's hubs, port 443), so
    /// only the switch-off is run here.
    /// </summary>
    public class SignalRTests
    {
        [Fact]
        public void CloudSwitchesTheSignalRChannelOff()
        {
            var settings = new ProxySignalRSettings { SignalRClientEnabled = false, SignalRClientHubList = new List<string> { "ProxyHub" }, UseDualHubs = true };

            var reply = ConnectorRpcTests.Call(typeof(IProxySignalR).FullName, "SetProxySignalRSettings", ConnectorRpcTests.FromCloud(), settings);

            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            Assert.False(Config.SignalRSettings.SignalRClientEnabled);
            Assert.Equal(new[] { "ProxyHub" }, Config.SignalRSettings.SignalRClientHubList);
            Assert.True(Config.SignalRSettings.UseDualHubs);
        }
    }
}
