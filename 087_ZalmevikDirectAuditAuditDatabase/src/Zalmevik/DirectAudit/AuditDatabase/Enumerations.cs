/*
 * Declares the value sets the audit database code uses for packet kinds, session review status and
 * lifecycle state, session platform, collector state, database kind and error codes. Several of
 * these enums are byte-backed, so their values must stay within 0 to 255.
 */
namespace Zalmevik.DirectAudit.AuditDatabase
{
    public enum PacketType
    {
        Unknown = 0,
        ResizeWindow = 1,
        StandardIn = 2,
        StandardOut = 3,
        StandardError = 4,
    }

    public enum SessionStatus : byte
    {
        None = 0,
        ToBeReviewed =1,
        Reviewed = 2,
        PendingForAction = 3,
        KeepForever = 4,
    }

    public enum SessionState
    {
        /// <summary>
        /// Unknown is -1 and the unnamed members that follow count up from InProgress, so
        /// Terminated is 1, Disconnected 2 and Completed 3.
        /// </summary>
        Unknown = -1,
        InProgress = 0,
        Terminated,
        Disconnected,
        Completed,
    }

    public enum SessionType : byte
    {
        /// <summary>
        /// Both values are explicit, so listing Unix before Windows does not change either number.
        /// </summary>
        Unix = 2,
        Windows = 1,
    }

    public enum CollectorState : byte
    {
        Unknown = 0,
        Stopped = 1,
        Initializing = 2,
        DeterminingInstallation = 3,
        InstallationNotConfigured = 4,
        DeterminingAuditStore = 5,
        CollectorNotInAuditStoreScope = 6,
        AuditStoreNotConnected = 7,
        AddressInUse = 8,
        Running = 9,
        AuditStoreDiskSpaceLow = 10,
        AuditStoreNotCompatible = 11,
        AuditStoreFull = 12,
    }

    public enum DatabaseType
    {
        Management,
        Audit
    }

    public enum ErrorState : byte
    {
        AccessDenied = 127,
        InvalidManagerRemove = 126,
        MissingSessionRecord = 125,
        IncompatibleMajorOlderClientVersion = 124,
        IncompatibleMajorNewerClientVersion = 123,
        IncompatibleMinorNewerClientVersion = 122,
        UnsupportedProductCategory = 115,
        ProductSpecificationRequired = 114,
        NoAuditStoreFound = 113,
        InternalError = 1
    }
}
