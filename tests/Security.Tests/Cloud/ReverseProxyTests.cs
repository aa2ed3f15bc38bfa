using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.ReverseProxy.Interfaces;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud tunnels to an internal TCP server through the connector: create, write
    /// (reading the answer in the same call), close. The internal server echoes in upper case.
    /// </summary>
    public class ReverseProxyTests
    {
        [Fact]
        public void TunnelsToAnInternalServer()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            new Thread(() =>
            {
                using (var client = server.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var buffer = new byte[5];
                    int read = 0;
                    while (read < buffer.Length)
                        read += stream.Read(buffer, read, buffer.Length - read);
                    var reply = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(buffer).ToUpperInvariant());
                    stream.Write(reply, 0, reply.Length);
                    Thread.Sleep(500);
                }
            }) { IsBackground = true }.Start();
            var cloud = ConnectorRpcTests.FromCloud();
            string id = Guid.NewGuid().ToString();
            string iface = typeof(IReverseProxyRpc).FullName;

            var created = ConnectorRpcTests.Call(iface, "Create", cloud, new TunnelCreateOperation
            {
                ConnectionId = id,
                DestHost = "127.0.0.1",
                DestPort = ((IPEndPoint)server.LocalEndpoint).Port
            });
            Assert.True(created["Exception"].Type == JTokenType.Null && created["Result"]["Exception"].Type == JTokenType.Null, created.ToString());

            var written = ConnectorRpcTests.Call(iface, "Write", cloud, new TunnelWriteOperation
            {
                ConnectionId = id,
                BytesToWrite = Encoding.ASCII.GetBytes("hello"),
                Flush = true,
                Read = new TunnelReadOperation { ConnectionId = id, Count = 5, MaxReads = 5, TimeoutMs = 5000 }
            });
            Assert.True(written["Exception"].Type == JTokenType.Null, written.ToString());
            var bytesRead = written["Result"]["ReadResult"]["BytesRead"];
            var answer = Convert.FromBase64String((string)(bytesRead.Type == JTokenType.Object ? bytesRead["$value"] : bytesRead));
            Assert.Equal("HELLO", Encoding.ASCII.GetString(answer));

            var closed = ConnectorRpcTests.Call(iface, "Close", cloud, new TunnelCloseOperation { ConnectionId = id });
            Assert.True(closed["Exception"].Type == JTokenType.Null, closed.ToString());
            server.Stop();
        }
    }
}
