/*
 * Builds an HttpClient that pins the server's TLS certificate for one tenant. In the constructor,
 * InitializeCertPinning fetches a signed document through a separate short-lived client that
 * shares the handler's proxy settings. It checks that document's CMS signature and signer key,
 * then stores the server's pinning flag and its list of allowed certificates. Only then is
 * ValidateServerCertificateHandler attached, so later connections must pass the system checks and
 * then match a stored certificate. AgentSettings can switch pinning off or choose the test signer
 * key.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mdm;
using Zalmevik.DirectAuthorize.Mfa;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.DirectAuthorize.Mfa.Properties;
using Newtonsoft.Json;

namespace Zalmevik.DirectAuthorize.Mfa {
    /// <summary>
    /// This is added for HTTPS cert pinning feature.
    /// By default, you will create a WebRequestHandler and a HttpClient to use it.
    /// In this class, SecureHttpClient, it can be used directly.
    /// </summary>
    public class SecureHttpClient : HttpClient {
        /// <summary>
        /// Raised for setup failures inside InitializeCertPinning. Its catch wraps this, like every
        /// other error there, into a network exception.
        /// </summary>
        public class CertPinningSetupException : ZalmevikException {
            public CertPinningSetupException(string mesg)
                : base(mesg) {
            }
        }

        #region constant values
        private static string DEV_PUBLIC_KEY = "3082020A0282020100B15077322FEBF8D4C8410298CCD37E84AEE888C4283EB83E41990D883FCECBD9E6410CFE1D7AACD0E4789B1815508B321CF98B556B6D3382EB4FE675292EC72CC2DDE06D58BAE8F883634EE6A7468861EB2F7CF4FE4C8324F651EE0016A51A5E5155BF5DB876A8BE05E268F0A58E809FAC1D552E5BBB6E680AC625D2F100FF5886705E995F3B2B04CFD2745E66921D13DC690A783928B1C7A27B5309831B6A2B49F23817FD9A9E5433B074B35473F9C09E884B83295FF9939EAD40C7A0999BE3D96F86B3F6B4625C514075433DEBA97D1ED7D1D16A9F46DB93B05226B3DB3B6C3983EC294E915312646B1BDA38F3B3FF85B2D72B05810B763AA0A53BE0FE4D981E36A2D02D1355EBA0AA0354861DF0F80CA3ABAFA6DE07A1D75B047F5FCEF3C6E651593BE8EE7A3ECD296086188334F08F70F937587FE6B9EC32155CBF5A47BF0958CB656095D2FCC6F0435E2AF68E00150753E9A400BCC2ADDEA7C7E161D25D27EB1DE24B233E59E701C9CE82A3FCB8D8501DFDE2FFDBB084C22798AF1D7068BFE2DAA67CD5B5B7121A6241D5F7377F69AAB44C234D96F052FE90915DE18797B5999AB58E612BA68893A2322681002B29C35A6D5CB5B4EED9A8FD5E22FE1B722456D66FF881C3DBB020713700207D94F897BD79A7FA231FFC162EBDD5B76E163C07CB54AE1EA44247F4165B91F172C4C18F984B16279422EAC12DD83195A36F0203010001";
        private static string PROD_PUBLIC_KEY = "3082020A0282020100E0225384FFFCF42563EE8FE39F89AE18CBB120DDAB0959A3A68FE2F8B4A03F9C062AF3873602F961BE1141C15396D50568E9F0B335BCF5A6B8486205B2F1B85FFDA57C0C0687FC619587293B979AA565A33851F8BF7D4F3088A739467B72FB65A590041B157151B53F44F5E7D2016AFA0A92EEF150FBC5002BBA74F107C7DD51A8679FDB32BF9E8D82ED9CC6658D3F9305AE9421613593BCBF65B8F0F4A0318708D46B83E2DA505E9C0753223614B58A39E5359AA1E6A210067B60E0DBEB52010EB6BF178DC855472807860033E28BAAC07477349E535FC81160BA7D2C72307D7A9EA1BEB9F21EA509360912417EC27D8C79E3C7DB5A2979CF1851BDDB6188AE7C52710F0AA13008CBCBC122470B7058F1663374C957D8B0A68CE445A25801EF5E1145207E08F0C68558AF1729ADC264814D9A3CB2100EDE22805D9C8CBD8B38A613E2E6A9675103E985B532FCF6958785BFC03AA079DA243548BF08D3C7D8C76F8875994091AD34FF296E23DF9EC62CCDB562555D46806575ACF186D2A294F7DABDC406A310E7FA294C19F19A7CAD4B2D74431ABA75826ECB7A62DDFEB60658F2F42A2BD3AFA014C1677C1EC44AD245FFBF313581017DA149DCB6889C208B8801BD4AEB1B947B44900E9DF5BAB5EC0E6DAD58F182F0872E0D0E447ABBFA536A95A925F683A82C6817C34F7D98F17E2F48DAD08EED8B624E214E225DEA3880A30203010001";
        #endregion

        private class ServerCertResult {
            [JsonProperty("HostCertificatePinningDisabled")]
            public bool HostCertificatePinningDisabled { get; set; }
            [JsonProperty("ServerCertInfo")]
            public ServerCertInfo ServerCertInfo { get; set; }
            [JsonProperty("ServerCertInfoList")]
            public List<SecureHttpClient.ServerCertInfo> ServerCertInfoList { get; set; }
            /// <summary>
            /// A non-empty ServerCertInfoList wins. Otherwise a lone ServerCertInfo is wrapped into
            /// a one-item list. With neither present the result is null, which later makes
            /// validation throw.
            /// </summary>
            public List<SecureHttpClient.ServerCertInfo> GetCertificates() {
                if (ServerCertInfoList != null && ServerCertInfoList.Count > 0) {
                    return ServerCertInfoList;
                }
                else if (ServerCertInfo == null) {
                    return null;
                }
                return new List<SecureHttpClient.ServerCertInfo> { ServerCertInfo };
            }
        }
        private class ServerCertInfo {
            [JsonProperty("Thumbprint")]
            public string Thumbprint { get; set; }
            [JsonProperty("PublicKey")]
            public string PublicKey { get; set; }
        }
        private string SignerKey { get { return AgentSettings.CertPinningTestMode ? DEV_PUBLIC_KEY : PROD_PUBLIC_KEY; } }

        private string m_tenant;
        private WebRequestHandler m_handler;

        //for cert pinning
        private bool m_hostCertificatePinningDisabled;
        /// <summary>
        /// Stays null when setup returns early; the validation callback treats null as not
        /// initialized.
        /// </summary>
        private List<ServerCertInfo> m_hostCertificates;

        /// <summary>
        /// 1. This must be called after network is available.
        /// 2. The handler may be changed with proxy setting after init.
        /// It is suggested to create a new client in this case.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="disposeHandler"></param>
        /// <param name="tenant"></param>
        public SecureHttpClient(WebRequestHandler handler, bool disposeHandler, string tenant)
            : base(handler, disposeHandler) {
            m_handler = handler;
            m_tenant = tenant;
            m_hostCertificatePinningDisabled = false;
            // Setup runs before the callback is registered and uses its own handler, so the fetch
            // that gets the pins is not itself pinned. Any setup failure escapes the constructor
            // as the wrapped network exception.
            InitializeCertPinning();
            handler.ServerCertificateValidationCallback += ValidateServerCertificateHandler;
        }
        public void InitializeCertPinning() {
            Log.Verbose("Initilizing client cert pinning...");
            // With this switch set, the method returns before m_hostCertificates is filled,
            // leaving it null. The callback checks the same switch to skip pinning.
            if (AgentSettings.DisableCertPinning) {
                Log.Verbose("Client cert pinning is disabled.");
                return;
            }
            // Send GET from HttpClient first
            // to precheck certificate by OS standard mechanism before the secure process
            var cookieContainer = new CookieContainer();
            // A fresh handler with its own cookie container but m_handler's proxy settings. The
            // client owns it, and both are disposed when the block ends.
            using (var fetchHandler = new WebRequestHandler {
                CookieContainer = cookieContainer,
                Proxy = m_handler.Proxy,
                UseProxy = m_handler.UseProxy
            })
            using (var httpClient = new HttpClient(fetchHandler, true)) {

                try {
                    httpClient.Timeout = AgentSettings.HttpTimeout;

                    SignedServerCertResponse signedServerCertResponse = httpClient.GetSignedHostCert(m_tenant);
                    if (!signedServerCertResponse.Success) throw new CertPinningSetupException(String.Format("Failed to get signed server cert, error={0}", signedServerCertResponse.ErrorCode));

                    string isSigned = signedServerCertResponse.Result;
                    SignedCms signedCms = new SignedCms();
                    // Result must be Base64 of a CMS SignedData blob. Malformed text or data
                    // throws here and ends in the catch below.
                    Byte[] encodedBytes = Convert.FromBase64String(isSigned);
                    signedCms.Decode(encodedBytes);
                    //Verifies that the signature is formed by the certificate content. 
                    //Does not check the expiry status of the certificate.
                    signedCms.CheckSignature(true);
                    if (signedCms.SignerInfos.Count == 0) throw new CertPinningSetupException("Server connection validation failed. No validate signer info found.");

                    X509Certificate2 cert = signedCms.SignerInfos[0].Certificate;
                    // CheckSignature(true) checks only the signature against the embedded signer
                    // certificate, not its trust chain. So the first signer's public key, as the
                    // hex string GetPublicKeyString returns, must equal SignerKey exactly.
                    if (cert.GetPublicKeyString() != SignerKey) throw new CertPinningSetupException("Server connection validation failed.");

                    // The pinning flag and certificate list come only from this verified UTF-8
                    // JSON content.
                    string content = Encoding.UTF8.GetString(signedCms.ContentInfo.Content);
                    var result = JsonConvert.DeserializeObject<ServerCertResult>(content);
                    Log.Verbose("HostCertificatePinningDisabled: {0}", result.HostCertificatePinningDisabled);

                    m_hostCertificatePinningDisabled = result.HostCertificatePinningDisabled;
                    m_hostCertificates = result.GetCertificates();
                }
                catch (Exception e) {
                    // Every failure, including signature errors and CertPinningSetupException, is
                    // rethrown as the exception GenerateExceptionForNetwork builds for this
                    // tenant.
                    throw WebProblemException.GenerateExceptionForNetwork(m_tenant, string.Empty, e);
                }
            }
        }
        /// <summary>
        /// Returning false fails the TLS handshake. System chain or name errors reject first, even
        /// when pinning is off. Next, either disable flag accepts. Last, the certificate must match
        /// a stored entry.
        /// </summary>
        public bool ValidateServerCertificateHandler(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            Log.Verbose("Validating server cert...");
            //Check System SSL Certificate error
            if (sslPolicyErrors != SslPolicyErrors.None) {
                Log.Error("System SSL Certificate validation error: {0}", sslPolicyErrors);
                return false;
            }

            //Custom Cert Pinning validation
            if (m_hostCertificatePinningDisabled || AgentSettings.DisableCertPinning) {
                Log.Verbose("Client cert pinning is disabled.");
                return true;
            }
            // Reached if setup was skipped under DisableCertPinning and that setting is now
            // cleared, or if the server sent no certificate entry.
            if (m_hostCertificates == null) {
                throw new ZalmevikException("Cert validation is not initialized");
            }
            X509Certificate2 hostCertificate = new X509Certificate2(cert);
            // The key bytes are Base64-encoded and compared with PublicKey, and the uppercase hex
            // Thumbprint with Thumbprint. Both are case-sensitive and must match within the same
            // entry.
            var hostPublicKey = Convert.ToBase64String(hostCertificate.GetPublicKey());
            foreach (var serverCert in m_hostCertificates) {
                if (hostPublicKey == serverCert.PublicKey && hostCertificate.Thumbprint == serverCert.Thumbprint) {
                    Log.Verbose("Server cert matched.");
                    return true;
                }
            }
            Log.Error("Server cert not matched.");
            return false;
        }
    }
}
