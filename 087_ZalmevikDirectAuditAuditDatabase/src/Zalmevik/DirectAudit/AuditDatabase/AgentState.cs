namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Agent states stored as single bytes; the numbers are stored values, so existing members must
    /// not be renumbered.
    /// </summary>
    public enum AgentState : byte
    {
        /// <summary>Unknown state (agent never registered)</summary>
        Unknown = 0,
        /// <summary>Audit agent is stopped</summary>
        Stopped = 1,
        /// <summary>Audit agent is initializing</summary>
        Initializing = 2,
        /// <summary>Audit agent is determining its installation</summary>
        DeterminingInstallation = 3,
        /// <summary>Audit agent installation could not be found</summary>
        InstallationNotConfigured = 4,
        /// <summary>Audit agent is determining its audit store</summary>
        DeterminingAuditStore = 5,
        /// <summary>Audit agent's machine not in audit store's scopes</summary>
        AgentNotInAuditStoreScope = 6,
        /// <summary>Audit agent failed to connect to the collector</summary>
        CollectorNotConnected = 7,
        /// <summary>Audit agent spool partition is full</summary>
        SpoolPartitionFull = 8,
        /// <summary>Audit agent is up and running</summary>
        Running = 9,   
        /// <summary>Audit agent state after initialized, but not used now</summary>
        Initialized = 10
    }
    /// <summary>
    /// Kind of managed machine; 0 is the default value and means the type is unknown.
    /// </summary>
    public enum AgentType : byte
    {
        /// <summary>Unknown type</summary>
        Unknown = 0,
        /// <summary>Windows managed machine</summary>
        Windows = 1,
        /// <summary>Unix managed machine</summary>
        Unix = 2
    }
}
