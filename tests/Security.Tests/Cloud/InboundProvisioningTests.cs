using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.InboundProvisioning.Interfaces;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud's inbound provisioning calls to the connector's InboundProvisioningRpc.
    /// Without Active Directory the domain controller named in the request is not among the
    /// controllers the connector knows, so the work stops before any LDAP bind.
    /// </summary>
    public class InboundProvisioningTests
    {
        private static JObject Call(string method, ProvisionUserParam param)
        {
            return ConnectorRpcTests.Call(typeof(IInboundProvision).FullName, method, ConnectorRpcTests.FromCloud(), param);
        }

        [Fact]
        public void CloudLooksForACandidateInADomainTheConnectorDoesNotKnow()
        {
            var reply = Call("FindCandidate", new ProvisionUserParam
            {
                RequestId = "r1", AdminUserName = "admin@example.test", AdminPassword = "secret",
                Domain = "example.test", Server = "127.0.0.1", Upn = "jdoe@example.test",
                UserDeterminationMethods = new[] { UserDeterminationMethod.Upn }
            });

            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            var result = reply["Result"].ToObject<ProvisionUserResult>();
            Assert.Equal("r1", result.RequestId);
            Assert.Equal(ProvisionUserStatusCode.Failed, result.Status);
            Assert.Equal(ProvisionUserSubstatusCode.UserNotFound, result.Substatus);
            Assert.NotNull(result.ErrorMessage);
        }

        [Theory]
        [InlineData("DeprovisionUser")]
        [InlineData("PreviewDeprovisionUser")]
        public void DeprovisioningWithoutAUserIdIsRefusedBeforeAnyConnection(string method)
        {
            var reply = Call(method, new ProvisionUserParam { RequestId = "r2", Domain = "example.test" });

            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            var result = reply["Result"].ToObject<ProvisionUserResult>();
            Assert.Equal(ProvisionUserStatusCode.Failed, result.Status);
            Assert.Equal(ProvisionUserSubstatusCode.InvalidADUserId, result.Substatus);
        }
    }
}
