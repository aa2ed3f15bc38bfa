namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Collector State
    /// </summary>
    public enum CollectorState : byte
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Stopped
        /// </summary>
        Stopped = 1,

        /// <summary>
        /// Initializing
        /// </summary>
        Initializing = 2,

        /// <summary>
        /// Determining installation
        /// </summary>
        DeterminingInstallation = 3,

        /// <summary>
        /// Installation not configured
        /// </summary>
        InstallationNotConfigured = 4,

        /// <summary>
        /// Determining audit store
        /// </summary>
        DeterminingAuditStore = 5,

        /// <summary>
        /// Collector not in audit store scope
        /// </summary>
        CollectorNotInAuditStoreScope = 6,

        /// <summary>
        /// Audit store not connected
        /// </summary>
        AuditStoreNotConnected = 7,

        /// <summary>
        /// Address in use
        /// </summary>
        AddressInUse = 8,

        /// <summary>
        /// Running
        /// </summary>
        Running = 9,

        /// <summary>
        /// Audit store disk space low
        /// </summary>
        AuditStoreDiskSpaceLow = 10,

        /// <summary>
        /// Audit store not compatible
        /// </summary>
        AuditStoreNotCompatible = 11,

        /// <summary>
        /// Audit store full
        /// </summary>
        AuditStoreFull = 12,
    }
}
