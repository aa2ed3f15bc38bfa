namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Indicates the supported session types in an audit store database.
    /// </summary>
    public enum AuditStoreDatabaseType
    {
        /// <summary>
        /// Supports both Windows and UNIX audit session
        /// </summary>
        WindowsAndUnix = 1,

        /// <summary>
        /// Supports only UNIX session
        /// </summary>
        Unix
    }
}
