namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// State of the DirectAuthorize agent as the service reports it to its tools. Some states carry
    /// two names (the name the service uses and the one the tools use). A computer not joined to a
    /// zone carries four: the agent's checks test Zoneless, NotJoinedToZone and
    /// NotJoinedToDomainOrZone for the same state (logon permitted, no local account sync).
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
        NotJoinedToZone = Zoneless,
        NotJoinZone = Zoneless,
        NotJoinedToDomainOrZone = Zoneless,
        Stopping = ZonelessMfa + 1,
        Stopped
    }
}
