/*
 * Lists the result codes of a certificate enrollment attempt as plain integers.
 */
namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Result codes of a certificate enrollment.
    /// </summary>
    public enum CertEnrollmentErrorCode
    {
        /// <summary>
        /// Failed is 0, so a default-initialized value reads as failure rather than Success.
        /// </summary>
        Failed                      = 0,
        Success                     = 1,
        InvalidArgument             = 2,
        CertAuthorityNotFound       = 3,
        CertTemplateNotSet          = 4,
        CertSignerInvalidOrNotFound = 5,
        CertSigningRequestNotFound  = 6,
        CertIssuingFailed           = 7,
        CertRequestorInvalid        = 8,
        AgentAuthenticationFailed   = 9,
        DuplicateRequest            = 10,
        DerivedCredentialTemplateNameInvalid = 11
    }
}
