namespace Zalmevik.Cloud.Mobile.Interfaces
{
    public class WinCaClientCsrRequest
    {
        /// <summary>
        /// It could be full CSR data structure in the following format -
        ///     -----BEGIN NEW CERTIFICATE REQUEST-----
        ///     ... CSR DATA in Base64 ...
        ///     -----END NEW CERTIFICATE REQUEST-----
        /// Or it could be just CSR data in the Base64 format by stripping off the header and trailer.
        /// </summary>
        public string CertSigningRequest { get; set; }

        /// <summary>
        /// Certificate template name to be used when requesting a new certificate.
        /// It is optional unless ENROLLMENT_AGENT request template name is being used.
        /// </summary>
        public string UserCertTemplateName { get; set; }

        /// <summary>
        /// The Certificate Authority Configuration to be used when requesting a new certificate.
        /// From this string, a valid .NET CertificateAuthority object will be constructured and
        /// used by the Web Enrollment Process.  The Certificate Authority Config string usually
        /// follows the following format -
        /// Example: ComputerName\CAName
        /// </summary>
        public string CertAuthorityConfig { get; set; }

        /// <summary>
        /// Used for a high privileged user to request a certificate for someone else. (In this case, 
        /// requestor is likely to be an ENROLLMENT_AGENT)
        /// </summary>
        public string RequestorName { get; set; }

        /// <summary>
        /// It is optional unless ENROLLMENT_AGENT is going to be used. In which case, the configured
        /// Enrollment Agent Certificate Template will be used as one of the signer certificates to
        /// request the certificate.
        /// </summary>
        public string EnrollmentAgentTemplateName { get; set; }

        /// <summary>
        /// Setting the thumbprint will instruct signing agent to search client store matching the
        /// certificate with this thumbprint. Signing agent will use matched certificate to sign the
        /// certificate request as enrollment agent.
        /// This field would be added for future use. It will be ignored now.
        /// </summary>
        public string EnrollmentAgentThumbprint { get; set; }

        /// <summary>
        /// Logs only whether a CSR is present, never the CSR text itself, to keep log lines short.
        /// </summary>
        public override string ToString()
        {
            return string.Format("IsCsrSet: {0}, UserCertTemplateName: {1}, CertAuthorityConfig: {2}, " +
                "RequestorName: {3} EnrollmentAgentTemplateName: {4}, EnrollmentAgentThumbprint: {5}",
                !string.IsNullOrWhiteSpace(this.CertSigningRequest), this.UserCertTemplateName,
                this.CertAuthorityConfig, this.RequestorName, this.EnrollmentAgentTemplateName,
                this.EnrollmentAgentThumbprint);
        }
    }
}
