namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Result of a CSR submission; RequestId lets a pending request be polled later through
    /// WinCaPollRequest.
    /// </summary>
    public class WinCaCsrResponse
    {
        /// <summary>
        /// It contains Base64 representation of the X509 certificate including header and trailer
        /// </summary>
        public string Base64EncodedCert;

        public WinCaClientErrorState ErrorState;  

        public string ErrorMessage;

        public string RequestId;

        /// <summary>
        /// Reports only whether a certificate is present and leaves out RequestId and the
        /// certificate body.
        /// </summary>
        public override string ToString()
        {
            return string.Format("IsCertSet: {0}, ErrorState: {1}, ErrorMessage: {2}",
                !string.IsNullOrWhiteSpace(this.Base64EncodedCert), this.ErrorState, this.ErrorMessage);
        }
    }
}
