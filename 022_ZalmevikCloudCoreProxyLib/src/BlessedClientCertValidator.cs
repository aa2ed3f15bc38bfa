/*
 * Validates a client X.509 certificate in three stages. First it checks chain trust in the machine
 * context with revocation ignored. Next it runs a separate online revocation check that fails only
 * on an explicit Revoked status. Last it searches the enhanced key usage extensions for one fixed
 * OID. Trust and revocation failures are logged and rethrown, and a missing OID is logged and
 * raised as SecurityTokenValidationException.
 */
using System;
using System.Linq;
using System.ServiceModel.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class BlessedClientCertValidator : X509CertificateValidator
    {
        static BlessedClientCertValidator() { }

        public BlessedClientCertValidator() { }

        /// <summary>
        /// Static, so one setting governs debug logging for every validator instance.
        /// </summary>
        private static bool s_logValidationInfo = false;
        public static bool LogValidationInfo
        {
            get { return s_logValidationInfo; }
            set { s_logValidationInfo = value; }
        }

        public override void Validate(X509Certificate2 certificate)
        {
            var logger = LogManager.GetLogger("BlessedClientCertValidator");
            if (s_logValidationInfo)
            {
                logger.Debug("Validating certificate: " + certificate.Subject + " issued by: " + certificate.Issuer);
            }

            try
            {
                // Check trusted cert chain
                X509ChainPolicy policy = new X509ChainPolicy()
                {
                    RevocationMode = X509RevocationMode.NoCheck
                };
                // Throws if the chain does not lead to a trusted root; revocation is left to the
                // step below.
                X509CertificateValidator.CreateChainTrustValidator(true, policy).Validate(certificate);

                // Revocation is checked apart from trust: a revoked certificate fails, while one
                // whose revocation status cannot be learned (no or unreachable CRL) still passes.
                using (X509Chain chain = new X509Chain(true))
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    // The Build return value is not checked; only the Revoked flag in ChainStatus
                    // is acted on, so other chain problems found here do not fail validation.
                    chain.Build(certificate);
                    if (chain.ChainStatus.Any(status => status.Status == X509ChainStatusFlags.Revoked))
                    {
                        throw new SecurityTokenValidationException("The certificate is revoked");
                    }
                }
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Unable to validate certificate's trust chain: {0}", e);
                // A bare throw rethrows the original exception with its stack trace intact after
                // logging it.
                throw;
            }

            bool foundExtension = false;
            String bladeCertOID = "1.3.6.1.4.1.37744.1.1"; // Blessed extension in .crt

            // Only enhanced key usage extensions are examined. The break below leaves only the
            // inner loop, so the remaining extensions are still visited but cannot undo a match.
            X509ExtensionEnumerator e1 = certificate.Extensions.GetEnumerator();
            while (e1.MoveNext())
            {
                X509Extension enh = e1.Current;
                if (!(enh is X509EnhancedKeyUsageExtension))
                {
                    continue;
                }

                OidEnumerator e2 = ((X509EnhancedKeyUsageExtension)enh).EnhancedKeyUsages.GetEnumerator();
                while (e2.MoveNext())
                {
                    Oid oid = e2.Current;
                    if (oid != null && oid.Value == bladeCertOID)
                    {
                        foundExtension = true;
                        break;
                    }
                }
            }

            if (!foundExtension)
            {
                logger.ErrorFormat("Unable to validate certificate's extension oid - missing 'blessed' service extension, Subject: {0} Issuer: {1}", certificate.Subject, certificate.Issuer);

                throw new SecurityTokenValidationException("Not a blessed cert - missing extension oid");
            }
        }
    }
}
