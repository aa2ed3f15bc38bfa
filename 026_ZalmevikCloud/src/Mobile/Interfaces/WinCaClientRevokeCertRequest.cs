namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Serial number wins over thumbprint when both are filled in, so fill in only the one meant to
    /// identify the certificate.
    /// </summary>
    public class WinCaClientRevokeCertRequest
    {
        /// <summary>
        /// The Certificate Authority Configuration to be used when requesting a new certificate.
        /// From this string, a valid .NET CertificateAuthority object will be constructured and
        /// used by the Web Enrollment Process.  The Certificate Authority Config string usually
        /// follows the following format -
        /// Example: ComputerName\CAName
        /// </summary>
        public string CertAuthorityConfig { get; set; }

        /// <summary>
        /// Serial number of the cert to be revoked. This field has the higher priority than 
        /// CertThumbprint if both are filled in.
        /// </summary>
        public string CertSerialNumber { get; set; }

        /// <summary>
        /// Thumbprint of the cert to be revoked. Used only if CertSerialNumber is missing.
        /// </summary>
        public string CertThumbprint { get; set; }

        public override string ToString()
        {
            return string.Format("CertAuthorityConfig: {0}, CertSerialNumber: {1}, CertThumbprint: {2}",
                this.CertAuthorityConfig, this.CertSerialNumber, this.CertThumbprint);
        }
    }
}
