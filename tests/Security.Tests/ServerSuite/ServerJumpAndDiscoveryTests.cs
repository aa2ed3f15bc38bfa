using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Interface;
using static Security.Tests.Cloud.ConnectorRpcTests;

namespace Security.Tests.ServerSuite
{
    /// <summary>
    /// Through the server suite's RPC controllers as the cloud calls them: a port-scan discovery
    /// probes this machine with the cloud's script, and RoboTyper's connect signs in to the target's
    /// SSH server (refused where none answers).
    /// </summary>
    public class ServerJumpAndDiscoveryTests
    {
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static DiscoveryBucket LoopbackScan(string script, DataEntity options)
        {
            long loopback = 0x7F000001;
            return new DiscoveryBucket
            {
                DiscoveryType = "PortScan",
                PageSize = 10,
                TimeoutSeconds = 30,
                Script = script,
                Options = options,
                Scopes = new List<DataEntity>
                {
                    new DataEntity()
                        .Set("ScopeCriteria", new DataEntity().Set("StartingAddress", loopback).Set("EndingAddress", loopback))
                        .Set("Credentials", new List<DataEntity>())
                }
            };
        }

        [Fact]
        public void PortScanDiscovery_FindsTheSystemListeningOnThisMachine()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int open = ((IPEndPoint)listener.LocalEndpoint).Port;
            int closed = FreePort();
            try
            {
                var bucket = LoopbackScan(
                    "function miniProbeSystem(ip, credentials, options) {" +
                    "  if (!discoveryIsPortOpen(ip, '" + open + "')) return null;" +
                    "  return { System: { Name: 'loopback-host', OpenPort: " + open + ", ClosedPortOpen: discoveryIsPortOpen(ip, '" + closed + "') } };" +
                    "}",
                    new DataEntity().Set("WorkerCount", 1).Set("PortCheckTimeout", "00:00:02"));

                JObject reply = Call(typeof(IDiscoveryCloudToProxy).FullName, "PagedDiscoverSystems", FromCloud(), bucket);

                Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
                var result = reply["Result"];
                Assert.False((bool)result["Continues"], result.ToString());
                var systems = (JArray)result["Results"]["$values"];
                Assert.Single(systems);
                var system = systems[0].ToString();
                Assert.Contains("loopback-host", system);
                Assert.Contains("127.0.0.1", system);
                Assert.Contains("\"ClosedPortOpen\": false", system);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Each probe needs the port check timeout; without it no system is probed and the log the
        /// cloud gets back says which option is missing.
        /// </summary>
        [Fact]
        public void PortScanDiscovery_WithoutAPortTimeoutProbesNothing()
        {
            var bucket = LoopbackScan("function miniProbeSystem(ip, credentials, options) { return { System: { Name: 'x' } }; }",
                new DataEntity().Set("WorkerCount", 1));

            JObject reply = Call(typeof(IDiscoveryCloudToProxy).FullName, "PagedDiscoverSystems", FromCloud(), bucket);

            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            Assert.Empty((JArray)reply["Result"]["Results"]["$values"]);
            Assert.Contains("PortCheckTimeout", reply["Result"]["LogEntryList"].ToString());
        }

        /// <summary>
        /// A search read one system per page: the second page continues the same enumeration, and
        /// what the searcher logs while reading it comes back with that page.
        /// </summary>
        [Fact]
        public void PortScanDiscovery_LaterPageCarriesItsOwnLogEntries()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int open = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                var bucket = LoopbackScan(
                    "function miniProbeSystem(ip, credentials, options) {" +
                    "  if (!discoveryIsPortOpen(ip, '" + open + "')) return null;" +
                    "  return { System: { Name: 'loopback-host' } };" +
                    "}",
                    new DataEntity().Set("WorkerCount", 1).Set("PortCheckTimeout", "00:00:02").Set("VerboseLoggingEnabled", true));
                bucket.PageSize = 1;

                JObject first = Call(typeof(IDiscoveryCloudToProxy).FullName, "PagedDiscoverSystems", FromCloud(), bucket);
                Assert.True(first["Exception"].Type == JTokenType.Null, first.ToString());
                Assert.True((bool)first["Result"]["Continues"], first.ToString());
                Assert.Single((JArray)first["Result"]["Results"]["$values"]);

                bucket.SearchId = (string)first["Result"]["SearchId"];
                JObject second = Call(typeof(IDiscoveryCloudToProxy).FullName, "PagedDiscoverSystems", FromCloud(), bucket);

                Assert.True(second["Exception"].Type == JTokenType.Null, second.ToString());
                Assert.False((bool)second["Result"]["Continues"], second.ToString());
                Assert.Contains("no more systems", second["Result"]["LogEntryList"].ToString());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void RoboTyperConnect_WithNoSshServerIsRefused()
        {
            var desc = new JumpSessionDescription
            {
                Host = "127.0.0.1", Port = FreePort(), UserName = "oracle", Password = "secret",
                ProtocolOptions = new DataEntity()
            };

            JObject reply = Call(typeof(IRoboTyperCloudToProxy).FullName, "RTConnect", FromCloud(), "rt-test-1", desc);

            Assert.True(reply["Exception"].Type != JTokenType.Null, reply.ToString());
            Assert.Contains("AuthenticationException", reply["Exception"].ToString());
        }

        /// <summary>
        /// The cloud turns the SSH jump server on: its daemon (IP*Works SSH) has no runtime
        /// licence here, so the licence check refuses (the host key cannot even be made), the
        /// server does not start and nothing listens on the port. The call then reports the
        /// session list to the cloud, which fails here (the connector is not registered).
        /// </summary>
        [Fact]
        public void SshJumpServer_DoesNotStartWithoutALicence()
        {
            int port = FreePort();
            var config = new ServerProxyConfig { EnableSshServer = true, SshPort = port, EnableRdpServer = false };

            JObject reply = Call(typeof(ICloudToPV).FullName, "SetPVConfig", FromCloud(), config);

            Assert.Contains("SyncSessionDataToCloud", reply["Exception"].ToString());
            Assert.False(Zalmevik.Server.SSH.SshJumper.Running());
            using (var client = new TcpClient())
            {
                Assert.ThrowsAny<SocketException>(() => client.Connect(IPAddress.Loopback, port));
            }
        }
    }
}
