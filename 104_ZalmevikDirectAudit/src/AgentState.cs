namespace Zalmevik.DirectAudit
{
    /// <summary>
    /// The agent's state as wdad names it. The values are those of the agent state stored in the
    /// registry and sent in session pings (AuditDatabase.AgentState), so a value is handed on by
    /// a cast: Starting is Initializing, Running is Initialized, Connected is Running, Paused is
    /// SpoolPartitionFull, DetectCJoinedStateFailed is AwaitingCertificate.
    /// </summary>
    public enum AgentState : byte
    {
        Unknown = 0,
        Starting = 2,
        ReadInstallationState = 3,
        MissingInstallation = 4,
        ReadAuditStoreState = 5,
        MissingAuditStore = 6,
        DisconnectedFromCollector = 7,
        Paused = 8,
        Connected = 9,
        Running = 10,
        DetectCJoinedStateFailed = 11,
    }
}
