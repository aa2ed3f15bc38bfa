using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.Mobile.Interfaces;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud asks the connector's Windows CA gateway (068 WindowsCaClient) to sign a
    /// derived-credential CSR. The enterprise CA is reached through CertEnroll/CertCli COM, which
    /// exists on Windows alone: here the request stops at that COM activation and comes back as a
    /// failed submission; requests lacking a field are refused before any CA is touched.
    /// </summary>
    public class WindowsCaClientTests
    {
        private static WinCaCsrResponse Submit(WinCaClientCsrRequest request)
        {
            JObject reply = ConnectorRpcTests.Call(typeof(IWindowsCaClient).FullName, "SubmitCsr", ConnectorRpcTests.FromCloud(), request);
            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            return reply["Result"].ToObject<WinCaCsrResponse>();
        }

        [Fact]
        public void CloudSubmitsACsrToTheCaWhichStopsAtCertEnroll()
        {
            var result = Submit(new WinCaClientCsrRequest
            {
                CertSigningRequest = "-----BEGIN NEW CERTIFICATE REQUEST-----\nMIIB\n-----END NEW CERTIFICATE REQUEST-----",
                RequestorName = @"CORP\alice",
                UserCertTemplateName = "DerivedCredential",
                CertAuthorityConfig = @"ca.corp.test\Corp CA",
                EnrollmentAgentThumbprint = "00112233445566778899AABBCCDDEEFF00112233"
            });

            Assert.Equal(WinCaClientErrorState.Failed, result.ErrorState);
            Assert.Null(result.Base64EncodedCert);
            Assert.Null(result.RequestId);
            Assert.NotNull(result.ErrorMessage);
        }

        [Theory]
        [InlineData(null, "csr", @"CORP\alice", WinCaClientErrorState.CertTemplateNotSet)]
        [InlineData("DerivedCredential", " ", @"CORP\alice", WinCaClientErrorState.InvalidArgument)]
        [InlineData("DerivedCredential", "csr", "", WinCaClientErrorState.InvalidArgument)]
        public void ARequestLackingAFieldIsRefused(string template, string csr, string requestor, WinCaClientErrorState expected)
        {
            var result = Submit(new WinCaClientCsrRequest
            {
                CertSigningRequest = csr,
                RequestorName = requestor,
                UserCertTemplateName = template,
                CertAuthorityConfig = @"ca.corp.test\Corp CA",
                EnrollmentAgentThumbprint = "00112233445566778899AABBCCDDEEFF00112233"
            });

            Assert.Equal(expected, result.ErrorState);
            Assert.NotNull(result.ErrorMessage);
        }
    }
}
