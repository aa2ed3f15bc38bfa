/*
 * Synchronous HttpClient helpers that call endpoints on a tenant host and turn each JSON reply
 * into a typed response object. Each method blocks on the async request, checks the status, reads
 * the body as a string, logs it raw at Trace level, deserializes it with Json.NET and logs the
 * result at Verbose level. The response message is disposed before the method returns. Status
 * checking differs: most methods use EnsureSuccessStatusCode, GetSignedHostCert always uses
 * WebProblemException.CheckResponseMessage, and IwaSiteCheck and SsoWithOtp let the caller choose
 * with a flag. The methods keep no state of their own, so anything that links one call to the next
 * lives in the client the caller passes in.
 */
using System;
using System.Net.Http;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.DirectAuthorize.Mfa;
using Newtonsoft.Json;

namespace Zalmevik.DirectAuthorize.Mdm
{
    public static class HttpClientExtensions
    {

        /// <summary>
        /// Sends a GET to the tenant's negotiatecertsecurity/sso path; the tenant string is placed
        /// directly into the URL as the host. A non-success status throws HttpRequestException
        /// before the body is read.
        /// </summary>
        public static OtpResponse NegotiateClientCert(this HttpClient client, string tenant)
        {
            OtpResponse negoCertResponse;
            using (var httpResponseMessage =
                client.GetAsync(string.Format("https://{0}/negotiatecertsecurity/sso", tenant)).GetAwaiter().GetResult())
            {
                httpResponseMessage.EnsureSuccessStatusCode();
                var responseAsString = httpResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Log.Trace("NegoCert raw reply: {0}", responseAsString);
                negoCertResponse = JsonConvert.DeserializeObject<OtpResponse>(responseAsString);
                Log.Verbose("NegoCert reply: {0}", negoCertResponse);
            }
            return negoCertResponse;
        }

        public static SiteCheckResponse IwaSiteCheck(this HttpClient client, Uri connectorUrl, bool throwDiagnosticsException = false)
        {
            SiteCheckResponse siteCheckResponse;

            // Only the scheme, host and port of connectorUrl are kept, so any path or query it
            // carries is dropped and replaced by /iwa/sitecheck.
            var url = $"{connectorUrl.Scheme}{Uri.SchemeDelimiter}{connectorUrl.Host}:{connectorUrl.Port}/iwa/sitecheck";

            using (var httpResponseMessage = client.GetAsync(url).GetAwaiter().GetResult())
            {
                // When set, a non-success reply raises the diagnostic WebProblemException instead
                // of the plain HttpRequestException.
                if (throwDiagnosticsException)
                {
                    WebProblemException.CheckResponseMessage(httpResponseMessage);
                } else
                {
                    httpResponseMessage.EnsureSuccessStatusCode();
                }

                var responseAsString = httpResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                Log.Trace("IWA site check raw reply: {0}", responseAsString);

                // The JSON is taken from between the first '(' and the last ')', so a reply such
                // as junk({"a":1}) yields {"a":1}. With no '(' at all, jStart is -1 and the cut
                // starts at index 0. If there is no ')', the computed length is negative and
                // Substring throws ArgumentOutOfRangeException.
                var jStart = responseAsString.IndexOf('('); // We must deal with connectors that add junk chars before the reply
                responseAsString = responseAsString.Substring(jStart + 1,
                                                              responseAsString.LastIndexOf(')') - jStart - 1);
                siteCheckResponse = JsonConvert.DeserializeObject<SiteCheckResponse>(responseAsString);
                Log.Verbose("IWA site check reply: {0}", siteCheckResponse);
            }
            return siteCheckResponse;
        }

