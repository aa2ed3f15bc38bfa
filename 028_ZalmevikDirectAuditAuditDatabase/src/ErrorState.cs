namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Various error states for dealing with packing and unpacking messages as we move them around
    /// </summary>
    public enum ErrorState : byte
    {
        /// <summary>
        /// Internal Error
        /// </summary>
        InternalError = 1,

        /// <summary>
        /// Access denied
        /// </summary>
        AccessDenied = 127,

        /// <summary>
        /// Trying to Remove Invalid Manager
        /// </summary>
        InvalidManagerRemove = 126,

        /// <summary>
        /// Missing session record
        /// </summary>
        MissingSessionRecord = 125,

        /// <summary>
        /// Incompatible Client Version the Major Difference
        /// </summary>
        IncompatibleMajorOlderClientVersion = 124,

        /// <summary>
        /// Incompatible Client Version the Major Difference
        /// </summary>
        IncompatibleMajorNewerClientVersion = 123,

        /// <summary>
        /// Incompatible Client Version the Minor Difference
        /// </summary>
        IncompatibleMinorNewerClientVersion = 122,

        /// <summary>
        /// Unsupported product category
        /// </summary>
        UnsupportedProductCategory = 115,

        /// <summary>
        /// Product and category not specified
        /// </summary>
        ProductSpecificationRequired = 114,

        /// <summary>
        /// No audit store found
        /// </summary>
        NoAuditStoreFound = 113,
    }
}
