namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{

    #region AuditManagementServerStatus
    public enum AuditManagementServerStatus
    {
        /// <summary>
        /// Up is zero, the default for an unset field.
        /// </summary>
        Up,
        Down,
        Unknown
    }
    #endregion
}
