namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Agent State
    /// </summary>
    public enum AgentState : byte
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
        /// Agent not in audit store scope
        /// </summary>
        AgentNotInAuditStoreScope = 6,

        /// <summary>
        /// Collector not connected
        /// </summary>
        CollectorNotConnected = 7,

        /// <summary>
        /// Spool partition full
        /// </summary>
        SpoolPartitionFull = 8,

        /// <summary>
        /// Running
        /// </summary>
        Running = 9,
        
        /// <summary>
        /// Initialized
        /// </summary>
        Initialized = 10,

        /// <summary>
        /// Waiting for signed certificate to be deployed to Unix machine
        /// </summary>
        AwaitingCertificate = 11,
    }
}
