namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// CCC Service run time state.
    /// </summary>
    public enum CollectorState : byte
    {
        /// <summary>
        /// An unknown error occurred in determining the collector state.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Collector service stopped running.
        /// </summary>
        Stopped = 1,
        /// <summary>
        /// Collector service is initializing.
        /// </summary>
        Initializing = 2,
        /// <summary>
        /// Collector service is loading information about its installation.
        /// </summary>
        DeterminingInstallation = 3,
        /// <summary>
        /// Collector installation has not been configured.
        /// </summary>
        InstallationNotConfigured = 4,
        /// <summary>
        /// Collector service is loading information about its selected Audit Store.
        /// </summary>
        DeterminingAuditStore = 5,
        /// <summary>
        /// Collector is not in the audit store scope.
        /// </summary>
        /// <remarks>Added as 26337</remarks>
        CollectorNotInAuditStoreScope = 6,
        /// <summary>
        /// Collector is unable to connect to is Audit Store.
        /// </summary>
        AuditStoreNotConnected = 7,
        /// <summary>
        /// Collector is unable to listen on configured port because port is already in use.
        /// </summary>
        AddressInUse = 8,
        /// <summary>
        /// Collector is running.
        /// </summary>
        Running = 9,
        /// <summary>
        /// Collector is unable to store data because Audit Store Disk is full.
        /// </summary>
        AuditStoreDiskSpaceLow = 10,
        /// <summary>
        /// Collector can not connect to Audit Store because of Audit Store version is not compatible with collector.
        /// </summary>
        AuditStoreNotCompatible = 11,
        /// <summary>
        /// Audit Store disk is full.
        /// </summary>
        AuditStoreFull = 12,
    }
}
