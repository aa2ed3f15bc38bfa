namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{

    #region AuditManagementServerStatus
    public enum AuditManagementServerStatus
    {
        /// <summary>
        /// Connected is zero, the default for an unset field.
        /// </summary>
        Connected,
        Disconnected,
        Unknown
    }
    #endregion
}
