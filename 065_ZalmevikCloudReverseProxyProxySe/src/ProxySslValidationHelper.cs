using Zalmevik.Cloud.ReverseProxy.Interfaces;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using log4net;

namespace Zalmevik.Cloud.ReverseProxy.ProxyService
{
    /*
     * Reverse proxy service and reverse proxy web interface need to support "remote" SSL.
     * In SSL, the validation API requires the callback method, and the mechanism returns
     * accurate sslPolicyErrors, as well as the certificate chain.  However, all proxies
     * reside behind a firewall, so the cloud has to retrieve this info through the tunnel.
     */
    public static class ProxySslValidationHelper
    {
        private static ILog s_logger;

        static ProxySslValidationHelper()
        {
            s_logger = LogManager.GetLogger(typeof(ProxySslValidationHelper).Name);
        }

        /// <summary>
        /// Builds the record and its verdict. cert must be non-null, since it is both logged and
        /// wrapped. The chain is stored by reference, not copied.
        /// </summary>
        public static SslEndpointInfo CreateAndValidateSslEndpointInfo(X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors, string hostUri, string tenantId, string proxyUuid)
        {
            SslEndpointInfo info = new SslEndpointInfo();
            info.HostUri = hostUri;
            s_logger.DebugFormat("{0} presented certificated: {1}", hostUri, cert.ToString());
            // Wrapped as X509Certificate2 because the cloud check takes that type.
            info.HostCertificate = new X509Certificate2(cert);
            info.CertChain = chain;
            info.PolicyErrors = policyErrors;
            if (info.PolicyErrors == SslPolicyErrors.None)
            {
                s_logger.DebugFormat("Cloud says this cert is good!");
                info.ValidationResult = ValidationResult.Validated;
            }
            else
            {
                // The cloud is only asked when the name-mismatch bit is present in the errors.
                if (info.PolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
                {
                    // A null proxyUuid is logged as "<any>".
                    s_logger.DebugFormat("Cloud says this cert is invalid with errors: {0} => Asking proxy {1} the same question.", policyErrors.ToString(), proxyUuid?? "<any>");
                    var val = ValidateHostCertificateViaCloud(info.HostCertificate, tenantId, proxyUuid);
                    s_logger.DebugFormat("Proxy says: {0}", val);
                    // Cloud knows about this cert
                    if (val == ValidationResult.Validated)
                    {
                        // In this case the proxies now, nominally, trust the cert
                        info.PolicyErrors &= ~SslPolicyErrors.RemoteCertificateNameMismatch;
                    }
                }

                // The chain-error field is set whenever that bit is present, whatever the final
                // verdict.
                if (info.PolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
                {
                    info.RemoteCertificateChainErrors = true;
                }

                // Any error bit still set gives Invalid. NameMismatch is chosen only when the
                // errors have been cleared to zero in this branch.
                if (info.PolicyErrors != SslPolicyErrors.None)
                {
                    info.ValidationResult = ValidationResult.Invalid;
                }
                else
                {
                    info.ValidationResult = ValidationResult.NameMismatch;
                }
            }
            return info;
        }

        private static ValidationResult ValidateHostCertificateViaCloud(X509Certificate2 cert, string tenantId, string proxyUuid)
        {
            // Always answers Invalid, so the cloud path never changes PolicyErrors.
            return ValidationResult.Invalid;
        }
    }
}
