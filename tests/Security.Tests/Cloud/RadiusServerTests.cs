using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud configures the connector's RADIUS server (IRadiusToProxy.SetConfig through
    /// the RPC registrar); a RADIUS client on loopback sends an Access-Request, the server asks the
    /// cloud (a stand-in HttpListener answering the connector's REST RPC) and answers the client.
    /// </summary>
    public class RadiusServerTests : IDisposable
    {
        private const string Secret = "s3cret";
        private readonly HttpListener m_cloud = new HttpListener();
        private readonly List<NameValueCollection> m_cloudCalls = new List<NameValueCollection>();
        private readonly Dictionary<string, object> m_savedSettings = new Dictionary<string, object>();
        private static readonly string[] SettingNames = { "coreUrl", "UseRestRPC", "clientCertThumbprint" };

        public RadiusServerTests()
        {
            int cloudPort = FreeTcpPort();
            m_cloud.Prefixes.Add($"http://127.0.0.1:{cloudPort}/pod/");
            m_cloud.Start();
            new Thread(ServeCloud) { IsBackground = true }.Start();

            ConnectorRpcTests.ForgetSettingsKey();
            using (var key = Registry.LocalMachine.CreateSubKey("Software\\Zalmevik\\Cloud"))
            {
                foreach (var name in SettingNames)
                    m_savedSettings[name] = key.GetValue(name);
            }
            Settings.CoreUrl = $"http://127.0.0.1:{cloudPort}/pod/secure_rpc.svc";
            Settings.SetBool("UseRestRPC", true);
            Settings.ClientCertThumbprint = ConnectorCertificateThumbprint();
        }

        public void Dispose()
        {
            m_cloud.Stop();
            using (var key = Registry.LocalMachine.CreateSubKey("Software\\Zalmevik\\Cloud"))
            {
                foreach (var saved in m_savedSettings)
                {
                    if (saved.Value == null)
                        key.DeleteValue(saved.Key, false);
                    else
                        key.SetValue(saved.Key, saved.Value);
                }
            }
            ConnectorRpcTests.ForgetSettingsKey();
        }

        private static int FreeTcpPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The connector's own client certificate, as registration leaves it in the machine store.
        /// </summary>
        private static string ConnectorCertificateThumbprint()
        {
            var cert = ConnectorRpcTests.CloudCertificate();
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }
            return cert.Thumbprint;
        }

        /// <summary>
        /// The cloud's side of IRadiusToCloud.AuthenticateV2: alice with the right password is
        /// accepted, anyone else rejected.
        /// </summary>
        private void ServeCloud()
        {
            while (m_cloud.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_cloud.GetContext(); } catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream))
                    body = reader.ReadToEnd();
                var form = HttpUtility.ParseQueryString(body);
                lock (m_cloudCalls) m_cloudCalls.Add(form);
                var arg = JsonConvert.DeserializeObject<DataEntity>((string)JArray.Parse(form["args"])[0]["Json"]);
                bool ok = arg.Get("User") == "alice" && arg.Get("ChallengeAnswer") == "pa55word";
                var reply = new DataEntity()
                    .Set(RadiusReply.Fields.ReplyCommand, ok ? RadiusCommand.AccessAccept : RadiusCommand.AccessReject)
                    .Set(RadiusReply.Fields.ReplyMsg, ok ? "Welcome" : "Denied");
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new RpcResult { Result = reply, RpcServerVersion = 2 }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }));
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private static byte[] AccessRequest(byte id, byte[] authenticator, string user, string password)
        {
            var attrs = new List<byte>();
            var userBytes = Encoding.UTF8.GetBytes(user);
            attrs.Add(1); attrs.Add((byte)(userBytes.Length + 2)); attrs.AddRange(userBytes);
            var padded = new byte[16];
            Encoding.UTF8.GetBytes(password).CopyTo(padded, 0);
            var mask = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Secret).Concat(authenticator).ToArray());
            attrs.Add(2); attrs.Add(18); attrs.AddRange(padded.Select((b, i) => (byte)(b ^ mask[i])));
            int length = 20 + attrs.Count;
            return new byte[] { 1, id, (byte)(length >> 8), (byte)length }.Concat(authenticator).Concat(attrs).ToArray();
        }

        private static byte[] Ask(int port, string user, string password, out byte[] requestAuthenticator)
        {
            requestAuthenticator = new byte[16];
            new Random().NextBytes(requestAuthenticator);
            using (var client = new UdpClient())
            {
                client.Client.ReceiveTimeout = 20000;
                var packet = AccessRequest(42, requestAuthenticator, user, password);
                client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
                var from = new IPEndPoint(IPAddress.Any, 0);
                return client.Receive(ref from);
            }
        }

        [Fact]
        public void AnswersAnAccessRequestWithTheCloudsDecision()
        {
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var config = new DataEntity()
                .Set(RadiusConfig.Fields.Port, port)
                .Set(RadiusConfig.Fields.NumWorkers, 1)
                .Set(RadiusConfig.Fields.Clients, new List<DataEntity>
                {
                    new DataEntity().Set(RadiusConfig.Fields.ClientAddress, "127.0.0.1").Set(RadiusConfig.Fields.ClientSecret, Secret)
                });
            var set = ConnectorRpcTests.Call(typeof(IRadiusToProxy).FullName, "SetConfig", ConnectorRpcTests.FromCloud(), config);
            Assert.True(set["Exception"].Type == JTokenType.Null, set.ToString());

            byte[] auth;
            var accept = Ask(port, "alice", "pa55word", out auth);
            Assert.Equal(2, accept[0]);     // Access-Accept
            Assert.Equal(42, accept[1]);    // same identifier
            var expected = MD5.Create().ComputeHash(accept.Take(4).Concat(auth).Concat(accept.Skip(20)).Concat(Encoding.UTF8.GetBytes(Secret)).ToArray());
            Assert.Equal(expected, accept.Skip(4).Take(16).ToArray());

            var reject = Ask(port, "alice", "wrong", out auth);
            Assert.Equal(3, reject[0]);     // Access-Reject
            lock (m_cloudCalls)
                Assert.Equal(new[] { "AuthenticateV2", "AuthenticateV2" }, m_cloudCalls.Select(c => c["method"]).ToArray());
        }

        [Fact]
        public void StillAnswersOnItsPortAfterTheReceiveTimeoutIsLowered()
        {
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            foreach (int receiveTimeout in new[] { 180000, 1000 })
            {
                var config = new DataEntity()
                    .Set(RadiusConfig.Fields.Port, port)
                    .Set(RadiusConfig.Fields.ReceiveTimeout, receiveTimeout)
                    .Set(RadiusConfig.Fields.NumWorkers, 1)
                    .Set(RadiusConfig.Fields.Clients, new List<DataEntity>
                    {
                        new DataEntity().Set(RadiusConfig.Fields.ClientAddress, "127.0.0.1").Set(RadiusConfig.Fields.ClientSecret, Secret)
                    });
                var set = ConnectorRpcTests.Call(typeof(IRadiusToProxy).FullName, "SetConfig", ConnectorRpcTests.FromCloud(), config);
                Assert.True(set["Exception"].Type == JTokenType.Null, set.ToString());
            }

            // The restart stopped the receiver that was waiting out its three minutes instead of
            // giving up on it after two, and the server answers on the same port again.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 60);
            byte[] auth;
            Assert.Equal(2, Ask(port, "alice", "pa55word", out auth)[0]);     // Access-Accept
        }
    }
}
