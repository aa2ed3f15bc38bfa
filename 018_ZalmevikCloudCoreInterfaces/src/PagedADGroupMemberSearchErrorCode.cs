namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Success is 0 here, unlike CertificateTemplateErrorCode, where 0 means Failed.
    /// </summary>
    public enum PagedADGroupMemberSearchErrorCode
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// Generic error
        /// </summary>
        GenericError = 1
    }
}
