using System;
using System.Collections.Generic;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Server.Interface
{
    /// <summary>
    /// What the cloud hands the connector to open a jump session: the target, the account and its
    /// password, the window size, and protocol specific options.
    /// </summary>
    public class JumpSessionDescription
    {
        public JumpType JumpType { get; set; }
        public string Host { get; set; }
        public string HostName { get; set; }
        public string HostID { get; set; }
        public int Port { get; set; }
        public string AccountID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public DataEntity ProtocolOptions { get; set; }
        public AuthMethod AuthMethod { get; set; }
        public string DesktopAppId { get; set; }
        public string DesktopAppRunAccountType { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationTemplateName { get; set; }
        public string ApplicationType { get; set; }

        /// <summary>
        /// Password is never printed.
        /// </summary>
        public override string ToString() => $"(JumpType={JumpType}, Host='{Host}', HostName='{HostName}', Port={Port}, UserName='{UserName}', Width={Width}, Height={Height})";
    }

    /// <summary>
    /// The state of one live jump session as the connector reports it to the cloud.
    /// </summary>
    public class SessionDetails
    {
        public string ProxyVersion { get; set; }
        public string LoggedUser { get; set; }
        public DateTime Started { get; set; }
        public DateTime LastUse { get; set; }
        public string CloudUser { get; set; }
        public JumpSessionDescription Descriptor { get; set; }
        public string SessionGuid { get; set; }
        public string SessionIdentity { get; set; }
        public string ConnectionID { get; set; }
        public string ProxyIdentity { get; set; }
        public string AuditId { get; set; }
        public AuditState AuditState { get; set; }
        public string ContinuationPrompt { get; set; }
        public bool EchoContinuationResponse { get; set; }
        public SessionStartState MfaState { get; set; }
        public string MfaMessage { get; set; }
    }

    /// <summary>
    /// Where the connector sends session audit data: DirectAudit, when enabled, under its installation.
    /// </summary>
    public class AuditInfo
    {
        public bool Enabled { get; set; }
        public string InstallationName { get; set; }
    }

    public class ServerStats
    {
        public List<SessionDetails> Sessions { get; set; }
    }

    /// <summary>
    /// Settings the cloud pushes to the server suite plug-in.
    /// </summary>
    public class ServerProxyConfig
    {
        public bool EnableRdpServer { get; set; }
        public int RdpPort { get; set; }
        public bool EnableSshServer { get; set; }
        public string SshBanner { get; set; }
        public int SshPort { get; set; }
        public bool ManageDomainAccountByLDAP { get; set; }
        public bool UseSignalR { get; set; }
        public bool UseFireForgetRPCBehavior { get; set; }
        public int DiscoveryJintMaxStatements { get; set; }
        public string RdpHostCertBase64 { get; set; }
        public string SshServerEncryptionAlgorithms { get; set; }
        public string SshServerKeyExchangeAlgorithms { get; set; }
        public string SshServerMacAlgorithms { get; set; }
        public string SshServerPublicKeyAlgorithms { get; set; }
    }

    /// <summary>
    /// One page request of a system discovery: the source ("AD" or "PortScan"), its scopes and
    /// filters, the probing script and options.
    /// </summary>
    public class DiscoveryBucket : PagedSearchArgument
    {
        public string DiscoveryType { get; set; }
        public List<DataEntity> Scopes { get; set; }
        public List<DataEntity> Filters { get; set; }
        public DiscoveryComputerType ComputerType { get; set; }
        public DiscoveryOSType OSType { get; set; }
        public string Script { get; set; }
        public DataEntity Options { get; set; }
    }

    public class DiscoverSystemsResult : PagedSearchArgument
    {
        public DataEntity[] Results { get; set; }
        public List<string> LogEntries { get; set; }
        public List<LogEntry> LogEntryList { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Systems to probe with a script.
    /// </summary>
    public class ProbingBucket
    {
        public string Script { get; set; }
        public DataEntity Options { get; set; }
        public List<DataEntity> SystemInfoList { get; set; }
    }

    /// <summary>
    /// What an expect found: the text before and after the match, the match, and which expression matched.
    /// </summary>
    public class RTExpectReply
    {
        public string Before { get; set; }
        public string After { get; set; }
        public string Match { get; set; }
        public int MatchedExpression { get; set; }
    }

    public class SshExecResult
    {
        public int ExitCode { get; set; }
        public string Stdout { get; set; }
        public string Stderr { get; set; }
    }

    public class SshSessionInfo
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public SessionState SessionState { get; set; }
    }

    public class SshFrame
    {
        public long SequenceNumber { get; set; }
        public SshFrameType SshFrameType { get; set; }
        public DateTime TimeStamp { get; set; }
        public DateTime CapturedTime { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public byte[] Data { get; set; }
        public Snapshot Snapshot { get; set; }
    }

    /// <summary>
    /// A terminal screen restored from a recorded snapshot: the cursor, the modes, the tab stops
    /// and the lines of the screen (and of the saved screen).
    /// </summary>
    public class Snapshot
    {
        public int CurrentRow { get; set; }
        public int CurrentColumn { get; set; }
        public CharAttributes CurrentCharAttributes { get; set; }
        public bool WrapAroundMode { get; set; }
        public bool ReverseVideo { get; set; }
        public int SavedRow { get; set; }
        public int SavedColumn { get; set; }
        public int ScrollingTop { get; set; }
        public int ScrollingBottom { get; set; }
        public bool InsertMode { get; set; }
        public bool ScrollRegionRelative { get; set; }
        public bool TerminalMode { get; set; }
        public bool CursorTerminalMode { get; set; }
        public string EscapeSequence { get; set; }
        public List<int> TabStops { get; set; }
        public List<SshLine> Lines { get; set; }
        public List<SshLine> SavedLines { get; set; }
    }

    public class SshLine
    {
        public List<SshChar> Chars { get; set; }
    }

    public class SshChar
    {
        public char Char { get; set; }
        public CharAttributes Attributes { get; set; }
    }

    public class CharAttributes
    {
        public SshColor Background { get; set; }
        public SshColor Foreground { get; set; }
        public bool IsUnderline { get; set; }
        public bool IsBold { get; set; }
    }

    public class SshFrameSet
    {
        public List<SshFrame> Frames { get; set; }
    }

    public class RdpSessionInfo
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public SessionState SessionState { get; set; }
        public RdpPixelFormat PixelFormat { get; set; }
        public byte[] Palette { get; set; }
    }

    public class RdpFrame
    {
        public RdpFrameType RdpFrameType { get; set; }
        public DateTime TimeStamp { get; set; }
        public DateTime CapturedTime { get; set; }
        public List<RdpRectangle> Rectangles { get; set; }
    }

    /// <summary>
    /// A changed area of the screen and its pixels, row by row, in the session's pixel format.
    /// </summary>
    public class RdpRectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public byte[] Pixels { get; set; }
    }

    public class RdpFrameSet
    {
        public List<RdpFrame> Frames { get; set; }
    }

    public class RdpFrameSetList
    {
        public List<RdpFrameSet> FrameSets { get; set; }
    }
}
