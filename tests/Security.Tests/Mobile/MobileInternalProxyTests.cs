using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Rpc;
using Security.Tests.Cloud;

namespace Security.Tests.Mobile
{
    /// <summary>
    /// 082's MobileInternalProxy, the local RPC the snap-in (025) and the connector settings
    /// (094) call, reached as the connector's registrar hands calls on; the cloud is a stand-in
    /// HttpListener answering the connector's REST RPC.
    /// </summary>
    public class MobileInternalProxyTests : IDisposable
    {
        private const string Installer = "https://updates.example/ConnectorClient-2.1.0.msi";
        private readonly HttpListener m_cloud = new HttpListener();
        private readonly List<NameValueCollection> m_cloudCalls = new List<NameValueCollection>();
        private readonly Dictionary<string, object> m_savedSettings = new Dictionary<string, object>();
        private static readonly string[] SettingNames = { "coreUrl", "UseRestRPC", "clientCertThumbprint", "DefaultAutoUpdateLocation" };

        public MobileInternalProxyTests()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int cloudPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            m_cloud.Prefixes.Add($"http://127.0.0.1:{cloudPort}/pod/");
            m_cloud.Start();
            new Thread(ServeCloud) { IsBackground = true }.Start();

            ForgetSettingsKey();
            using (var key = Registry.LocalMachine.CreateSubKey("Software\\Zalmevik\\Cloud"))
            {
                foreach (var name in SettingNames)
                    m_savedSettings[name] = key.GetValue(name);
                key.DeleteValue("DefaultAutoUpdateLocation", false);
            }
            Settings.CoreUrl = $"http://127.0.0.1:{cloudPort}/pod/secure_rpc.svc";
            Settings.SetBool("UseRestRPC", true);
            var cert = ConnectorRpcTests.CloudCertificate();
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }
            Settings.ClientCertThumbprint = cert.Thumbprint;
        }

        /// <summary>
        /// Mono's registry drops a key once its last value is deleted (as the fixtures' clean-up
        /// may do), which leaves Settings' cached key handles pointing at a deleted key.
        /// </summary>
        private static void ForgetSettingsKey()
        {
            foreach (var field in new[] { "m_writerKey", "m_readerKey" })
                typeof(Settings).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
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
            ForgetSettingsKey();
        }

        /// <summary>
        /// The cloud's side of ICoreService.GetSoftwareUpdateLocation: the current installer.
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
                lock (m_cloudCalls) m_cloudCalls.Add(HttpUtility.ParseQueryString(body));
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new RpcResult { Result = Installer, RpcServerVersion = 2 }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }));
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private static JObject GetAutoUpdateLocation(Action<RpcContext> context)
        {
            return ConnectorRpcTests.Call("Zalmevik.Cloud.iOS.Interfaces.IiOSInternalProxy", "GetAutoUpdateLocation", context,
                new Dictionary<string, string> { { "ProductVersion", "2.0.0.0" } });
        }

        // Callers without a user name are refused before the proxy runs; a named caller gets the
        // cloud's location, and a location set on the connector is answered without the cloud.
        [Fact]
        public void LocalToolsGetTheUpdateLocationFromTheCloud()
        {
            Assert.Equal(JTokenType.Object, GetAutoUpdateLocation(null)["Exception"].Type);

            var reply = GetAutoUpdateLocation(c => c.Username = "EXAMPLE\\admin");
            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            Assert.Equal(Installer, (string)reply["Result"]["Value"]);
            lock (m_cloudCalls)
            {
                Assert.Single(m_cloudCalls);
                Assert.Contains("GetSoftwareUpdateLocation", m_cloudCalls[0].ToString());
            }

            Settings.SetString("DefaultAutoUpdateLocation", "https://intranet.example/ConnectorClient-2.2.0.msi");
            reply = GetAutoUpdateLocation(c => c.Username = "EXAMPLE\\admin");
            Assert.Equal("https://intranet.example/ConnectorClient-2.2.0.msi", (string)reply["Result"]["Value"]);
            lock (m_cloudCalls) Assert.Single(m_cloudCalls);
        }
    }
}
