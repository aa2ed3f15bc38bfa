namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Indicates the state of an audit Agent.
    /// </summary>
    public enum AgentState : byte
    {
        /// <summary>
        /// An unknown error occurred in determining the agent state.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The agent service stopped running.
        /// </summary>
        Stopped = 1,

        /// <summary>
        /// Agent service is initializing.
        /// </summary>
        Initializing = 2,

        /// <summary>
        /// Agent service is loading information about its installation.
        /// </summary>
        DeterminingInstallation = 3,

        /// <summary>
        /// Agent installation has not been configured.
        /// </summary>
        InstallationNotConfigured = 4,

        /// <summary>
        /// Agent service is loading information about its selected Audit Store.
        /// </summary>
        DeterminingAuditStore = 5,

        /// <summary>
        /// Agent is not in the Collector's audit store manage scope.
        /// </summary>
        AgentNotInAuditStoreScope = 6,

        /// <summary>
        /// Agent is unable to connect to Collector.
        /// </summary>
        CollectorNotConnected = 7,

        /// <summary>
        /// Agent is unable to store data due to the Spool partition being full.
        /// </summary>
        SpoolPartitionFull = 8,

        /// <summary>
        /// Agent is running.
        /// </summary>
        Running = 9,

        /// <summary>
        /// Agent is initialized.
        /// </summary>
        Initialized = 10,
    }
}
