namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// The Status codes the audit store's SessionDataIntegrityStatusGet procedure returns for a
    /// session (1 to 7; -1 and 0 mean there is nothing to report).
    /// </summary>
    enum SessionDataIntegrityState
    {
        Warning_IntegrityCheckIsNotEnabled = 1,
        Warning_SessionNotFound = 2,
        Error_FinalThumbprintIsNull = 3,
        Error_FinalThumbprintIsNotValid = 4,
        Error_ThumbprintIsNull = 5,
        Error_ThumbprintIsNotValid = 6,
        Error_UnknownErrorFound = 7
    }
}
