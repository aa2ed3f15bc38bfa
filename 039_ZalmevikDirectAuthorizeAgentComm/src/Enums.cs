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
        Wsf,
        Exe = Executable,
        Batch = Bat,
        Command = Cmd,
        ControlPanelExtension = Cpl,
        PowerShell = Ps,
        Ps1 = Ps,
        WindowsScript = Wsf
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

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// What the agent asks of the user before it elevates: flags, sent as a ushort. The agent
    /// names Windows re-authentication Password, WindowsAuth or Windows; the dialogs use the
    /// upper-case names.
    /// </summary>
    [System.Flags]
    public enum AuthenticationType : ushort
    {
        None = 0,
        NONE = None,
        Password = 1,
        PASSWORD = Password,
        WindowsAuth = Password,
        Windows = Password,
        Static = Password,
        Mfa = 2,
        MFA = Mfa,
        PasswordMfa = Password | Mfa,
        MultiFactor = Mfa,
        Any = PasswordMfa
    }

    /// <summary>
    /// State of a zone-managed local user or group, stored by name in the zone's keywords
    /// (LocalUserState and LocalGroupState name it too)
    /// </summary>
    public enum LocalObjectState
    {
        Unset,
        NotCompleted,
        Enabled,
        Disabled,
        Removed
    }

    [System.Flags]
    public enum PasswordOption
    {
        None = 0,
        UserMustChangePasswordAtNextLogon = 1,
        UserCannotChangePassword = 2,
        PasswordNeverExpires = 4
    }

    /// <summary>
    /// A request naming a user as typed, as resolved, and by SID
    /// </summary>
    public interface IUserName
    {
        string UserName { get; }
        string OriginalUserName { get; }
        Zalmevik.Garratia.SerializableSid UserSid { get; }
    }

    /// <summary>
    /// A request body the cloud REST API takes as JSON
    /// </summary>
    public interface IRestJsonRequest
    {
    }
}

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// The kinds of logon a role permits (flags); the Authorization Center names them
    /// LogonTypeLocal, LogonTypeDesktop and LogonTypePs, the agent names a session's logon
    /// ConsoleLogon, RemoteLogon (RDP), RemotePsSession, and adds Unlock when a session is unlocked
    /// </summary>
    [System.Flags]
    public enum LogonType
    {
        NotSet = 0,
        None = NotSet,
        Unspecified = NotSet,
        Console = 1,
        LogonTypeLocal = Console,
        Local = Console,
        ConsoleLogon = Console,
        Remote = 2,
        LogonTypeDesktop = Remote,
        RemoteLogon = Remote,
        RemoteDesktop = Remote,
        RemoteDesktopProtocol = Remote,
        RemoteInteractive = Remote,
        PowerShellRemote = 4,
        LogonTypePs = PowerShellRemote,
        PsRemote = PowerShellRemote,
        RemotePsSession = PowerShellRemote,
        Unlock = 8,
        Any = Console | Remote | PowerShellRemote
    }
}
