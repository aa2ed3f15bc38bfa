namespace Zalmevik.Cloud.Mobile.Interfaces
{
    public class WinCaPollRequest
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
        /// Identifier returned in WinCaCsrResponse.RequestId, used to poll a submission still
        /// pending approval.
        /// </summary>
        public string RequestId { get; set; }

        public override string ToString()
        {
            return string.Format("CertAuthorityConfig: {0}, RequestId: {1}",
                this.CertAuthorityConfig, this.RequestId);
        }
    }
}
