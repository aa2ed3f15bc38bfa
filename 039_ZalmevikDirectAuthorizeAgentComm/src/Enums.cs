namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// How a right's criteria value is compared with the file's. The agent names the members after
    /// the rule operators (==, :==, ~~, :~~, &gt;=, &lt;=, @=, %=), the tools after their wording; both
    /// names of one comparison share its number on the wire.
    /// </summary>
    public enum MatchType
    {
        MatchNone = 0,
        Equals = 1,
        MatchExact = Equals,
        EqualsCaseSensitive = 2,
        MatchWholeCaseSensitive = EqualsCaseSensitive,
        Contains = 3,
        MatchPartial = Contains,
        ContainsCaseSensitive = 4,
        MatchPartialCaseSensitive = ContainsCaseSensitive,
        LaterThanOrEqualTo = 5,
        MatchStartWith = LaterThanOrEqualTo,
        EarlierThanOrEqualTo = 6,
        MatchEndWith = EarlierThanOrEqualTo,
        StartsWith = 7,
        MatchWholeCaseInsensitive = StartsWith,
        EndsWith = 8,
        MatchPartiaCaseInsensitive = EndsWith
    }

    public enum FileType
    {
        Unknown,
        Executable,
        Bat,
        Cmd,
        Com,
        Cpl,
        Msc,
        Msi,
        Msp,
        Ps,
        Vbs,
        Wsf
    }

    public enum FileOwnerType
    {
        None,
        DomainAccountOrGroup,
        LookupSid = DomainAccountOrGroup,
        LocalGroup,
        LocalUser,
        LocalAccount = LocalUser
    }

    /// <summary>
    /// The account a right runs as: the user himself (with the role's groups) or a service account
    /// </summary>
    public enum ElevatedAccountType
    {
        Self,
        User = Self,
        UserAccount = Self,
        ServiceAccount,
        Service = ServiceAccount
    }

    public enum RightType
    {
        Application,
        Desktop,
        Network,
        DeleTest
    }

    public enum ScopeType
    {
        Zone,
        Computer,
        ComputerRole,
        Local,
        Role
    }

    /// <summary>
    /// What is elevated: an application run or a role desktop
    /// </summary>
    public enum PrivilegeType
    {
        Application,
        Desktop
    }

    /// <summary>
    /// What changed about the computer's zone; the agent reloads its zone data on each
    /// </summary>
    public enum ZoneChangeType
    {
        Unknown,
        JoinZone,
        ChangeZoneBegin,
        ChangeZone,
        Leave
    }
}
