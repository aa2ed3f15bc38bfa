namespace Zalmevik.Server.Common.Discovery
{
    /// <summary>
    /// The discovery options.
    /// </summary>
    public enum DiscoveryOption
    {
        /// <summary>
        /// Explicitly starting at 0 fixes the numbering; inserting a value in the middle would
        /// shift every later numeric value.
        /// </summary>
        AddExcludedLocalAccounts = 0,
        ConnectorWorkerThreadCount,
        DebugLogging,
        DrainQueueTimeout,
        ExcludedLocalAccounts,
        MaxAddressesInBucket,
        MaxProbingQueueSize,
        PermittedConnectors,
        PortCheckTimeout,
        ProbeTimeout,
        ProbingBucketSize,
        ProbingConnectorWorkerThreadCount,
        RpcTimeout,
        SearchTimeout,
        SkipCaseInsensitiveMatch,
        WorkerCount,
        VerboseLoggingEnabled,
        PortScanThreadCount
    }

    /// <summary>
    /// Options that limit the scope of discovery.
    /// </summary>
    public enum ScopeOption
    {
        DomainController,
        LastCheckinDays,
    }
}
