using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;

namespace Security.Tests.Dravonex
{
    public interface ITestCalculatorRpc
    {
        long Add(long a, long b);

        DataEntity Describe(DataEntity request);

        void Fail(string message);
    }

    public interface ITestUnservedRpc
    {
        void NobodyServesThis();
    }

    public interface ITestLockedRpc
    {
        string Secret();
    }

    /// <summary>
    /// A controller found by RpcHostEndpointRegistrar through PluginFactory, as the connector's are.
    /// </summary>
    public class TestCalculatorController : RpcController, ITestCalculatorRpc
    {
        public override void Authorize(RpcContext context) { }

        public long Add(long a, long b) => a + b;

        public DataEntity Describe(DataEntity request)
        {
            var result = new DataEntity();
            result.Set("Name", request.Get("Name"));
            result.Set("Twice", request.Get("Count", 0) * 2);
            result.Set("Tags", request.Get<System.Collections.Generic.List<string>>("Tags"));
            return result;
        }

        public void Fail(string message) => throw new InvalidOperationException(message);
    }

    public class TestLockedController : RpcController, ITestLockedRpc
    {
        public override void Authorize(RpcContext context) => throw new UnauthorizedAccessException("no entry");

        public string Secret() => "secret";
    }

    /// <summary>
    /// 013 JSON-RPC: the interface client (Castle proxy) serializes the call, and
    /// RpcHostEndpointRegistrar.ExecuteJsonMethod dispatches it to the controller.
    /// </summary>
    public class RpcDispatchTests : IDisposable
    {
        /// <summary>
        /// The relay and dead-letter hosts put the cloud's certificate on the calling thread
        /// before they dispatch; calls without credentials are refused.
        /// </summary>
        public RpcDispatchTests()
        {
            // The registrar finds controllers once, in the assemblies loaded then: load the connector's first.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Security.Tests.Cloud.ConnectorRpcTests).TypeHandle);
            CustomSecurityContext.Current.Certificates.Add(new X509Certificate2(Convert.FromBase64String(CloudCertificate)));
        }

        /// <summary>
        /// A self-signed "CN=cloud-test" certificate (public part only).
        /// </summary>
        private const string CloudCertificate =
            "MIICCDCCAXGgAwIBAgIUE8Mz0j48g12YPuSjU2v0N/kT9WQwDQYJKoZIhvcNAQELBQAwFTETMBEGA1UEAwwKY2xvdWQtdGVzdDAgFw0yNjEyMTMxMDU4MTZaGA8yMTI2MTExOTEwNTgxNlowFTETMBEGA1UEAwwKY2xvdWQtdGVzdDCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAtLQfsimUAjFbNHfKIYpQAob2owi0cVMU1qY7qvHIo7eqGABeCB55PAxhe3xfX5aPu9Zane4DMudJGf+Ydtpy9wWr2ruXVAz9KJlJ+tMyyZRzO73Za8JO48bhoj55nFs0lPZb42dFcgGZ6PsS0dW5gHrw23tUs10Dsjhek+vrtssCAwEAAaNTMFEwHQYDVR0OBBYEFF69/OYsrNDe3RUcy7PdLXevH1mdMB8GA1UdIwQYMBaAFF69/OYsrNDe3RUcy7PdLXevH1mdMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEABh2XgpEalsOsTVgjlmOjqSbOZRsyJY9IoAF7+8XrKSdey9PRVPF9B10yPuDoPqrXYM5qGJcGeMwUvHIg5nFjsbZ6SS4RJWbBBuW/2FeN9j7HxqmMwOwXc6rdkliYe/7bCHbCaku4Z3yyfkC2oAS/ek6pXx41Er1WxcqZe7Cbpfs=";

        public void Dispose()
        {
            CustomSecurityContext.Current.Certificates.Clear();
        }

        [Fact]
        public void ExecuteJsonMethod_DispatchesToController()
        {
            var client = InterfaceRpcClient<ITestCalculatorRpc>.GetClient(RpcHostEndpointRegistrar.Endpoint);

            Assert.Equal(5L, client.Add(2, 3));

            var request = new DataEntity();
            request.Set("Name", "alice");
            request.Set("Count", 21);
            request.Set("Tags", new System.Collections.Generic.List<string> { "a", "b" });
            DataEntity answer = client.Describe(request);
            Assert.Equal("alice", answer.Get("Name"));
            Assert.Equal(42, answer.Get("Twice", 0));
            Assert.Equal(new[] { "a", "b" }, answer.Get<string[]>("Tags"));
        }

        [Fact]
        public void ControllerException_ReachesCaller()
        {
            var client = InterfaceRpcClient<ITestCalculatorRpc>.GetClient(RpcHostEndpointRegistrar.Endpoint);

            var ex = Assert.Throws<InvalidOperationException>(() => client.Fail("boom"));
            Assert.Equal("boom", ex.Message);
        }

        [Fact]
        public void AuthorizeRefusal_ReachesCaller()
        {
            var client = InterfaceRpcClient<ITestLockedRpc>.GetClient(RpcHostEndpointRegistrar.Endpoint);

            Assert.Throws<UnauthorizedAccessException>(() => client.Secret());
        }

        [Fact]
        public void CallWithoutCredentials_IsRefused()
        {
            CustomSecurityContext.Current.Certificates.Clear();
            var client = InterfaceRpcClient<ITestCalculatorRpc>.GetClient(RpcHostEndpointRegistrar.Endpoint);

            Assert.Throws<RpcClientCredentialValidationException>(() => client.Add(1, 1));
        }

        [Fact]
        public void UnknownMethod_ReportsRemoteProcedureNotFound()
        {
            var client = InterfaceRpcClient<ITestUnservedRpc>.GetClient(RpcHostEndpointRegistrar.Endpoint);

            Assert.Throws<RemoteProcedureNotFoundException>(() => client.NobodyServesThis());
        }

        /// <summary>
        /// A call that names the controller's own type runs the method it names.
        /// </summary>
        [Fact]
        public void CallNamingTheControllerType_RunsTheNamedMethod()
        {
            var callInfo = JsonConvert.SerializeObject(new { TypeFullName = TypeSystem.GetTypeName(typeof(TestCalculatorController)), MethodShortName = "Add", RpcClientVersion = 2 });
            var args = JsonConvert.SerializeObject(new[]
            {
                new JsonArgument { Name = "a", Type = TypeSystem.GetTypeName(typeof(long)), Json = "2" },
                new JsonArgument { Name = "b", Type = TypeSystem.GetTypeName(typeof(long)), Json = "3" }
            });

            var reply = JObject.Parse(RpcHostEndpointRegistrar.Endpoint.ExecuteJsonMethod("Add", callInfo, args));

            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            Assert.Equal(5L, (long)reply["Result"]);
        }

        /// <summary>
        /// The REST transport reads a reply that comes without a Content-Length (chunked).
        /// </summary>
        [Fact]
        public void RestCall_ReadsAReplyWithoutContentLength()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = $"http://127.0.0.1:{port}/rpc/";
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                Task.Run(() =>
                {
                    var ctx = server.GetContext();
                    using (var reader = new StreamReader(ctx.Request.InputStream))
                        reader.ReadToEnd();
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new RpcResult { Result = 5L, RpcServerVersion = 2 }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }));
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.SendChunked = true;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                });

                long sum = 0;
                RestClientEndpoint.ExecuteRestRpc<ITestCalculatorRpc>(url, null, client => sum = client.Add(2, 3));
                Assert.Equal(5L, sum);
            }
        }
    }
}
