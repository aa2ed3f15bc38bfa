/*
 * Results of a certificate template operation. The default value 0 is Failed, not Success.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum CertificateTemplateErrorCode
    {
        Failed = 0,
        Success = 1,
        DcNotFound = 2,
        CertAuthorityNotFound = 3
    }
}
