namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Failed is 0, so a default-initialized response reads as a failure.
    /// </summary>
    public enum WinCaClientErrorState
    {
        /// <summary>
        /// General Failure 
        /// </summary>
        Failed = 0,

        /// <summary>
        /// Cert has been issued successfully
        /// </summary>
        Success = 1, 

        /// <summary>
        /// Bad/Invalid Argument
        /// </summary>
        InvalidArgument = 2,

        /// <summary>
        /// Cert Authority Config is not a valid server/name
        /// </summary>
        CertAuthorityNotFound = 3,

        /// <summary>
        /// Cert Template Name is null or empty
        /// </summary>
        CertTemplateNotSet = 4,

        /// <summary>
        /// Cert signer is null or could not find valid signing certificate
        /// </summary>
        CertSignerInvalidOrNotFound = 5, 

        /// <summary>
        /// Failed to issue certificate from Certificate Authority
        /// </summary>
        CertIssuanceFailed = 6,

        /// <summary>
        /// CSR has been accepted and wait for approval
        /// </summary>
        PendingApproval = 7,

        CaGatewayAgentAuthenticationFailed = 8,

        DuplicateRequest = 9
    }
}
