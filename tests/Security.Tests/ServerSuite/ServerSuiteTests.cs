using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Dravonex.ServiceModel.Hosting;
using Zalmevik.Server.Interface;
using static Security.Tests.Cloud.ConnectorRpcTests;

namespace Security.Tests.ServerSuite
{
    /// <summary>
    /// The server suite plug-ins as 077 ProxyHost loads them, and their RPC services as the
    /// cloud calls them (JSON-RPC through RpcHostEndpointRegistrar.ExecuteJsonMethod).
    /// </summary>
    public class ServerSuiteTests
    {
        /// <summary>
        /// The test assembly may run from a shadow copy, so the repository is found from this file's path.
        /// </summary>
        private static string ServicePluginsFolder([System.Runtime.CompilerServices.CallerFilePath] string sourceFile = null)
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(sourceFile));
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Security.sln")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            return Path.Combine(dir.FullName, "077_ProxyHost", "bin", "Debug", "net48", "ServicePlugins");
        }

        [Fact]
        public void ProxyHost_LoadsTheDatabasePlugins()
        {
            var host = new Cfw2ServiceHost { ServiceName = "adproxy-server-test", AutoConfigureLog4Net = false };
            host.AddPluginDirectory(ServicePluginsFolder());

            host.Start(new[] { "startMode=Direct" }, false);
            try
            {
                Assert.Contains("Zalmevik.Server.SAPAse.SAPAseProxy", host.LoadedPlugins);
                Assert.Contains("Zalmevik.Server.OracleDatabase.OracleDatabaseProxy", host.LoadedPlugins);
            }
            finally
            {
                host.Stop();
            }
        }

        /// <summary>
        /// No SQL Server runs here: a loopback listener that hangs up stands in for the server, so the
        /// check and the rotation get as far as the login and report the failure to the cloud.
        /// </summary>
        [Fact]
        public void SqlServer_CheckAndRotate_ReportTheLoginFailure()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var hangUp = new Thread(() =>
            {
                try
                {
                    while (true)
                        listener.AcceptTcpClient().Close();
                }
                catch (Exception) { }
            }) { IsBackground = true };
            hangUp.Start();
            try
            {
                var check = Call(typeof(ISqlServerCloudToProxy).FullName, "SQLServerCheckUserAccount", FromCloud(), "sa", "old", "127.0.0.1", "", port);
                Assert.True(check["Exception"].Type == JTokenType.Null, check.ToString());
                Assert.False((bool)check["Result"]["Success"], check.ToString());

                var rotate = Call(typeof(ISqlServerCloudToProxy).FullName, "SQLServerChangePassword", FromCloud(), "sa", "old", "new", "127.0.0.1", "", port);
                Assert.True(rotate["Exception"].Type == JTokenType.Null, rotate.ToString());
                Assert.False((bool)rotate["Result"]["Success"], rotate.ToString());
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// The request is forwarded to the local server; Mono's HttpWebResponse has no
        /// IsMutuallyAuthenticated (NotImplementedException), so under Mono the reply stops there.
        /// </summary>
        [Fact]
        public void HttpForward_RequestReachesTheLocalServer()
        {
            string seen = null;
            var port = FreePort();
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            var serve = new Thread(() =>
            {
                var ctx = server.GetContext();
                seen = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath;
                var body = Encoding.UTF8.GetBytes("hello " + seen);
                ctx.Response.ContentType = "text/plain";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }) { IsBackground = true };
            serve.Start();
            try
            {
                var reply = Call(typeof(IHttpForwardCloudToProxy).FullName, "Request", FromCloud(), $"http://127.0.0.1:{port}/page", "GET", new byte[0], "text/plain", new System.Collections.Generic.Dictionary<string, string>());
                serve.Join(5000);
                Assert.Equal("GET /page", seen);
                if (Type.GetType("Mono.Runtime") != null && reply["Exception"].Type != JTokenType.Null)
                {
                    Assert.Contains("IsMutuallyAuthenticated", reply.ToString());
                    return;
                }
                Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
                Assert.Contains("text/plain", (string)reply["Result"]["ContentType"]);
                Assert.Equal("hello GET /page", (string)reply["Result"]["Content"]);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// A datagram goes to a loopback echo peer; its answer comes back with where it came from.
        /// An empty payload is refused before anything is sent.
        /// </summary>
        [Fact]
        public void UdpForward_RelaysOneDatagramAndItsAnswer()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                var echo = new Thread(() =>
                {
                    IPEndPoint from = null;
                    var data = peer.Receive(ref from);
                    peer.Send(Enumerable.Reverse(data).ToArray(), data.Length, from);
                }) { IsBackground = true };
                echo.Start();

                var settings = new Zalmevik.Dravonex.Data.DataEntity();
                settings.Set(UdpClientSettings.ReceiveTimeout, 5000);
                var reply = Call(typeof(IUdpForwardCloudToProxy).FullName, "Request", FromCloud(), "127.0.0.1", port, new byte[] { 1, 2, 3 }, settings);
                Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
                // Typed JSON: the byte array travels as {"$type": ..., "$value": base64}.
                var payload = reply["Result"]["Payload"];
                Assert.Equal(new byte[] { 3, 2, 1 }, Convert.FromBase64String((string)(payload.Type == JTokenType.Object ? payload["$value"] : payload)));
                Assert.Contains("127.0.0.1", reply["Result"]["Info"].ToString());
                Assert.Contains(port.ToString(), reply["Result"]["Info"].ToString());

                var refused = Call(typeof(IUdpForwardCloudToProxy).FullName, "Request", FromCloud(), "127.0.0.1", port, new byte[0], settings);
                Assert.Contains("No request payload", refused["Exception"].ToString());
            }
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
