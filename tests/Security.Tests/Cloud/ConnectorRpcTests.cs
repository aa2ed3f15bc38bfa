using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The connector's RPC controllers, called as the cloud pipes call them: a JSON-RPC call handed
    /// to RpcHostEndpointRegistrar.ExecuteJsonMethod, which finds the controller among the loaded
    /// plug-in assemblies.
    /// </summary>
    public class ConnectorRpcTests
    {
        static ConnectorRpcTests()
        {
            // The registrar looks for controllers in the assemblies loaded when it is first used,
            // as the host loads every plug-in of its folder before the pipes open.
            GC.KeepAlive(new[]
            {
                typeof(Zalmevik.Cloud.Core.ADProxy.ADProxy), typeof(Zalmevik.Cloud.Core.RadiusServer.RadiusToProxy),
                typeof(Zalmevik.Cloud.Core.ProxyExternalRadius.ExternalRadius), typeof(Zalmevik.Cloud.Core.DsService.DsInternalProxy),
                typeof(Zalmevik.Cloud.ReverseProxy.ProxyService.ReverseProxyRpcController), typeof(Zalmevik.Cloud.iOS.Proxy.MobileInternalProxy),
                typeof(Zalmevik.Cloud.InboundProvisioning.Plugin.InboundProvisioningRpc),
                typeof(Zalmevik.Cloud.Mobile.DerivedCredsPlugin.ScepClient),
                typeof(Zalmevik.Cloud.Core.ProxySignalR.ProxySignalRRpcEndpoint),
                typeof(Zalmevik.Cloud.Saas.ProxyPlugin.SaasController), typeof(Zalmevik.Cloud.Core.ADProxy.InternalService),
                typeof(Zalmevik.Cloud.Core.ProxyLDAP.ProxyLDAPRpcService), typeof(Zalmevik.Server.ADEdit.ZoneRoleWorkflow)
            });
        }

        internal static JObject Call(string interfaceType, string method, Action<RpcContext> context, params object[] args)
        {
            // The interface is named as the cloud's RpcClient names it, so the host looks among its implementations.
            var type = Type.GetType(interfaceType) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(interfaceType)).First(t => t != null);
            var callInfo = JsonConvert.SerializeObject(new { TypeFullName = TypeSystem.GetTypeName(type), MethodShortName = method, RpcClientVersion = 2 });
            var arguments = JsonConvert.SerializeObject(args.Select((a, i) => new JsonArgument { Name = "arg" + i, Type = a.GetType().AssemblyQualifiedName, Json = JsonConvert.SerializeObject(a) }).ToList());
            return JObject.Parse(((RpcHostEndpointRegistrar)RpcHostEndpointRegistrar.Endpoint).ExecuteJsonMethod(method, callInfo, arguments, context));
        }

        /// <summary>
        /// A client certificate as the cloud's: issued by a root this machine trusts, with the
        /// connector's "blessed" enhanced key usage. Made with openssl, the root added to the
        /// user's trusted roots.
        /// </summary>
        internal static X509Certificate2 CloudCertificate()
        {
            string dir = Path.Combine(Path.GetTempPath(), "connector-test-certs");
            Directory.CreateDirectory(dir);
            string cert = Path.Combine(dir, "cloud.der");
            if (!File.Exists(cert) || new X509Certificate2(cert).NotAfter < DateTime.Now.AddHours(1))
            {
                File.WriteAllText(Path.Combine(dir, "ext.cnf"), "extendedKeyUsage=1.3.6.1.4.1.37744.1.1\nbasicConstraints=CA:FALSE\n");
                Run(dir, "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=ConnectorTestRoot -keyout root.key -out root.pem -addext basicConstraints=critical,CA:TRUE -addext keyUsage=keyCertSign,cRLSign");
                Run(dir, "req -newkey rsa:2048 -nodes -subj /CN=cloud -keyout cloud.key -out cloud.csr");
                Run(dir, "x509 -req -in cloud.csr -CA root.pem -CAkey root.key -CAcreateserial -days 2 -extfile ext.cnf -out cloud.pem");
                Run(dir, "x509 -in root.pem -outform der -out root.der");
                Run(dir, "x509 -in cloud.pem -outform der -out cloud.der");
            }
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(Path.Combine(dir, "root.der")));
            }
            return new X509Certificate2(cert);
        }

        private static void Run(string dir, string args)
        {
            var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true });
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>
        /// Mono's registry drops a key once its last value is deleted (as the fixtures' clean-up
        /// may do), which leaves Settings' cached key handles pointing at a deleted key.
        /// </summary>
        internal static void ForgetSettingsKey()
        {
            foreach (var field in new[] { "m_writerKey", "m_readerKey" })
                typeof(Zalmevik.Cloud.Core.ProxyLib.Settings).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        internal static Action<RpcContext> FromCloud()
        {
            var cert = CloudCertificate();
            return c => c.Certificates.Add(cert);
        }

        [Fact]
        public void CloudPingsTheConnector()
        {
            var reply = Call(typeof(IADProxy).FullName, "Ping", FromCloud());

            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            Assert.True((bool)reply["Result"]);
        }

        [Fact]
        public void OnlyTheCloudMayManageTheConnector()
        {
            var refused = Call(typeof(ICoreProxy).FullName, "GetFeatures", null);
            Assert.Equal(JTokenType.Object, refused["Exception"].Type);

            var features = Call(typeof(ICoreProxy).FullName, "GetFeatures", FromCloud());
            Assert.True(features["Exception"].Type == JTokenType.Null, features.ToString());
            Assert.NotNull(features["Result"]["$values"]);
        }

        [Fact]
        public void LocalToolsReadTheCloudStatus()
        {
            var anonymous = Call("Zalmevik.Cloud.Core.ProxyLib.IInternalProxy", "GetCloudStatus", null);
            Assert.Equal(JTokenType.Object, anonymous["Exception"].Type);

            var status = Call("Zalmevik.Cloud.Core.ProxyLib.IInternalProxy", "GetCloudStatus", c => c.Username = "EXAMPLE\\admin");
            Assert.Equal(JTokenType.Null, status["Exception"].Type);
            Assert.NotNull(status["Result"]);
        }

        [Fact]
        public void LocalToolsAskWhetherTheDirectoryServiceCanBeFound()
        {
            var status = Call("Zalmevik.Cloud.Core.ProxyLib.IDsInternalProxy", "GetProxyVisibilityStatus", c => c.Username = "EXAMPLE\\admin");

            Assert.True(status["Exception"].Type == JTokenType.Null, status.ToString());
            // Not yet known: the directory service did not start its SCP check without a domain.
            Assert.Equal(JTokenType.Null, status["Result"]["ProxyCanBeFound"].Type);
        }
    }
}
