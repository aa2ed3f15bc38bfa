using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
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
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Rpc;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// 072's event sink: a tool on the network writes events to the connector (IInternalService,
    /// as InternalClient calls it over the OnPremRpc host); the connector forwards them to the
    /// cloud (a stand-in HttpListener answering the connector's REST RPC) with ForwardedWriteEvent.
    /// </summary>
    public class InternalServiceTests : IDisposable
    {
        private readonly HttpListener m_cloud = new HttpListener();
        private readonly List<NameValueCollection> m_cloudCalls = new List<NameValueCollection>();
        private readonly Dictionary<string, object> m_savedSettings = new Dictionary<string, object>();
        private static readonly string[] SettingNames = { "coreUrl", "UseRestRPC", "clientCertThumbprint" };

        public InternalServiceTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int cloudPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_cloud.Prefixes.Add($"http://127.0.0.1:{cloudPort}/pod/");
            m_cloud.Start();
            new Thread(ServeCloud) { IsBackground = true }.Start();

            ConnectorRpcTests.ForgetSettingsKey();
            using (var key = Registry.LocalMachine.CreateSubKey("Software\\Zalmevik\\Cloud"))
            {
                foreach (var name in SettingNames)
                    m_savedSettings[name] = key.GetValue(name);
            }
            var cert = ConnectorRpcTests.CloudCertificate();
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }
            Settings.CoreUrl = $"http://127.0.0.1:{cloudPort}/pod/secure_rpc.svc";
            Settings.SetBool("UseRestRPC", true);
            Settings.ClientCertThumbprint = cert.Thumbprint;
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
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new RpcResult { Result = "ok", RpcServerVersion = 2 }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }));
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private static string ForwardedEvent(NameValueCollection call)
        {
            return JsonConvert.DeserializeObject<string>((string)JArray.Parse(call["args"])[0]["Json"]);
        }

        /// <summary>
        /// As InterfaceRpcClient sends it: the argument carries the parameter's declared type.
        /// </summary>
        private static JObject Write(string method, Type parameterType, object arg, Action<RpcContext> context)
        {
            var callInfo = JsonConvert.SerializeObject(new { TypeFullName = TypeSystem.GetTypeName(typeof(IInternalService)), MethodShortName = method, RpcClientVersion = 2 });
            var args = JsonConvert.SerializeObject(new[] { new JsonArgument { Name = "ev", Type = TypeSystem.GetTypeName(parameterType), Json = JsonConvert.SerializeObject(arg) } });
            return JObject.Parse(((RpcHostEndpointRegistrar)RpcHostEndpointRegistrar.Endpoint).ExecuteJsonMethod(method, callInfo, args, context));
        }

        [Fact]
        public void EventsWrittenToTheConnectorReachTheCloud()
        {
            var ev = new Dictionary<string, object> { { "EventId", 4624 }, { "User", "alice" } };
            var batch = new List<Dictionary<string, object>> { ev, new Dictionary<string, object> { { "EventId", 4634 } } };

            var anonymous = Write("WriteEvent", typeof(IDictionary<string, object>), ev, null);
            Assert.Equal(JTokenType.Object, anonymous["Exception"].Type);

            var one = Write("WriteEvent", typeof(IDictionary<string, object>), ev, c => c.Username = "EXAMPLE\\tool");
            Assert.True(one["Exception"].Type == JTokenType.Null, one.ToString());
            var many = Write("WriteEvents", typeof(IEnumerable<IDictionary<string, object>>), batch, c => c.Username = "EXAMPLE\\tool");
            Assert.True(many["Exception"].Type == JTokenType.Null, many.ToString());

            NameValueCollection[] calls;
            lock (m_cloudCalls) calls = m_cloudCalls.ToArray();
            Assert.Equal(new[] { "ForwardedWriteEvent", "ForwardedWriteEvent" }, calls.Select(c => c["method"]).ToArray());
            Assert.Equal("alice", (string)JObject.Parse(ForwardedEvent(calls[0]))["User"]);
            Assert.Equal(new[] { 4624, 4634 }, JArray.Parse(ForwardedEvent(calls[1])).Select(e => (int)e["EventId"]).ToArray());
        }
    }

    /// <summary>
    /// 072's own client looks for a running local "adproxy" service (for this connector's id), then,
    /// AD-integrated only, the connectors' SCPs; here neither exists, and the caller is told that no
    /// connector is reachable.
    /// </summary>
    public class QueryClientTests
    {
        [Fact]
        public void WithoutAReachableConnectorTheCallerIsToldSo()
        {
            var ev = new Dictionary<string, object> { { "EventId", 4624 } };

            Assert.Throws<Zalmevik.Cloud.Core.ProxyNotFoundException>(() => Zalmevik.Cloud.Query.InternalClient.WriteEvent(ev, "connector-1"));
        }
    }
}
