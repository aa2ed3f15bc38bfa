namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Indicates the type of a database.
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// Indicates a management database.
        /// </summary>
        Management,

        /// <summary>
        /// Indicates an audit database.
        /// </summary>
        Audit,

        /// <summary>
        /// Indicates a reporting database.
        /// </summary>
        Reporting,
    }
}
