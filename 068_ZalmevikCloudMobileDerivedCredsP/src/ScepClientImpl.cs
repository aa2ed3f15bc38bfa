/*
 * Performs the raw SCEP HTTP exchanges. Each method appends operation and message query parameters
 * to the server URL with AddQuery, sends a GET and disposes the response after reading it. The
 * body becomes a capability list, CA certificate data or PKI reply bytes. Exceptions are not
 * caught here; ScepClient maps them to error states.
 */
using System;
using Zalmevik.Dravonex.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.Interfaces;

namespace Zalmevik.Cloud.Mobile.DerivedCredsPlugin
{
    public static class ScepClientImpl
    {
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("ScepClient");

        public static string[] DownloadCapabilities(string scepServerUrl)
        {
            var capabilitiesUrl = new Uri(scepServerUrl).AddQuery("operation", "GetCACaps").AddQuery("message", "NA");
            s_logger.DebugFormat("SCEP server URL {0}", capabilitiesUrl.AbsoluteUri);

            using (var caps = new HttpClient().GET(capabilitiesUrl.AbsoluteUri))
            {
                var jsonResp = HttpClient.GetJsonResponse(caps);

                if (string.IsNullOrWhiteSpace(jsonResp))
                {
                    s_logger.DebugFormat("Capabilities string is null or empty string.");
                    return null;
                }

                // The body is split into one capability per line, with blank lines dropped:
                // "A\nB\n\n" yields ["A", "B"].
                return jsonResp.Split(new string[] { "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public static ScepCaCertData DownloadCaCerts(string scepServerUrl)
        {
            var capabilitiesUrl = new Uri(scepServerUrl).AddQuery("operation", "GetCACert").AddQuery("message", "NA");
            s_logger.DebugFormat("SCEP server URL {0}", capabilitiesUrl.AbsoluteUri);

            using (var caSerResp = new HttpClient().GET(capabilitiesUrl.AbsoluteUri))
            {
                var postResp = HttpClient.GetPostResponse(caSerResp);

                // The match is exact and case-sensitive. A content type that carries parameters
                // such as a charset, or a missing content type, falls through to Unknown.
                switch (caSerResp.ContentType)
                {
                    case "application/x-x509-ca-cert":
                        return new ScepCaCertData() { CaCertType = ScepServerCaCertType.CaOnly, CertCollectionBytes = postResp };

                    case "x-x509-ca-ra-cert":
                    case "application/x-x509-ca-ra-cert":
                        return new ScepCaCertData() { CaCertType = ScepServerCaCertType.CaAndRa, CertCollectionBytes = postResp };

                    default:
                        //Some servers are sending incorrect content type - review RFC
                        //Hence leaving it unspecified. Has to be handled on the CA app side
                        return new ScepCaCertData() { CaCertType = ScepServerCaCertType.Unknown, CertCollectionBytes = postResp };
                }
            }
        }

        public static byte[] SubmitPkiOperationRequest(string scepServerUrl, byte[] scepPayload, bool useHttpPost)
        {
            if (useHttpPost)
            {
                throw new InvalidOperationException("POST is not implemented");
            }

            // The binary payload travels in the query string. It is base64-encoded here, and
            // AddQuery then URL-encodes it, so '+', '/' and '=' are percent-escaped.
            var base64Payload = Convert.ToBase64String(scepPayload);
            var getUrl = new Uri(scepServerUrl).AddQuery("operation", "PKIOperation").AddQuery("message", base64Payload);

            using (var pkiOpResp = new HttpClient().GET(getUrl.AbsoluteUri))
            {
                return HttpClient.GetPostResponse(pkiOpResp);
            }
        }
    }
}
