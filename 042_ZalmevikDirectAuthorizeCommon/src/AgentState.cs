namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// State of the DirectAuthorize agent as the service reports it to its tools. Some states carry
    /// two names (the name the service uses and the one the tools use).
    /// </summary>
    public enum AgentState
    {
        Unknown,
        Nonexistent,
        Initializing,
        Initialized,
        Started,
        Running,
        SoftRunning,
        Connected,
        Ready = Connected,
        Joined,
        NotConnected,
        Rescue,
        Cache,
        Tenant,
        Zoneless,
        FederatedZoneless,
        ZonelessMfa,
        NotJoinedToZone,
        NotJoinZone = NotJoinedToZone,
        NotJoinedToDomainOrZone,
        Stopping,
        Stopped
    }
}
