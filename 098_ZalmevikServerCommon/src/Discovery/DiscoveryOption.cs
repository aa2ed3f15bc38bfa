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

    /// <summary>
    /// The values a discovery scope carries: its credentials (a list of entities), its options, and,
    /// on each system found, the system and the credential that worked.
    /// </summary>
    public enum BucketKeys
    {
        Credentials,
        Options,
        System,
        WorkingCredential
    }

    /// <summary>
    /// The values of one discovery credential.
    /// </summary>
    public enum CredentialKeys
    {
        UserName,
        Password
    }
}
