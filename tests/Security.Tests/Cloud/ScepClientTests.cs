using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.Mobile.Interfaces;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud asks the connector's ScepClient for a SCEP server's capabilities; the SCEP
    /// server is an HttpListener on loopback answering GetCACaps.
    /// </summary>
    public class ScepClientTests
    {
        [Fact]
        public void CloudReadsTheCapabilitiesOfAScepServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/certsrv/mscep/";

            using (var scep = new HttpListener())
            {
                scep.Prefixes.Add(prefix);
                scep.Start();
                string query = null;
                var server = Task.Run(() =>
                {
                    var ctx = scep.GetContext();
                    query = ctx.Request.Url.Query;
                    var body = Encoding.ASCII.GetBytes("POSTPKIOperation\nSHA-256\nAES\n");
                    ctx.Response.ContentType = "text/plain";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });

                var reply = ConnectorRpcTests.Call(typeof(IScepClient).FullName, "DownloadCapabilities", ConnectorRpcTests.FromCloud(), prefix);
                server.Wait(5000);

                Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
                var result = reply["Result"].ToObject<ScepCapabilitiesResponse>();
                Assert.Equal(ScepClientErrorState.Success, result.ErrorState);
                Assert.Equal(new[] { "POSTPKIOperation", "SHA-256", "AES" }, result.Capabilities);
                Assert.Contains("operation=GetCACaps", query);
            }
        }

        [Fact]
        public void AnUnreachableScepServerIsATransportError()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var reply = ConnectorRpcTests.Call(typeof(IScepClient).FullName, "DownloadCapabilities", ConnectorRpcTests.FromCloud(), "http://127.0.0.1:" + port + "/certsrv/mscep/");

            var result = reply["Result"].ToObject<ScepCapabilitiesResponse>();
            Assert.Equal(ScepClientErrorState.TransportError, result.ErrorState);
            Assert.NotNull(result.ErrorMessage);
        }
    }
}
