/*
 * Handles one inbound SSH client connection on the jump server. Authentication runs as a resumable
 * state machine over repeated user-auth requests. After that, the connection routes channel
 * requests and client data to SshJumperChannel objects, which own the sessions to the target. The
 * daemon's event handlers call the On* methods. When a step in OnSSHUserAuthRequest needs an
 * answer, GetUserInput throws NeedUserInputException, the prompt is published through the daemon's
 * KeyboardInteractivePrompts setting, and the next auth request carries the answer that lets the
 * same step run again. NewSshSession makes a channel the pending one, the first channel request
 * that calls GetPendingChannel takes it over, and later requests look channels up by id in
 * m_channels.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Interface;
using nsoftware.IPWorksSSH;

namespace Zalmevik.Server.SSH
{
    /// <summary>
    /// Per-connection state, fed only by daemon callbacks. Only m_channelCache is a concurrent
    /// collection; every other field is a plain field that the authentication steps and channel
    /// handlers read and write directly.
    /// </summary>
    internal class SshJumperConnection
    {
        /// <summary>
        /// Steps of the login dialog. AdvanceState moves between them until AllDone, which ends the
        /// loops in both Handle*Authentication methods. The direct path starts at NotStarted. The
        /// browser-token path jumps straight to WaitingForLoginName or Finishing.
        /// </summary>
        private enum AuthState
        {
            NotStarted,
            AuthInProgress,
            WaitingForHost,
            WaitingForHostChoice,
            StartChallenge,
            ChallengeInProgress,
            WaitingForAccount,
            AskForManualLogin,
            WaitingForAccountChoice,
            WaitingForLoginName,
            GettingJumpDesc,
            WaitingForJumpType,
            WaitingForWorkflow,
            WaitingForReason,
            InitManualLogin,
            ManualLogin,
            Finishing,
            AllDone,
        }

        /// <summary>
        /// Localization keys preloaded into LocalizationCache. The constructor loads them with no
        /// user, and ParseConnectionString loads them again for the parsed user. The close_ entries
        /// have the form Disconnect builds by appending an SSHConnectionCloseReason name to the
        /// prefix.
        /// </summary>
        private readonly static List<string> s_locTags = new List<string>()
        {
            "_I18N_nativessh_unauthorized_for_ssh_shell_service",
            "_I18N_nativessh_unauthorized_jump_type",
            "_I18N_nativessh_fail_try_again",
            "_I18N_nativessh_close_Normal",
            "_I18N_nativessh_close_Shutdown",
            "_I18N_nativessh_close_Terminate",
            "_I18N_nativessh_token_expired",
            "_I18N_nativessh_hostname",
            "_I18N_nativessh_hostnotavailable",
            "_I18N_ResourceNotFound",
            "_I18N_nativessh_invalid_choice",
            "_I18N_nativessh_account",
            "_I18N_nativessh_manuallogin",
            "_I18N_nativessh_domanuallogin",
            "_I18N_nativessh_accountnotavailable",
            "_I18N_nativessh_login_as",
            "_I18N_nativessh_shell",
            "_I18N_nativessh_file",
            "_I18N_nativessh_request_jump_type",
            "_I18N_nativessh_yes",
            "_I18N_nativessh_no",
            "_I18N_nativessh_request_file_transfer",
            "_I18N_nativessh_request_account",
            "_I18N_nativessh_reason",
            "_I18N_nativessh_account_requested",
            "_I18N_nativessh_multiple_hosts",
            "_I18N_nativessh_choose_host",
            "_I18N_nativessh_multiple_accounts",
            "_I18N_nativessh_choose_account",
        };

        /// <summary>
        /// These defaults are used when env, shell or exec arrive on a channel without a pty-req.
        /// GettingJumpDesc also uses them to fill a zero width or height in the jump descriptor.
        /// </summary>
        private const int DEFAULT_TERM_WIDTH = 80;
        private const int DEFAULT_TERM_HEIGHT = 25;
        private const string DEFAULT_TERM_TYPE = "xterm";

        /// <summary>
        /// The logger is keyed by this connection's m_guid, so lines from one connection can be
        /// grouped across the channels and the authenticator that share the same guid.
        /// </summary>
        private readonly SessionLogger m_logger;
        private readonly Guid m_guid;
        /// <summary>
        /// Maps a channel id to its slave session for OnSSHChannelDataIn. The search over
        /// m_channels then runs only on the first data packet of each channel. A null slave is
        /// stored as well, and data for that id is then not forwarded.
        /// </summary>
        private readonly ConcurrentDictionary<string, SlaveSession> m_channelCache = new ConcurrentDictionary<string, SlaveSession>();
        /// <summary>
        /// Holds every channel created by NewSshSession, including earlier pending channels
        /// replaced by a later call. GetChannel searches this list, and Close closes every entry.
        /// </summary>
        private readonly List<SshJumperChannel> m_channels = new List<SshJumperChannel>();
        private readonly SshJumper m_sshJumper;
        private readonly nsoftware.IPWorksSSH.SSHConnection m_sshConnection;
        private readonly string m_connectionId;
        /// <summary>
        /// The channel most recently made by NewSshSession that no channel request has claimed yet.
        /// GetPendingChannel hands it out once and clears it. WaitingForLoginName, InitManualLogin
        /// and Finishing read it directly during authentication, before any channel request claims
        /// it.
        /// </summary>
        private SshJumperChannel m_pendingChannel;
        /// <summary>
        /// Created in the NotStarted step. It is disposed when direct authentication completes and
        /// again in Close.
        /// </summary>
        private Authenticator m_authenticator;
        private AuthState m_authState = AuthState.NotStarted;
        /// <summary>
        /// Becomes true once the user's identity is established, either by a valid browser token or
        /// by the authenticator reporting Done. It decides whether an I18NException text reaches
        /// the user verbatim or is replaced by the generic try-again message.
        /// </summary>
        private bool m_authenticated;
        private AuthenticationInfo m_authenticationInfo;
        /// <summary>
        /// Holds the answer from the latest user-auth request. GetUserInput consumes it once, so
        /// each auth round trip answers at most one prompt.
        /// </summary>
        private string m_authParam;
        /// <summary>
        /// Text queued by OutputToUser. It is delivered in front of the next prompt, because the
        /// only channel back to the client during authentication is the keyboard-interactive
        /// prompt.
        /// </summary>
        private string m_userMessage = string.Empty;
        private string m_userName;
        private List<ResourceInfo> m_resources;
        private List<AccountInfo> m_accounts;
        private string m_resourceId;
        private string m_targetHostName;
        private string m_accountName;
        /// <summary>
        /// True when the login name itself carried an account. If that account then has no match,
        /// manual login starts without first asking the user to confirm it.
        /// </summary>
        private bool m_accountFromConnectionString;
        /// <summary>
        /// Null until it is fixed by a six-part connection string, a browser launch or the user's
        /// shell/file choice. When it is null, channel request handlers let the request itself
        /// decide the jump type.
        /// </summary>
        private JumpType? m_jumpType;
        private string m_accountId;
        private bool m_bannerSent;
        /// <summary>
        /// The next prompt from the target during manual login. Null means the target needs no
        /// further input.
        /// </summary>
        private ContinuationRequest m_continuationRequest;
        private ISshAuditSession m_sshAuditSession;
        /// <summary>
        /// Built in InitManualLogin when auditing is on, otherwise in Finishing. Channel handlers
        /// pass it to CreateSshSession, and the shell callback uses its SessionGuid.
        /// </summary>
        private AuditSessionInfo m_auditSessionInfo;

        public const string BitviseClientVersion = "FlowSsh: Bitvise SSH Client";

        /// <summary>
        /// Strings are loaded without a user here because the user name is only known after
        /// ParseConnectionString runs on the first auth request.
        /// </summary>
        internal SshJumperConnection(SshJumper jumpServer, nsoftware.IPWorksSSH.SSHConnection connection)
        {
            m_sshJumper = jumpServer;
            m_sshConnection = connection;
            m_connectionId = connection.ConnectionId;
            m_guid = Guid.NewGuid();
            m_logger = SessionLogger.GetSessionLogger("SshJumperConnection", m_guid.ToString());
            LocalizationCache.LoadStrings("SshJump.Connection", null, s_locTags);
            m_logger.DebugFormat("Created new SshJumperConnection with connectionId={0}", m_connectionId);
        }

        internal nsoftware.IPWorksSSH.SSHConnection Connection => m_sshConnection;

        /// <summary>
        /// Same value as m_jumpType. Channel handlers compare it with the request kind and reject a
        /// mismatch with FatalErrorException.
        /// </summary>
        internal JumpType? JumpType
        {
            get { return m_jumpType; }
            set { m_jumpType = value; }
        }

        internal AuditSessionInfo AuditSessionInfo => m_auditSessionInfo;

        /// <summary>
        /// Set by OnSSHStatus when the daemon reports the client's version string. It stays null
        /// until then.
        /// </summary>
        internal string ClientVersion { get; private set; }

        internal void OnSSHStatus(SshdaemonSSHStatusEventArgs e)
        {
            m_logger.DebugFormat("OnSSHStatus: Message={0}", e.Message ?? "<none>");
            // Takes the text between the first pair of double quotes. For example, Read remote
            // version string: "SSH-2.0-X" splits on '"' into three parts, and parts[1] is
            // SSH-2.0-X. A message with any other quote count leaves ClientVersion unchanged.
            if (e.Message != null && e.Message.StartsWith("Read remote version string: "))
            {
                var parts = e.Message.Split(new char[] { '"' });
                if (parts.Length == 3)
                {
                    ClientVersion = parts[1];
                    m_logger.DebugFormat("OnSSHStatus: client version='{0}'", ClientVersion);
                }
            }
        }

        internal void OnSSHChannelRequested(SshdaemonSSHChannelRequestedEventArgs e)
        {
            m_logger.DebugFormat("OnSSHChannelRequested: ChannelId={0}, RequestType={1}, Packet={2}", e.ChannelId ?? "<none>", e.RequestType ?? "<none>", e.Packet ?? "<none>");
        }

        internal void OnSSHChannelReadyToSend(SshdaemonSSHChannelReadyToSendEventArgs e)
        {
            m_logger.DebugFormat("OnSSHChannelReadyToSend: ChannelId={0}", e.ChannelId ?? "<none>");
        }

        internal void OnSSHChannelOpened(SshdaemonSSHChannelOpenedEventArgs e)
        {
            m_logger.DebugFormat("OnSSHChannelOpened: ChannelId={0}", e.ChannelId ?? "<none>");
        }

        /// <summary>
        /// Forwards the client's EOF to the target through the channel's SendChannelEof. An unknown
        /// channel is turned into an exception so that it is logged in the same place as a failure
        /// inside SendChannelEof.
        /// </summary>
        internal void OnSSHChannelEOF(SshdaemonSSHChannelEOFEventArgs e)
        {
            m_logger.DebugFormat("OnSSHChannelEOF: ChannelId={0}", e.ChannelId);
            try
            {
                var channel = GetChannel(e.ChannelId);
                if (channel == null)
                {
                    throw new Exception("Channel not found");
                }
                channel.SendChannelEof();
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("OnSSHChannelEOF: Unable to pass EOF to target: {0}", ex);
            }
        }

        internal void OnError(SshdaemonErrorEventArgs e)
        {
            m_logger.DebugFormat("OnError: ErrorCode={0}, Description='{1}'", e.ErrorCode, e.Description ?? "<none>");
        }

        /// <summary>
        /// Rest in processing channel request. protocol http://tools.ietf.org/html/rfc4254
        /// </summary>
        /// <param name="e"></param>
        internal void OnSSHChannelRequest(SshdaemonSSHChannelRequestEventArgs e)
        {
            // Dispatches one SSH channel request by its type. Success starts true, and every
            // failure path sets it false. A FatalErrorException also disconnects the whole
            // connection, while any other exception fails only this request.
            try
            {
                e.Success = true;

                m_logger.DebugFormat("OnSSHChannelRequest: ChannelId: {0}, RequestType: {1}, Packet: '{2}'",
                    e.ChannelId, e.RequestType, e.Packet);

                if (e.RequestType == "pty-req")
                {
                    // Skips a leading byte, a uint32 and a length-prefixed string before the
                    // want-reply byte. Then it reads the terminal type, four uint32 sizes and a
                    // modes string in that wire order.
                    var br = new BinaryReader(new MemoryStream(e.PacketB));
                    br.ReadByte(); // packet type
                    br.ReadUInt32(); // length
                    var channelIDFromPty = SshJumperConnection.ReadString(br);
                    br.ReadByte(); // want reply  
                    string terminalType = SshJumperConnection.ReadString(br);
                    // SSH encodes integers big-endian, so each uint32 passes through
                    // ByteOrder.NetworkOrder before use.
                    int columns = ByteOrder.NetworkOrder((int)br.ReadUInt32());
                    int rows = ByteOrder.NetworkOrder((int)br.ReadUInt32());
                    int pxwidth = ByteOrder.NetworkOrder((int)br.ReadUInt32());
                    int pxheight = ByteOrder.NetworkOrder((int)br.ReadUInt32());

                    string encodedModes = SshJumperConnection.ReadString(br);
                    // When the jump type was fixed beforehand, a terminal is allowed only for
                    // SshShell. Any other fixed type ends the connection with a localized message.
                    if (JumpType.HasValue) // Native ssh
                    {
                        if (JumpType.Value != Zalmevik.Server.Interface.JumpType.SshShell)
                        {
                            throw new FatalErrorException(LocalizationCache.GetString(m_userName, "_I18N_nativessh_unauthorized_for_ssh_shell_service"));
                        }
                    }

                    // A pty-req claims only the pending channel. Unlike env, shell and exec, it
                    // does not fall back to a lookup by channel id, so a second pty-req on the
                    // same channel fails.
                    SshJumperChannel chan = GetPendingChannel();
                    if (chan == null)
                    {
                        m_logger.Debug("No pending channel found");
                        e.Success = false;
                        return;
                    }

                    // The slave can already exist because an earlier env request started one. When
                    // no jump type was fixed, this pty-req is what shows the channel is an
                    // interactive shell, so auditing starts here. Channel details are set before
                    // StartTerminal, which may use them.
                    if (chan.Slave != null)
                    {
                        m_logger.DebugFormat("Channel has already started slave session");
                        if (!JumpType.HasValue) // flow ssh
                        {
                            m_logger.DebugFormat("Channel now determined to be for ssh.");
                            chan.StartAuditing(null);
                        }
                        chan.SetChannelDetails(e.ChannelId, terminalType, columns, rows); // start terminal may need it
                        chan.StartTerminal();
                        chan.Resize(columns, rows);
                        chan.LogSessionEventAndAddSession(JumpType);
                    }
                    else
                    {
                        // An audit session is created only while a global auditor is active.
                        // Otherwise Start receives null and the channel runs unaudited.
                        ISshAuditSession sshAuditManager = null;
                        if (AuditorManager.Auditor != null && AuditorManager.Auditor.IsAuditing)
                        {
                            sshAuditManager = AuditorManager.Auditor.CreateSshSession(m_auditSessionInfo);
                        }

                        chan.Start(e.ChannelId, terminalType, columns, rows, sshAuditManager);
                        chan.StartTerminal();
                    }
                }
                else if (e.RequestType == "window-change")
                {
                    // Reads the new column and row counts after the same header as pty-req. An
                    // unknown channel id is ignored, and the request still reports success.
                    var br = new BinaryReader(new MemoryStream(e.PacketB));
                    br.ReadByte(); // packet type
                    br.ReadUInt32(); // length
                    var channelIDFromPty = SshJumperConnection.ReadString(br);
                    br.ReadByte(); // want reply
                    int columns = ByteOrder.NetworkOrder((int)br.ReadUInt32());
                    int rows = ByteOrder.NetworkOrder((int)br.ReadUInt32());

                    var chan = GetChannel(e.ChannelId);
                    if (chan != null)
                    {
                        chan.Resize(columns, rows);
                    }
                }
                else if (e.RequestType == "env")
                {
                    // The want-reply flag is kept and forwarded with the variable, so the slave
                    // can honour it.
                    var br = new BinaryReader(new MemoryStream(e.PacketB));
                    br.ReadByte(); // packet type
                    br.ReadUInt32(); // length
                    var channelIDFromEnv = SshJumperConnection.ReadString(br);
                    var wantReply = br.ReadBoolean(); // want reply
                    string name = SshJumperConnection.ReadString(br);
                    string value = SshJumperConnection.ReadString(br);

                    // An env request may be the first request on a new channel, so the pending
                    // channel is preferred. An already-claimed channel is then found by id.
                    SshJumperChannel chan = GetPendingChannel();
                    if (chan == null)
                    {
                        chan = GetChannel(e.ChannelId);
                    }

                    if (chan == null)
                    {
                        m_logger.Debug("No pending channel found");
                        e.Success = false;
                        return;
                    }

                    m_logger.DebugFormat("Found pending channel");
                    // With no slave yet, one is started without auditing as TerminalBroker, so the
                    // variable can be forwarded before any pty-req or shell request.
                    if (chan.Slave == null)
                    {
                        m_logger.DebugFormat("Starting slave");
                        chan.StartSlave(null, Zalmevik.Server.Interface.JumpType.TerminalBroker);
                    }

                    if (chan.Slave != null)
                    {
                        // A null ChannelID means no pty-req has been seen yet. Defaults are filled
                        // in so the channel is usable when the slave receives the variable.
                        if (chan.ChannelID == null)
                        {
                            // env request may occur before pty-req
                            chan.SetChannelDetails(e.ChannelId, DEFAULT_TERM_TYPE, DEFAULT_TERM_WIDTH, DEFAULT_TERM_HEIGHT);
                        }

                        chan.Slave.SendEnvironmentVariable(name, value, wantReply);
                    }
                    else
                    {
                        throw new Exception("Channel for a request for environment variable unexpectedly doesn't have a slave");
                    }
                }
                else if (e.RequestType == "shell")
                {
                    // Same rule as pty-req: a pre-fixed jump type other than SshShell ends the
                    // connection.
                    if (JumpType.HasValue) // Native ssh
                    {
                        if (JumpType.Value != Zalmevik.Server.Interface.JumpType.SshShell)
                        {
                            throw new FatalErrorException(LocalizationCache.GetString(m_userName, "_I18N_nativessh_unauthorized_for_ssh_shell_service"));
                        }
                    }

                    // If no channel is pending, the channel must already be known by id and must
                    // have a slave. Without a slave the request fails through the generic catch.
                    SshJumperChannel chan = GetPendingChannel();
                    if (chan == null)
                    {
                        chan = GetChannel(e.ChannelId);
                        if (chan == null)
                        {
                            m_logger.Debug("No pending channel found");
                            e.Success = false;
                            return;
                        }
                        if (chan != null && chan.Slave == null)
                        {
                            throw new Exception("Channel for a request for shell service unexpectedly doesn't have a slave");
                        }
                        m_logger.DebugFormat("No additional processing needed for shell service");
                    }

                    if (chan != null)
                    {
                        m_logger.DebugFormat("Found pending channel");

                        // An existing slave only needs the session logged. A new slave gets an
                        // audit session when auditing is on, and that session is started at once
                        // with a null argument.
                        if (chan.Slave != null)
                        {
                            m_logger.DebugFormat("Channel has already started slave session");
                            chan.LogSessionEventAndAddSession(JumpType);
                        }
                        else
                        {
                            m_logger.DebugFormat("Starting slave");
                            ISshAuditSession sshAuditManager = null;
                            if (AuditorManager.Auditor != null && AuditorManager.Auditor.IsAuditing)
                            {
                                sshAuditManager = AuditorManager.Auditor.CreateSshSession(m_auditSessionInfo);
                            }
                            chan.StartSlave(sshAuditManager, Zalmevik.Server.Interface.JumpType.SshShell);
                            sshAuditManager?.Start(null);
                        }

                        m_logger.DebugFormat("Starting shell service");

                        chan.SetChannelDetails(e.ChannelId, DEFAULT_TERM_TYPE, DEFAULT_TERM_WIDTH, DEFAULT_TERM_HEIGHT);
                        // The callback supplies extra values for the slave. When the descriptor's
                        // DaSignatureEnabled option is on and auditing is active with audit info
                        // present, the string user:localport:host:unixseconds:sessionguid is
                        // signed by a cloud RPC. The signed result is passed under
                        // zalmevik_cip_da_data. Otherwise the dictionary is empty.
                        chan.StartService(e.RequestType, string.Empty, Zalmevik.Server.Interface.JumpType.SshShell, slave =>
                        {
                            Dictionary<string, string> locals = new Dictionary<string, string>();

                            var sessionDetails = chan.GetSessionDetails();
                            if (sessionDetails.Descriptor.ProtocolOptions != null)
                            {
                                if (sessionDetails.Descriptor.ProtocolOptions.Get("DaSignatureEnabled", false))
                                {
                                    if (AuditorManager.Auditor != null && AuditorManager.Auditor.IsAuditing && m_auditSessionInfo != null)
                                    {
                                        // Get Iwa token data from Cloud
                                        string data = $"{sessionDetails.Descriptor.UserName}:{slave.LocalPort}:{sessionDetails.Descriptor.Host}:{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}:{m_auditSessionInfo.SessionGuid}";
                                        ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>((channel) =>
                                        {
                                            data = channel.SignData(data);
                                        });
                                        // pass token data to lanuncher
                                        locals.Add("zalmevik_cip_da_data", data);
                                    }
                                }
                            }

                            return locals;
                        });

                        // Sends the escape sequence ESC ] 0 ; title BEL, which sets the terminal
                        // window title. The port is omitted when it is 22. For example, host db01
                        // on port 2222 reached through a connector whose local address is conn1
                        // gives the title db01:2222 via conn1.
                        if (Settings.GetBool("CPS.NativeSsh.SetInitialWindowTitle", true))
                        {
                            // Try to set an initial window title.
                            var connectInfo = chan.GetSessionDetails().Descriptor;
                            if (connectInfo != null)
                            {
                                string jump_host = connectInfo.Host ?? "<unknown>";
                                string jump_port = connectInfo.Port == 22 ? string.Empty : $":{connectInfo.Port}";
                                string connectorHost = null;
                                // The connector FQDN is used only when the setting asks for it. A
                                // failed lookup, or a blank result, falls back to the connection's
                                // local address, then to <unknown>.
                                if (Settings.GetBool("CPS.NativeSsh.DisplayConnectorFqdn", false))
                                {
                                    try
                                    {
                                        connectorHost = InternalProxyClient.GetFqdn();
                                    }
                                    catch (Exception)
                                    {
                                        m_logger.DebugFormat("Failed to get fqdn of connector");
                                    }
                                }

                                if (string.IsNullOrWhiteSpace(connectorHost))
                                {
                                    connectorHost = Connection?.LocalAddress ?? "<unknown>";
                                }

                                var title = $"{jump_host}{jump_port} via {connectorHost}";
                                m_logger.DebugFormat("Initial title: {0}", title);
                                chan.SendDataToClient(Encoding.UTF8.GetBytes(string.Format("\x1b]0;{0}\a", title)));
                            }
                        }
                    }
                }
                else if (e.RequestType == "exec" || e.RequestType == "subsystem")
                {
                    // Reads the command line for exec, or the subsystem name for subsystem, after
                    // the usual header. Only the sftp subsystem is accepted.
                    var br = new BinaryReader(new MemoryStream(e.PacketB));
                    br.ReadByte(); // packet type
                    br.ReadUInt32(); // length
                    string channelIDFromPty = SshJumperConnection.ReadString(br);
                    br.ReadByte(); // want reply  
                    string commandLine = SshJumperConnection.ReadString(br);
                    m_logger.DebugFormat("Parameter: '{0}'", commandLine);

                    if ((e.RequestType == "subsystem") && (commandLine != "sftp"))
                    {
                        throw new Exception("Unsupported subsystem");
                    }

                    // A subsystem request, or a command that starts with "scp ", is a file
                    // transfer. For example, scp -t /tmp maps to SftpTunnel, while ls -l maps to
                    // SshShell.
                    JumpType rqJumpType = (e.RequestType == "subsystem" || Regex.IsMatch(commandLine, "^scp ")) ? Zalmevik.Server.Interface.JumpType.SftpTunnel : Zalmevik.Server.Interface.JumpType.SshShell;
                    m_logger.DebugFormat("Requested jump type: {0}", rqJumpType);

                    // When the jump type was fixed beforehand, a request of the other kind ends
                    // the connection with a message naming the requested type.
                    if (JumpType.HasValue) // Native ssh launched directly from VWS
                    {
                        if (JumpType.Value != rqJumpType)
                        {
                            throw new FatalErrorException(LocalizationCache.GetString(m_userName, "_I18N_nativessh_unauthorized_jump_type", rqJumpType));
                        }
                    }

                    SshJumperChannel chan = GetPendingChannel();
                    if (chan == null)
                    {
                        chan = GetChannel(e.ChannelId);
                    }

                    if (chan == null)
                    {
                        m_logger.Debug("No pending channel found");
                        e.Success = false;
                        return;
                    }

                    // Shell commands get default terminal details and an audit session for a new
                    // slave, and StartAuditing records the command line in both cases. An existing
                    // slave has its descriptor retagged with the requested type before the session
                    // is logged.
                    switch (rqJumpType)
                    {
                        case Zalmevik.Server.Interface.JumpType.SshShell:
                            chan.SetChannelDetails(e.ChannelId, SshJumperConnection.DEFAULT_TERM_TYPE, SshJumperConnection.DEFAULT_TERM_WIDTH, SshJumperConnection.DEFAULT_TERM_HEIGHT);
                            if (chan.Slave != null)
                            {
                                m_logger.DebugFormat("Channel has already started slave session");
                                chan.GetSessionDetails().Descriptor.JumpType = rqJumpType;
                                chan.LogSessionEventAndAddSession(rqJumpType);
                            }
                            else
                            {
                                ISshAuditSession sshAuditManager = null;
                                if (AuditorManager.Auditor != null && AuditorManager.Auditor.IsAuditing)
                                {
                                    sshAuditManager = AuditorManager.Auditor.CreateSshSession(m_auditSessionInfo);
                                }
                                chan.StartSlave(sshAuditManager, rqJumpType);
                            }
                            chan.StartAuditing(commandLine);
                            break;
                        case Zalmevik.Server.Interface.JumpType.SftpTunnel:
                            // File transfers get an empty terminal type and a slave with no audit
                            // session.
                            chan.SetChannelDetails(e.ChannelId, "", SshJumperConnection.DEFAULT_TERM_WIDTH, SshJumperConnection.DEFAULT_TERM_HEIGHT);
                            if (chan.Slave != null)
                            {
                                m_logger.DebugFormat("Channel has already started slave session");
                                chan.GetSessionDetails().Descriptor.JumpType = rqJumpType;
                                chan.LogSessionEventAndAddSession(rqJumpType);
                            }
                            else
                            {
                                chan.StartSlave(null, rqJumpType);
                            }
                            break;
                        default:
                            throw new Exception(string.Format("Unexpected jump type: {0}", rqJumpType));
                    }

                    chan.StartService(e.RequestType, commandLine, rqJumpType);
                }
                else
                {
                    throw new Exception(string.Format("Request type {0} is not supported", e.RequestType));
                }
            }
            catch (FatalErrorException ex)
            {
                this.Disconnect(ex.Message);
                m_logger.DebugFormat("OnSSHChannelRequest exception: {0}", ex);
                e.Success = false;
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("OnSSHChannelRequest exception: {0}", ex);
                e.Success = false;
            }

            m_logger.DebugFormat("OnSSHChannelRequest: done");
        }

        /// <summary>
        /// Respond to ServiceRequest
        /// </summary>
        /// <param name="e"></param>
        internal void OnSSHServiceRequest(SshdaemonSSHServiceRequestEventArgs e)
        {
            m_logger.DebugFormat("OnSSHServiceRequest:  Service: {0}", e.Service);

            // Always accept connections here, so that they'll fail later at the user auth request
            // if the user is bogus.  Doing it this way allows us to send error messages to the user.
            e.Accept = true;
        }

        /// <summary>
        /// Accept channel open request
        /// </summary>
        /// <param name="e"></param>
        internal void OnSSHChannelOpenRequest(SshdaemonSSHChannelOpenRequestEventArgs e)
        {
            m_logger.DebugFormat("OnSSHChannelOpenRequest:  ChannelId: {0}, Service: {1}, Parameters: '{2}'", e.ChannelId, e.Service, e.Parameters);

            // Always accept connections here, so that they'll fail later at the user auth request
            // if the user is bogus.  Doing it this way allows us to send error messages to the user.
            e.Accept = true;
        }

        /// <summary>
        /// Relay following data which recieved by CFS SSH Daemon to CloudCLient SSH Session by CFS SSH Client
        /// </summary>
        /// <param name="e"></param>
        internal void OnSSHChannelDataIn(SshdaemonSSHChannelDataInEventArgs e)
        {
            // Relays client bytes to the slave session of the channel.
            try
            {
                m_logger.DebugFormat("OnSSHChannelDataIn: ChannelId: {0}", e.ChannelId ?? "<none>");
                byte[] data = e.DataB;

                // The factory runs only for an id not yet cached. forWrite skips channels that are
                // AutoExecing. If the factory throws, nothing is added, so the next packet for
                // that id retries the lookup.
                var cachedSlave = m_channelCache.GetOrAdd(e.ChannelId, k =>
                {
                    var channel = GetChannel(e.ChannelId, forWrite: true);
                    if (channel == null)
                    {
                        throw new Exception("Channel not found");
                    }
                    return channel.Slave;
                });

                if (cachedSlave != null)
                {
                    cachedSlave.Send(data);
                }
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("OnSSHChannelDataIn exception: {0}", ex);
            }
        }

        /// <summary>
        /// Runs for each user-auth round trip. Every round resumes the same state machine, and the
        /// answer carried by the request is consumed by the step that is waiting for it.
        /// </summary>
        internal void OnSSHUserAuthRequest(SshdaemonSSHUserAuthRequestEventArgs e)
        {
            m_logger.DebugFormat("OnSSHUserAuthRequest: User: {0}, Service: {1}, AuthMethod: {2}, AuthParam: {3}, Accept: {4}, PartialSuccess: {5}, AvailableMethods: {6}", e.User, e.Service, e.AuthMethod, "<hidden>", e.Accept, e.PartialSuccess, e.AvailableMethods);

            try
            {
                // "none" is allowed so that a client's first probe can already start
                // authentication and receive the first prompt.
                if (e.AuthMethod != "password"
                    && !e.AuthMethod.StartsWith("keyboard-interactive")
                    && e.AuthMethod != "none")
                {
                    throw new Exception(String.Format("Unsupported auth-method: {0}", e.AuthMethod ?? "<none>"));
                }

                // Save the userauth parameter
                m_authParam = e.AuthParam;

                // Send the connection banner if it's not already sent
                if (!m_bannerSent)
                {
                    string banner = SshJumper.Banner;
                    if (string.IsNullOrEmpty(banner))
                    {
                        banner = "**************************************************************\r\n" +
                                 "Zalmevik Connector - Zalmevik Privileged Access Service\r\n" +
                                 "This computer system is for authorized use only.\r\n" +
                                 "Users have no explicit or implicit expectation of privacy.\r\n" +
                                 "**************************************************************";
                    }

                    if (!banner.EndsWith("\r\n"))
                    {
                        banner += "\r\n";
                    }
                    m_sshJumper.SshDaemon.Config(string.Format("UserAuthBanner[{0}]=\"{1}\"", e.ConnectionId, banner));
                    m_bannerSent = true;
                }

                // A name starting with @ carries a token issued for a browser launch. Any other
                // name is parsed as a connection string.
                if (e.User.StartsWith("@"))
                {
                    m_logger.DebugFormat("Native ssh connection launched from browser");
                    HandleBrowserAuthentication(e);
                }
                else
                {
                    m_logger.DebugFormat("Native ssh connection launched without browser");
                    HandleDirectAuthentication(e);
                }
            }
            catch (I18NException ex)
            {
                m_logger.DebugFormat("Authentication failure: {0}", ex);
                string msg = m_authenticated ? ex.Message : LocalizationCache.GetString(m_userName, "_I18N_nativessh_fail_try_again");
                Disconnect(msg);
                e.Accept = false;
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("Authentication exception: {0}", ex);
                Disconnect(LocalizationCache.GetString(m_userName, "_I18N_nativessh_fail_try_again"));
                e.Accept = false;
            }
        }

        /// <summary>
        /// Closes every channel and disposes the authenticator when the client connection ends.
        /// </summary>
        internal void OnDisconnected(SshdaemonDisconnectedEventArgs e)
        {
            m_logger.DebugFormat("OnDisconnected:  StatusCode: {0}, Description: {1}", e.StatusCode, e.Description ?? "<none>");
            Close();
        }

        internal void OnSSHChannelClosed(SshdaemonSSHChannelClosedEventArgs e)
        {
            m_logger.DebugFormat("OnSSHChannelClosed:  ChannelId: {0}", e.ChannelId);
            try
            {
                // Closes the matching channel. The channel stays in m_channels, and a missing id
                // is ignored.
                var channel = GetChannel(e.ChannelId);
                if (channel != null)
                {
                    channel.Close();
                }
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("OnSSHChannelClosed exception: {0}", ex);
            }
        }

        /// <summary>
        /// On the first round, resolves the token after the @ to a jump descriptor. An unknown or
        /// expired token raises an I18NException while m_authenticated is still false, so the user
        /// sees the generic message. A valid token creates the pending shell channel at once.
        /// Without a target user name, the login name is asked for and manual login follows;
        /// otherwise authentication goes straight to Finishing.
        /// </summary>
        private void HandleBrowserAuthentication(SshdaemonSSHUserAuthRequestEventArgs e)
        {
            if (m_authState == AuthState.NotStarted)
            {
                // Native ssh launched from browser
                var desc = m_sshJumper.SshJumpManager.GetDescFromToken(e.User.Substring(1));
                if (desc == null)
                {
                    throw new I18NException(m_userName, "_I18N_nativessh_token_expired");
                }

                // Set authenticated to not print login error.
                m_authenticated = true;

                // Don't need password, we start a Flow session for it.
                m_authParam = null;

                m_logger.DebugFormat("Jump session description: {0}", desc);

                desc.JumpType = Zalmevik.Server.Interface.JumpType.SshShell;
                NewSshSession(desc);
                JumpType = Zalmevik.Server.Interface.JumpType.SshShell;

                if (string.IsNullOrEmpty(desc.UserName))
                {
                    desc.Password = null;
                    m_authState = AuthState.WaitingForLoginName;
                }
                else
                {
                    m_authState = AuthState.Finishing;
                }
            }

            // Later rounds skip the setup above and resume here. A step that needs input publishes
            // its prompt, offers only keyboard-interactive, and returns. The answer then arrives
            // in the next auth request.
            while (m_authState != AuthState.AllDone)
            {
                try
                {
                    AdvanceState(e);
                }
                catch (NeedUserInputException ex)
                {
                    // Need input from the user.  Send the prompt text to the client.
                    SetInteractivePrompt(ex.Prompt, ex.EchoResponse);
                    e.AvailableMethods = "keyboard-interactive";
                    e.Accept = e.AuthMethod != "none";
                    return;
                }
            }

            e.Accept = true;
        }

        /// <summary>
        /// Runs steps until AllDone. m_authenticationInfo is always set in NotStarted before any
        /// step can ask for input. Password is also offered when the authenticator allows password
        /// only and both host and account are already known. The authenticator is disposed once the
        /// loop finishes.
        /// </summary>
        private void HandleDirectAuthentication(SshdaemonSSHUserAuthRequestEventArgs e)
        {
            while (m_authState != AuthState.AllDone)
            {
                try
                {
                    AdvanceState(e);
                }
                catch (NeedUserInputException ex)
                {
                    // Need input from the user.  Send the prompt text to the client.
                    SetInteractivePrompt(ex.Prompt, ex.EchoResponse);
                    e.AvailableMethods = "keyboard-interactive";
                    if (m_authenticationInfo.PasswordOnly && m_targetHostName != null && m_accountName != null)
                    {
                        e.AvailableMethods += ",password";
                    }
                    e.Accept = e.AuthMethod != "none";
                    return;
                }
            }

            if (m_authenticator != null)
            {
                m_authenticator.Dispose();
            }

            e.Accept = true;
        }

        /// <summary>
        /// Performs one step of the dialog. Each case either moves to another state, or asks
        /// GetUserInput, which returns a stored answer or throws and leaves the state unchanged.
        /// Some cases queue an error and stay in the same state, so the caller's loop repeats the
        /// step with a new prompt.
        /// </summary>
        private void AdvanceState(SshdaemonSSHUserAuthRequestEventArgs e)
        {
            m_logger.DebugFormat("AdvanceState starting.  Current state {0}, authParam = {1}", m_authState, "<hidden>");

            switch (m_authState)
            {
                case AuthState.NotStarted:
                    // Parses the connection string and hands the auth parameter to the new
                    // authenticator as the initial credential. The parameter is then cleared so it
                    // is not taken as the answer to the first prompt.
                    ParseConnectionString(e.User);
                    m_logger.DebugFormat("Starting authentication");
                    m_authenticator = new Authenticator(m_guid, m_userName, m_authParam);
                    m_authParam = null;
                    m_authenticationInfo = m_authenticator.StartAuthentication();
                    m_logger.DebugFormat("StartAuthentication() returned {0}", m_authenticationInfo);
                    m_authState = AuthState.AuthInProgress;
                    break;

                // Relays the authenticator's prompts until it reports Done. Each answer goes to
                // Advance, which returns the next prompt or completion.
                case AuthState.AuthInProgress:
                    if (!m_authenticationInfo.Done)
                    {
                        // The authenticator needs a response from the user
                        string answer = GetUserInput(m_authenticationInfo.Prompt, m_authenticationInfo.EchoAnswer);
                        m_logger.DebugFormat("Advancing authentication");
                        m_authenticationInfo = m_authenticator.Advance(answer);
                        m_logger.DebugFormat("Advance() returned: {0}", m_authenticationInfo);
                    }
                    else
                    {
                        m_logger.DebugFormat("Authentication complete");
                        m_authenticated = true;
                        m_authState = AuthState.WaitingForHost;
                    }
                    break;

                // Uses the host from the connection string, or asks for one. No match queues a
                // message and clears the host, so the next pass prompts for a new one, even when
                // the host came from the connection string. One match moves on directly, and
                // several matches ask the user to choose.
                case AuthState.WaitingForHost:
                    // If we already have set the host, skip this part.
                    if (m_targetHostName != null)
                    {
                        m_logger.DebugFormat("Target host name already set");
                    }
                    else
                    {
                        m_targetHostName = GetUserInput(LocalizationCache.GetString(m_userName, "_I18N_nativessh_hostname"), true);
                        m_logger.DebugFormat("Set host name to '{0}'", m_targetHostName);
                    }

                    m_resources = m_sshJumper.SshJumpManager.GetResourcesByHostName(m_userName, m_targetHostName);
                    switch (m_resources.Count)
                    {
                        case 0:
                            OutputToUser(LocalizationCache.GetString(m_userName, "_I18N_nativessh_hostnotavailable", m_targetHostName));
                            m_targetHostName = null;
                            break;

                        case 1:
                            m_logger.DebugFormat("Found single matching resource");
                            m_resourceId = m_resources[0].Id;
                            m_authState = AuthState.StartChallenge;
                            break;

                        default:
                            // prompt user choice
                            m_authState = AuthState.WaitingForHostChoice;
                            break;
                    }
                    break;

                // Choices are 1-based. For example, with three resources, "2" selects
                // m_resources[1], while "0", "4" or "abc" queue an invalid-choice message and keep
                // this state, so the list is shown again.
                case AuthState.WaitingForHostChoice:
                {
                    string prompt = GetHostPrompt();
                    string response = GetUserInput(prompt, true);
                    int index;
                    if (int.TryParse(response, out index))
                    {
                        var listIndex = index - 1;
                        if (listIndex >= 0 && listIndex < m_resources.Count)
                        {
                            var res = m_resources[listIndex];
                            m_resourceId = res.Id;
                            m_logger.DebugFormat("User chose resource {0}", res.Name);
                            m_authState = AuthState.StartChallenge;
                        }
                    }

                    if (m_resourceId == null)
                    {
                        m_logger.DebugFormat("Invalid host index: {0}", response);
                        OutputToUser(LocalizationCache.GetString(m_userName, "_I18N_nativessh_invalid_choice", response));
                    }
                }
                    break;

                // A resource may need an extra challenge, which runs on the same authenticator as
                // the login and is relayed step by step in ChallengeInProgress.
                case AuthState.StartChallenge:
                    // Check to see if the resource has challenge profile configured
                    m_logger.DebugFormat("Checking if additional auth challenge is needed for this resource");
                    string challenge = m_sshJumper.SshJumpManager.GetResourceChallenge(m_userName, m_resourceId);
                    if (challenge != null)
                    {
                        m_logger.DebugFormat("Resource challenge profile is configured");
                        m_authenticationInfo = m_authenticator.StartChallenge(challenge);
                        m_authState = AuthState.ChallengeInProgress;
                    }
                    else
                    {
                        m_logger.DebugFormat("Resource challenge profile is not configured");
                        m_authState = AuthState.WaitingForAccount;
                    }
                    break;

                case AuthState.ChallengeInProgress:
                    if (!m_authenticationInfo.Done)
                    {
                        m_logger.DebugFormat("Advancing challenge");
                        string challengeResp = GetUserInput(m_authenticationInfo.Prompt, m_authenticationInfo.EchoAnswer);
                        m_authenticationInfo = m_authenticator.Advance(challengeResp);
                        m_logger.DebugFormat("Advance() returned: {0}", m_authenticationInfo);
                    }
                    else
                    {
                        m_logger.DebugFormat("Challenge is complete");
                        m_authState = AuthState.WaitingForAccount;
                    }
                    break;

                // Uses the account from the connection string, or asks for one, and looks it up
                // with the current jump type. No match with an account from the connection string
                // goes straight to manual login with no account id. No match with a typed account
                // asks yes or no first.
                case AuthState.WaitingForAccount:
                    if (m_accountName != null)
                    {
                        m_logger.Debug($"Account already set: {m_accountName}");
                    }
                    else
                    {
                        m_accountName = GetUserInput(LocalizationCache.GetString(m_userName, "_I18N_nativessh_account"), true);
                        m_logger.Debug($"Set account to '{m_accountName}'");
                    }

                    m_accounts = m_sshJumper.SshJumpManager.GetResourceAccountsByName(m_userName, m_resourceId, m_accountName, m_jumpType);
                    switch (m_accounts.Count)
                    {
                        case 0:
                            m_logger.Debug($"Account not found: '{m_accountName}");
                            OutputToUser(LocalizationCache.GetString(m_userName, "_I18N_nativessh_accountnotavailable", m_accountName));

                            // Provide option to login without the account being vaushed
                            if (m_accountFromConnectionString)
                            {
                                m_logger.Debug($"Manual login selected with user '{m_accountName}");
                                OutputToUser(LocalizationCache.GetString(m_userName, "_I18N_nativessh_manuallogin"));
                                m_accountId = null;
                                m_authState = AuthState.GettingJumpDesc;
                            }
                            else
                            {
                                m_logger.Debug("Ask for manual login.");
                                m_authState = AuthState.AskForManualLogin;
                            }
                            break;

                        case 1:
                            m_logger.DebugFormat("Found single matching account");
                            m_accountId = m_accounts[0].Id;
                            m_authState = AuthState.GettingJumpDesc;
                            break;

                        default:
                            m_logger.DebugFormat($"Found {m_accounts.Count} accounts, prompt needed.");
                            // prompt user choice
                            m_authState = AuthState.WaitingForAccountChoice;
                            break;
                    }
                    break;

                // Yes starts manual login under the typed account name. No clears the name, so
                // WaitingForAccount prompts for it again.
                case AuthState.AskForManualLogin:
                    if (GetYesNoResponse("_I18N_nativessh_domanuallogin"))
                    {
                        m_logger.Debug($"Manual login selected with user '{m_accountName}");
                        OutputToUser(LocalizationCache.GetString(m_userName, "_I18N_nativessh_manuallogin"));
                        m_accountId = null;
                        m_authState = AuthState.GettingJumpDesc;
                    }
                    else
                    {
                        m_logger.Debug("Prompt for account again.");
                        m_accountName = null;
                        m_authState = AuthState.WaitingForAccount;
                    }
                    break;

                // Same 1-based selection rule as the host list, applied to m_accounts.
                case AuthState.WaitingForAccountChoice:
                    {
                        string prompt = GetAccountPrompt();
                        string response = GetUserInput(prompt, true);
                        int index = 0;
                        if (int.TryParse(response, out index))
                        {
                            var listIndex = index - 1;
                            if (listIndex >= 0 && listIndex < m_accounts.Count)
                            {
                                var acc = m_accounts[listIndex];
                                m_accountId = acc.Id;
                                m_logger.DebugFormat("User chose account {0}", acc.Name);
                                m_authState = AuthState.GettingJumpDesc;
                            }
                        }

                        if (m_accountId == null)
                        {
                            m_logger.DebugFormat("Invalid account index: {0}", response);
                            OutputToUser(LocalizationCache.GetString(m_userName, "_I18N_nativessh_invalid_choice", response));
                        }
                    }
                    break;

                // Only the browser path enters this state. The answer becomes the target user on
                // the pending channel's session details and descriptor before manual login starts.
                case AuthState.WaitingForLoginName:
                    {
                        string loginName = GetUserInput(LocalizationCache.GetString(m_userName, "_I18N_nativessh_login_as"), true);
                        var details = m_pendingChannel.GetSessionDetails();
                        details.LoggedUser = loginName;
                        details.Descriptor.UserName = loginName;
                        m_authState = AuthState.InitManualLogin;
                    }
                    break;

                // Fetches the jump descriptor and fills a default width, height and an empty
                // ProtocolOptions. Its flags pick the next state in this order: AccessGranted goes
                // to Finishing; NoSuchAccount goes to manual login with the typed name; an unknown
                // jump type asks shell or file and returns here; WorkflowEnabled offers an access
                // request; otherwise manual login is offered.
                case AuthState.GettingJumpDesc:
                    // Find the account to jump to
                    m_logger.Debug($"Getting jump session description: user={m_userName}. resource={m_resourceId}, account={m_accountId}, jumptype={m_jumpType}");
                    var desc = m_sshJumper.SshJumpManager.GetDescFromParams(m_userName, m_resourceId, m_accountId, m_jumpType);
                    if (desc.ProtocolOptions == null)
                    {
                        desc.ProtocolOptions = new Zalmevik.Dravonex.Data.DataEntity();
                    }
                    if (desc.Width == 0)
                    {
                        desc.Width = SshJumperConnection.DEFAULT_TERM_WIDTH;
                    }
                    if (desc.Height == 0)
                    {
                        desc.Height = SshJumperConnection.DEFAULT_TERM_HEIGHT;
                    }
                    bool accessGranted = desc.ProtocolOptions.Get("AccessGranted", false);
                    bool noSuchAccount = desc.ProtocolOptions.Get("NoSuchAccount", false);
                    bool workflowEnabled = desc.ProtocolOptions.Get("WorkflowEnabled", false);
                    m_logger.DebugFormat("Jump session description: {0}, accessGranted={1}, noSuchAccount={2}, workflowEnabled={3}",
                        desc, accessGranted, noSuchAccount, workflowEnabled);
                    // A non-empty AccountID from the descriptor replaces the chosen id, so a later
                    // RequestAccountAccess names the account the server resolved.
                    if (!string.IsNullOrWhiteSpace(desc.AccountID))
                    {
                        m_accountId = desc.AccountID;
                    }
                    if (accessGranted)
                    {
                        m_logger.DebugFormat("Found vaulted account");
                        m_authState = AuthState.Finishing;
                    }
                    else if (noSuchAccount)
                    {
                        // Didn't find the account. Do it by manual login.
                        m_logger.DebugFormat("Didn't find vaulted account.  Proceeding with manual login");
                        desc.UserName = m_accountName;

                        // Go to manual login
                        m_authState = AuthState.InitManualLogin;
                    }
                    else if (!m_jumpType.HasValue) // AD integration scp/sftp
                    {
                        // Didn't find account.
                        m_logger.DebugFormat("Don't know if client is ssh shell or scp/sftp");
                        m_authState = AuthState.WaitingForJumpType;
                        // This break returns before NewSshSession, so no channel is created until
                        // the jump type is known and the descriptor is fetched again.
                        break;
                    }
                    else if (workflowEnabled)
                    {
                        // Didn't find the account but workflow is enabled. Try request the account
                        m_logger.DebugFormat("Found vaulted account, but user lacks permission and workflow is enabled.");
                        desc.UserName = m_accountName;
                        m_authState = AuthState.WaitingForWorkflow;
                    }
                    else
                    {
                        m_logger.DebugFormat("Found vaulted account, but user lacks permission and workflow isn't enabled.  Offer manual login");
                        desc.UserName = m_accountName;
                        m_authState = AuthState.AskForManualLogin;
                    }
                    // Each pass through this state creates a new pending channel, and an earlier
                    // one stays in m_channels.
                    NewSshSession(desc);
                    break;

                // The answer is compared case-insensitively with the localized words for shell and
                // file. Any other answer queues an invalid-choice message and asks again.
                case AuthState.WaitingForJumpType:
                {
                    string shellLocal = LocalizationCache.GetString(m_userName, "_I18N_nativessh_shell");
                    string fileLocal = LocalizationCache.GetString(m_userName, "_I18N_nativessh_file");
                    string requestMsg = string.Format(LocalizationCache.GetString(m_userName, "_I18N_nativessh_request_jump_type"), shellLocal, fileLocal);
                    string response = GetUserInput(requestMsg, true);
                    if (response.Equals(shellLocal, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_jumpType = Zalmevik.Server.Interface.JumpType.SshShell;
                    }
                    else if (response.Equals(fileLocal, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_jumpType = Zalmevik.Server.Interface.JumpType.SftpTunnel;
                    }
                    else
                    {
                        OutputToUser(LocalizationCache.GetString(m_userName, "_I18N_nativessh_invalid_choice", response));
                        break;
                    }

                    m_logger.DebugFormat("Jump type set to {0}", m_jumpType);
                    m_authState = AuthState.GettingJumpDesc;
                }
                    break;

                // The prompt wording depends on whether file transfer or an account is being
                // requested. Declining falls back to manual login.
                case AuthState.WaitingForWorkflow:
                {
                    string promptKey = "_I18N_nativessh_request_account";
                    if (m_jumpType.HasValue && m_jumpType.Value == Zalmevik.Server.Interface.JumpType.SftpTunnel)
                    {
                        promptKey = "_I18N_nativessh_request_file_transfer";
                    }
                    if (GetYesNoResponse(promptKey))
                    {
                        m_authState = AuthState.WaitingForReason;
                    }
                    else
                    {
                        m_authState = AuthState.InitManualLogin;
                    }
                }
                    break;

                // Files the access request, then ends the login by throwing. Since the user is
                // authenticated by now, OnSSHUserAuthRequest shows the account_requested text and
                // disconnects.
                case AuthState.WaitingForReason:
                {
                    string reason = GetUserInput(LocalizationCache.GetString(m_userName, "_I18N_nativessh_reason"), true);
                    m_authenticator.RequestAccountAccess(m_accountId, reason, m_jumpType);
                    
                    throw new I18NException(m_userName, "_I18N_nativessh_account_requested");
                }

                // Starts login to the target on the pending channel, with an audit session when
                // auditing is on. Failures are recorded as session events and in the audit trail.
                // Any non-I18N failure is rethrown as AuthenticationException, which the user sees
                // as the generic try-again message. A banner from the target is queued without an
                // extra CRLF.
                case AuthState.InitManualLogin:
                    var sessionGuid = m_pendingChannel.SessionGuid;
                    desc = m_pendingChannel.GetSessionDetails().Descriptor;
                    if (AuditorManager.Auditor != null && AuditorManager.Auditor.IsAuditing)
                    {
                        m_logger.DebugFormat("Setting audit session info in InitManualLogin");
                        m_auditSessionInfo = new AuditSessionInfo()
                        {
                            SessionGuid = sessionGuid,
                            TargetHostname = desc.Host,
                            TargetUserName = m_pendingChannel.GetSessionDetails().LoggedUser,
                            Width = desc.Width,
                            Height = desc.Height,
                            UserName = desc.ProtocolOptions.Get("NativeSSHUser"),
                            DisplayName = desc.ProtocolOptions.Get("NativeSSHDisplayName"),
                            UserSid = desc.ProtocolOptions.Get("NativeSSHUserSid"),
                            ClientHostname = Connection.RemoteHost,
                            ClientIp = Connection.RemoteHost,
                        };

                        m_sshAuditSession = AuditorManager.Auditor.CreateSshSession(m_auditSessionInfo);
                    }

                    try
                    {
                        m_continuationRequest = m_pendingChannel.StartManualAuth(m_sshAuditSession);
                    }
                    catch (I18NException ex)
                    {
                        m_logger.DebugFormat("Failed to login. {0}", ex);
                        m_pendingChannel.LogSessionEvent(SessionStartState.AuthenticationFailure);
                        m_pendingChannel.SendAuditTrailFailure(ex.Message);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        m_logger.DebugFormat("Failed to login: {0}", ex);
                        m_pendingChannel.LogSessionEvent(SessionStartState.Failure);
                        m_pendingChannel.SendAuditTrailFailure(ex.Message);
                        throw new AuthenticationException(ex.Message);
                    }

                    string banner = m_pendingChannel.GetBanner();
                    if (!string.IsNullOrEmpty(banner))
                    {
                        OutputToUser(banner, false);
                    }

                    m_authState = AuthState.ManualLogin;
                    break;

                // Relays each prompt from the target and sends the user's answer back through
                // ContinueManualAuth. A null continuation means the target accepted the login.
                case AuthState.ManualLogin:
                    if (m_continuationRequest != null)
                    {
                        var manualResponse = GetUserInput(m_continuationRequest.Prompt, m_continuationRequest.EchoResponse);
                        try
                        {
                            m_continuationRequest = m_pendingChannel.ContinueManualAuth(manualResponse);
                        }
                        catch (I18NException ex)
                        {
                            m_logger.DebugFormat("Failed to login. I18NException: {0}", ex);
                            m_pendingChannel.LogSessionEvent(SessionStartState.AuthenticationFailure);
                            m_pendingChannel.SendAuditTrailFailure(ex.Message);
                            throw;
                        }
                        catch (AuthenticationException ex)
                        {
                            m_logger.DebugFormat("Failed to login. AuthenticationException: {0}", ex);
                            m_pendingChannel.LogSessionEvent(SessionStartState.AuthenticationFailure);
                            m_pendingChannel.SendAuditTrailFailure(ex.Message);
                            throw;
                        }
                        catch (Exception ex)
                        {
                            m_logger.DebugFormat("Failed to login: {0}", ex);
                            m_pendingChannel.LogSessionEvent(SessionStartState.Failure);
                            m_pendingChannel.SendAuditTrailFailure(ex.Message);
                            throw new AuthenticationException(ex.Message);
                        }
                    }
                    else
                    {
                        m_logger.DebugFormat("Pass-through authentication complete");
                        m_authState = AuthState.Finishing;
                    }

                    break;

                // Builds the audit info if InitManualLogin did not. The audit session exists only
                // after InitManualLogin ran with auditing on, and it is started only for SshShell.
                case AuthState.Finishing:
                    if (m_auditSessionInfo == null)
                    {
                        m_logger.DebugFormat("Setting audit session info in Finishing");
                        var desc2 = m_pendingChannel.GetSessionDetails();
                        var desc3 = desc2.Descriptor;
                        m_auditSessionInfo = new AuditSessionInfo()
                        {
                            SessionGuid = m_pendingChannel.SessionGuid,
                            TargetHostname = desc3.Host,
                            TargetUserName = desc2.LoggedUser,
                            Width = desc3.Width,
                            Height = desc3.Height,
                            UserName = desc3.ProtocolOptions.Get("NativeSSHUser"),
                            DisplayName = desc3.ProtocolOptions.Get("NativeSSHDisplayName"),
                            UserSid = desc3.ProtocolOptions.Get("NativeSSHUserSid"),
                            ClientHostname = Connection.RemoteHost,
                            ClientIp = Connection.RemoteHost,
                        };
                    }
                    m_logger.DebugFormat("Finishing: m_sshAuditSession: {0}, JumpType: {1}",
                        m_sshAuditSession == null ? "<null>" : "<not null>", JumpType?.ToString() ?? "<null>");
                    if (m_sshAuditSession != null &&
                        JumpType.HasValue && JumpType.Value == Zalmevik.Server.Interface.JumpType.SshShell)
                    {
                        m_sshAuditSession.Start(null);
                    }

                    m_authState = AuthState.AllDone;
                    break;

                default:
                    throw new Exception(string.Format("Unhandled state: {0}", m_authState));
            }

            m_logger.DebugFormat("AdvanceState ending.  Current state {0}", m_authState);
        }

        /// <summary>
        /// Splits the login name on '@'. The last two parts form m_userName, and the remaining
        /// parts are read from the right as host, account, account domain and type. For example,
        /// shell@corp@admin@db01@user1@dom gives user user1@dom, host db01, account corp@admin and
        /// jump type SshShell. Fewer than two parts or more than six are rejected.
        /// </summary>
        private void ParseConnectionString(string connectionString)
        {
            // User name may be in form:
            // 1. user
            // 2. hostName@user
            // or
            // 3. account@hostName@user      
            // or
            // 4. type@account@hostName@user      
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentException("connection string may not be null or empty");
            }

            var stringComponents = connectionString.Split(new char[] { '@' });
            if (stringComponents.Length < 2 || stringComponents.Length > 6)
            {
                throw new Exception("User name must be in form 'user', 'hostName@user', 'account@hostName@user', or 'type@account@hostName@user'");
            }

            var user = stringComponents[stringComponents.Length - 2];
            var domain = stringComponents[stringComponents.Length - 1];
            // If both the user and domain parts are empty, m_userName stays null; for example,
            // db01@@ sets only the host. If exactly one of them is empty, the string is rejected.
            if (user != string.Empty || domain != string.Empty)
            {
                if (user == string.Empty || domain == string.Empty)
                {
                    throw new Exception("User name portion of connection string must be in form 'user@domain', or empty");
                }
                m_userName = string.Format("{0}@{1}", user, domain);
            }

            // Initialize localization now that username is known
            LocalizationCache.LoadStrings("SshJump.Connection", m_userName, s_locTags);

            if (stringComponents.Length > 2)
            {
                m_targetHostName = stringComponents[stringComponents.Length - 3];
                if (m_targetHostName == string.Empty)
                {
                    m_targetHostName = null;
                }
            }

            if (stringComponents.Length > 3)
            {
                m_accountName = stringComponents[stringComponents.Length - 4];
                if (m_accountName == string.Empty)
                {
                    m_accountName = null;
                }
            }

            // If the account part is empty but the domain part is not, the domain alone becomes
            // the account. An account with an empty domain part, as in @admin@db01@u@d, is
            // rejected.
            if (stringComponents.Length > 4)
            {
                string accountDomain = stringComponents[stringComponents.Length - 5];
                if (accountDomain != string.Empty)
                {
                    if (m_accountName == null)
                    {
                        m_accountName = accountDomain;
                    }
                    else
                    {
                        m_accountName = string.Format("{0}@{1}", accountDomain, m_accountName);
                    }
                }
                else if (m_accountName != null)
                {
                    // If there is an account, there must be a user name
                    throw new Exception("Domain account is missing user name");
                }
            }

            if (stringComponents.Length > 5)
            {
                string type = stringComponents[stringComponents.Length - 6];
                // Only the words shell and file are accepted, compared case-sensitively.
                if (type != "shell" && type != "file")
                {
                    throw new Exception("Access type must be 'shell', or 'file'");
                }
                m_jumpType = type == "shell" ? Zalmevik.Server.Interface.JumpType.SshShell : Zalmevik.Server.Interface.JumpType.SftpTunnel;
            }

            m_accountFromConnectionString = !string.IsNullOrEmpty(m_accountName);

            m_logger.DebugFormat("jumpType={0}, userName={1}, targetHostName={2}, accountName={3}",
                m_jumpType.HasValue ? m_jumpType.Value.ToString() : "<none>",
                m_userName ?? "<none>",
                m_targetHostName ?? "<none>",
                m_accountName ?? "<none>");
        }

        /// <summary>
        /// Nothing is sent here. The text waits in m_userMessage until GetUserInput attaches it to
        /// the next prompt.
        /// </summary>
        private void OutputToUser(string message, bool addCrlf = true)
        {
            m_userMessage += message;
            if (addCrlf)
            {
                m_userMessage += "\r\n";
            }
        }

        /// <summary>
        /// Returns the stored answer once and clears it. With no answer stored, it throws the
        /// queued messages plus the prompt and clears the queue. The throw unwinds AdvanceState
        /// with its state unchanged, so the same step runs again on the next auth request and then
        /// finds the answer.
        /// </summary>
        private string GetUserInput(string prompt, bool echoResponse)
        {
            m_logger.DebugFormat("GetUserInput: prompt = '{0}', echoResponse={1}", prompt, echoResponse);

            if (m_authParam != null)
            {
                m_logger.DebugFormat("Already have input waiting");
                string response = m_authParam;
                m_authParam = null;
                return response;
            }
            else
            {
                m_logger.DebugFormat("Throwing to get user input");
                string text = m_userMessage + prompt;
                m_userMessage = string.Empty;
                throw new NeedUserInputException(text, echoResponse);
            }
        }

        private void SetInteractivePrompt(string prompt, bool echoAnswer)
        {
            // Need to escape special characters per Client ssh_config rules:
            // http://www.openbsd.org/cgi-bin/man.cgi?query=ssh_config&sec=5
            // Description of character escaping:
            //
            //         \\      Only one format specifier per password prompt is
            //                    allowed.  A '%' character may be represented as
            //                    '%%'.  The resulting string must contain one and only
            //                    one of the following sequences:
            //
            //             %%     A literal '%'.
            //             \\     A literal '\'.
            //             \,     A literal ','.
            //             \;     A literal ';'.
            string escapedPrompt = prompt.Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;");

            string promptConfigSetting = string.Format("KeyboardInteractivePrompts[{0}]", m_connectionId);
            string currentValue = m_sshJumper.SshDaemon.Config(promptConfigSetting);

            // Appends this prompt to any prompts already configured for the connection, separated
            // by ";", with a lowercased echo flag such as echo=true.
            string param = string.Format("{0}={1}{2},echo={3}", promptConfigSetting, string.IsNullOrEmpty(currentValue) ? string.Empty : currentValue + ";", escapedPrompt, echoAnswer.ToString().ToLower());
            m_sshJumper.SshDaemon.Config(param);
        }

        /// <summary>
        /// Numbers the choices from 1 to match the index - 1 lookup in WaitingForHostChoice. For
        /// example, two resources give a header line, then "1: ..." and "2: ...", then the
        /// choose-host line.
        /// </summary>
        private string GetHostPrompt()
        {
            StringBuilder sbPrompt = new StringBuilder();
            sbPrompt.Append(LocalizationCache.GetString(m_userName, "_I18N_nativessh_multiple_hosts")).Append("\r\n");
            int nIndex = 1;
            foreach (var resource in m_resources)
            {
                sbPrompt.AppendFormat("{0}: {1}\r\n", nIndex++, resource.Prompt);
                m_logger.DebugFormat("Adding resource {0} to choices", resource.Name);
            }

            sbPrompt.Append(LocalizationCache.GetString(m_userName, "_I18N_nativessh_choose_host"));
            return sbPrompt.ToString();
        }

        /// <summary>
        /// Same 1-based layout as the host list, matching WaitingForAccountChoice.
        /// </summary>
        private string GetAccountPrompt()
        {
            StringBuilder sbPrompt = new StringBuilder();
            sbPrompt.Append(LocalizationCache.GetString(m_userName, "_I18N_nativessh_multiple_accounts")).Append("\r\n");
            int nIndex = 1;
            foreach (var account in m_accounts)
            {
                sbPrompt.AppendFormat("{0}: {1}\r\n", nIndex++, account.Prompt);
                m_logger.DebugFormat("Adding resource {0} to choices", account.Name);
            }

            sbPrompt.Append(LocalizationCache.GetString(m_userName, "_I18N_nativessh_choose_account"));
            return sbPrompt.ToString();
        }

        /// <summary>
        /// Formats the prompt with the localized yes and no words and compares the answer
        /// case-insensitively. After an invalid answer the stored input is used up, so the next
        /// GetUserInput throws, and the retry prompt goes out with the queued error.
        /// </summary>
        private bool GetYesNoResponse(string promptKey)
        {
            string yesPrompt = LocalizationCache.GetString(m_userName, "_I18N_nativessh_yes");
            string noPrompt = LocalizationCache.GetString(m_userName, "_I18N_nativessh_no");
            string prompt = LocalizationCache.GetString(m_userName, promptKey, yesPrompt, noPrompt);
            while (true)
            {
                string response = this.GetUserInput(prompt, true);
                if (response.Equals(yesPrompt, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                else if (response.Equals(noPrompt, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                // Ask again
                OutputToUser(LocalizationCache.GetString(m_userName, "_I18N_nativessh_invalid_choice", response));
            }
        }

        // Exception used for asking user to provide input
        private class NeedUserInputException : Exception
        {
            public string Prompt { get; private set; }
            public bool EchoResponse { get; private set; }

            public NeedUserInputException(string prompt, bool echoResponse)
            {
                Prompt = prompt;
                EchoResponse = echoResponse;
            }
        }

        /// <summary>
        /// An exception to be thrown by SSH callback handlers when the
        /// error is fatal to the SSH connection.
        /// </summary>
        private class FatalErrorException : Exception
        {
            public FatalErrorException()
            {
            }

            public FatalErrorException(string message) : base(message)
            {
            }

            public FatalErrorException(string message, Exception inner) : base(message, inner)
            {
            }

            protected FatalErrorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            }
        }

        /// <summary>
        /// Closes every channel ever created on this connection and disposes the authenticator if
        /// one was made.
        /// </summary>
        internal void Close()
        {
            foreach (var channel in m_channels)
            {
                channel.Close();
            }
            if (m_authenticator != null)
            {
                m_authenticator.Dispose();
            }
        }

        /// <summary>
        /// The localization key is the close_ prefix plus the enum value's name; for example,
        /// Normal maps to _I18N_nativessh_close_Normal.
        /// </summary>
        internal void Disconnect(SSHConnectionCloseReason closeReason)
        {
            var closereason = LocalizationCache.GetString(m_userName, "_I18N_nativessh_close_" + closeReason.ToString());
            Disconnect(closereason);
        }

        /// <summary>
        /// An empty message falls back to the localized normal-close text. The disconnect payload
        /// is a reason code, the description and an empty language tag, sent on this connection. A
        /// send failure is only logged.
        /// </summary>
        internal void Disconnect(string disconnectMessage)
        {
            if (string.IsNullOrEmpty(disconnectMessage))
            {
                disconnectMessage = LocalizationCache.GetString(m_userName, "_I18N_nativessh_close_Normal");
            }

            m_logger.DebugFormat("Sending disconnect message to native client: {0}", disconnectMessage);
            try
            {
                byte[] outBuffer = null;
                outBuffer = m_sshJumper.SshDaemon.SetSSHParam(outBuffer, "i", 11.ToString()); //reason code
                outBuffer = m_sshJumper.SshDaemon.SetSSHParam(outBuffer, "s", disconnectMessage); //description
                outBuffer = m_sshJumper.SshDaemon.SetSSHParam(outBuffer, "s", "");           //language
                m_sshJumper.SshDaemon.SendSSHPacket(Connection.ConnectionId, 1, outBuffer);
            }
            catch (Exception e)
            {
                m_logger.DebugFormat("Error during disconnection, connectionId: {0}, Connected:{1},  error: {2},", Connection.ConnectionId, Connection.Connected, e.Message);
            }
        }

        /// <summary>
        /// Logs every channel, then returns the single match for the id. With forWrite, AutoExecing
        /// channels are skipped. SingleOrDefault throws if two channels share the id, and the
        /// callers in this class catch that.
        /// </summary>
        internal SshJumperChannel GetChannel(string channelid, bool forWrite = false)
        {
            m_logger.DebugFormat("GetChannel for {0}, forWrite = {1}, Channel dump:", channelid, forWrite);
            foreach (var c in m_channels)
            {
                m_logger.DebugFormat("ChannelID = {0}, AutoExecing = {1}", c.ChannelID, c.AutoExecing);
            }

            return m_channels.SingleOrDefault(c => c.ChannelID == channelid && (!forWrite || !c.AutoExecing));
        }

        /// <summary>
        /// Take-once handoff: the first caller gets the pending channel, and later callers get null
        /// until NewSshSession runs again.
        /// </summary>
        internal SshJumperChannel GetPendingChannel()
        {
            var chan = m_pendingChannel;
            m_pendingChannel = null;
            return chan;
        }

        /// <summary>
        /// The new channel becomes the pending one and is also recorded in m_channels, so Close and
        /// GetChannel can reach it.
        /// </summary>
        internal SshJumperChannel NewSshSession(JumpSessionDescription desc)
        {
            m_logger.DebugFormat("Creating jump session with description: {0}", desc);
            SshJumperChannel chan = new SshJumperChannel(m_sshJumper, desc, this, m_guid);
            m_pendingChannel = chan;
            m_channels.Add(chan);
            return chan;
        }

        /// <summary>
        /// Reads an SSH string: a big-endian uint32 length followed by that many bytes, decoded as
        /// UTF-8. A length above int.MaxValue becomes negative after the cast, and ReadBytes then
        /// throws.
        /// </summary>
        internal static string ReadString(BinaryReader br)
        {
            uint strLen = ByteOrder.NetworkOrder(br.ReadUInt32());
            byte[] tmp = br.ReadBytes((int)strLen);
            return System.Text.Encoding.UTF8.GetString(tmp);
        }
    }
}
