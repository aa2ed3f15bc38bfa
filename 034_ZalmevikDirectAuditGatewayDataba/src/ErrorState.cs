namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Current state of the service.
    /// </summary>
    public enum ErrorState : byte
    {
        /// <summary>
        /// Access denied by management service.
        /// </summary>
        AccessDenied = 0x7f,

        /// <summary>
        /// Attempt to delete the last management service.
        /// </summary>
        InvalidManagerRemove = 0x80,

        /// <summary>
        /// Audit store version is newer than console version. Console version is too old.
        /// </summary>
        IncompatibleMajorNewerAuditStoreVersion = 0x79,

        /// <summary>
        /// Audit store version is older than console version. Audit store version is too old.
        /// </summary>
        IncompatibleMajorOlderAuditStoreVersion = 0x78,

        /// <summary>
        /// Audit store version is different with console version. Audit store version is too old. 
        /// But user can continue in limited functionality mode.
        /// </summary>
        IncompatibleMinorOlderAuditStoreVersion = 0x77,

        /// <summary>
        /// Console version is older than management service version. Console version is too old.
        /// </summary>
        IncompatibleMajorOlderClientVersion = 0x76,

        /// <summary>
        /// Console version is newer than management service version. Management service version is too old.
        /// </summary>
        IncompatibleMajorNewerClientVersion = 0x75,

        /// <summary>
        /// Console version is different with management service version. Management service version is too old.
        /// But user can continue in limited functionality mode.
        /// </summary>
        IncompatibleMinorNewerClientVersion = 0x74,

        /// <summary>
        /// Product category not supported. For example, some old management services only know about Network Monitor,
        /// don't know about DirectAudit. In this case, we can't continue. 
        /// </summary>
        UnsupportedProductCategory = 0x73,

        /// <summary>
        /// Service should specify product.
        /// </summary>
        ProductSpecificationRequired = 0x72,

        /// <summary>
        /// Any query on audit store, when the database is offline.
        /// </summary>
        NoAuditStoreFound = 0x71,

        /// <summary>
        /// An embedded error was reported.
        /// </summary>
        EmbeddedError = 2,

        /// <summary>
        /// An internal error occurred.
        /// </summary>
        InternalError = 1
    }
}
