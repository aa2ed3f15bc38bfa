using System;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Server.Interface;
using static Security.Tests.Cloud.ConnectorRpcTests;

namespace Security.Tests.ServerSuite
{
    /// <summary>
    /// The cloud's audit replay and SSH execute calls, through RpcHostEndpointRegistrar as the
    /// cloud makes them.
    /// </summary>
    public class ServerAuditReplayAndExecTests
    {
        /// <summary>
        /// Replay first finds the installation in AD for its management database; this machine is
        /// in no domain, so the lookup fails there, inside the replay handler.
        /// </summary>
        [Theory]
        [InlineData(typeof(ISshAuditCloudToProxy), "GetSshSessionInfo")]
        [InlineData(typeof(IRdpAuditCloudToProxy), "GetRdpSessionInfo")]
        public void ReplaySessionInfo_LooksUpTheInstallationInTheDirectory(Type contract, string method)
        {
            JObject reply = Call(contract.FullName, method, FromCloud(), "Installation1", Guid.NewGuid());

            Assert.Equal(0, (int)reply["RpcError"]);
            string stack = (string)reply["Exception"]["StackTrace"];
            Assert.Contains("AuditRpcService.GetManagementConnection", stack);
            Assert.Contains("Provider.Connect", stack);
        }

        /// <summary>
        /// The exec client (IP*Works SSH) has no runtime licence here: opening is refused, and no
        /// connection is kept under the id.
        /// </summary>
        [Fact]
        public void SshExecute_OpenIsRefusedWithoutALicence()
        {
            var desc = new JumpSessionDescription { Host = "127.0.0.1", UserName = "oracle", Password = "secret" };

            JObject open = Call(typeof(ISshExecute).FullName, "OpenExecuter", FromCloud(), desc, "exec-test-1");
            JObject execute = Call(typeof(ISshExecute).FullName, "Execute", FromCloud(), "uname", "exec-test-1");

            Assert.Contains("No valid runtime license", (string)open["Exception"]["Message"]);
            Assert.Contains("KeyNotFoundException", execute["Exception"].ToString());
        }
    }
}