        public static OtpResponse SsoWithOtp(this HttpClient client, string tenant, string otp, bool throwDiagnosticsException = false)
        {
            OtpResponse ssoResponse;
            // The one-time passcode is sent as the OneTimePass query parameter of a GET to the
            // tenant's security/sso path.
            using (var httpResponseMessage = client.GetAsync(
                            string.Format("https://{0}/security/sso?OneTimePass={1}", tenant, otp)).GetAwaiter().GetResult())
            {

                // Same choice as in IwaSiteCheck: the flag selects the diagnostic exception over
                // EnsureSuccessStatusCode.
                if (throwDiagnosticsException)
                {
                    WebProblemException.CheckResponseMessage(httpResponseMessage);
                } else
                {
                    httpResponseMessage.EnsureSuccessStatusCode();
                }

                var responseAsString = httpResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Log.Trace("SSO with OTP raw reply: {0}", responseAsString);
                ssoResponse = JsonConvert.DeserializeObject<OtpResponse>(responseAsString);
                Log.Verbose("SSO with OTP reply: {0}", ssoResponse);
            }
            return ssoResponse;
        }

        public static IssueCertResponse IssueCert(this HttpClient client, string tenant)
        {
            IssueCertResponse issueCertResponse;
            // Blocks with .Result instead of GetAwaiter().GetResult(), so a failure in the request
            // or in reading the body surfaces wrapped in an AggregateException rather than as the
            // inner exception.
            using (var httpResponseMessage = client.GetAsync(string.Format("https://{0}/core/issueusercert", tenant)).Result)
            {
                httpResponseMessage.EnsureSuccessStatusCode();

                var responseAsString = httpResponseMessage.Content.ReadAsStringAsync().Result;
                Log.Trace("Issue cert raw reply: {0}", responseAsString);
                issueCertResponse = JsonConvert.DeserializeObject<IssueCertResponse>(responseAsString);
                Log.Verbose("Issue cert reply: {0}", issueCertResponse);
            }
            return issueCertResponse;
        }

        public static SignedServerCertResponse GetSignedHostCert(this HttpClient client, string tenant)
        {
            var url = string.Format("https://{0}/mobile/GetSignedServerCert", tenant);
            using (var httpResponseMessage = client.GetAsync(url).GetAwaiter().GetResult())
            {
                // This call has no flag; a non-success reply always goes through the diagnostic
                // check.
                WebProblemException.CheckResponseMessage(httpResponseMessage);
                var responseAsString = httpResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Log.Trace("Get signed host cert : {0}", responseAsString);
                var response = JsonConvert.DeserializeObject<SignedServerCertResponse>(responseAsString);
                Log.Verbose("Get signed host cert reply : {0}", response);
                return response;
            }
        }

        public static QueryResponse RedRockQuery(this HttpClient client, string tenant, string query)
        {
            var url = string.Format("https://{0}/RedRock/query", tenant);
            // The query text becomes the Script field, and Arguments take the defaults supplied by
            // RedRockQueryRequest.Argument.DefaultValue().
            var requestObject = new RedRockQueryRequest()
            {
                Arguments = RedRockQueryRequest.Argument.DefaultValue(),
                Script = query
            };

            Log.Verbose("get red rock query request {0}", requestObject);

            // The request object is serialized to JSON and posted as a UTF-8 application/json
            // body.
            using (var httpResponseMessage = client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(requestObject), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
            {
                httpResponseMessage.EnsureSuccessStatusCode();
                var responseAsString = httpResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Log.Trace("get red rock query reply raw message: {0}", responseAsString);
                var response = JsonConvert.DeserializeObject<QueryResponse>(responseAsString);
                Log.Verbose("get red rock query  reply : {0}", response);
                // Returning inside the using block still disposes the response message, after
                // deserialization has already finished.
                return response;
            }
        }

        public static QueryResponse GetMyDevices(this HttpClient client, string tenant)
        {
            var url = string.Format("https://{0}/Mobile/GetMyDevices", tenant);
            // Posts with null content, so the request carries no body. The reply is read into the
            // same QueryResponse type that RedRockQuery uses.
            using (var httpResponseMessage = client.PostAsync(url, null).GetAwaiter().GetResult())
            {
                httpResponseMessage.EnsureSuccessStatusCode();
                var responseAsString = httpResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Log.Trace("getmydevices reply raw message: {0}", responseAsString);
                var response = JsonConvert.DeserializeObject<QueryResponse>(responseAsString);
                Log.Verbose("getmydevices reply : {0}", response);
                return response;
            }
        }

    }
}
