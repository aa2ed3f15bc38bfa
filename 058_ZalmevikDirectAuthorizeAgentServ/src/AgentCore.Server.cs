using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Net.NetworkInformation;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using RemoveProxyCredentialsRequest = Zalmevik.DirectAuthorize.Agent.Common.RemoveProxyCredentialsRequest;
using Zalmevik.DirectAudit.AuditTrail.Common;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// The agent's state, caches and timers, its construction, and the five named pipes
    /// (System, Lsa, SvcHost, Admin, User) through which the tools reach ProcessMessage.
    /// </summary>
    public partial class AgentCore
    {
        private const int WIN10_MAJOR_VERSION = 10;
        private const int ERROR_LOGON_FAILURE = 1326;
        private const int ERROR_BAD_USERNAME_PASSWORD = ERROR_LOGON_FAILURE;
        private const int ERROR_LOGON_TYPE_NOT_GRANTED = 1385;

        private readonly object m_stateMutex = new object();
        private readonly object m_mutex = new object();
        private AgentState m_currentState = AgentState.Stopped;
        private string m_currentStateDescription = string.Empty;
        private string m_currentZoneCanonicalName;
        private IRoleProvider m_roleProvider;
        private readonly IRoleSource m_roleSource;
        private bool m_disposed;
        private bool m_domainConnected;
        private bool m_isLocalAccountSyncRunning;
        private bool m_runVaultedShellExtReg;
        private bool m_areBindingsInitialized;
        private string m_preferedSite;
        private readonly string m_domain;
        private readonly string m_machine;
        private readonly string m_suiteVersion;
        private AuditEventDefinition m_auditEventsDef;

        private readonly Dictionary<int, Session> m_sessions = new Dictionary<int, Session>();
        private readonly AgingDictionary<int, RunAsSession> m_runAsSession = new AgingDictionary<int, RunAsSession>();
        private readonly Dictionary<int, RunWithVaultedAccountSession> m_runWithVautledAccountSession = new Dictionary<int, RunWithVaultedAccountSession>();
        private readonly Dictionary<int, Dictionary<string, CloudManagedAccount>> m_cloudManagedAccountSessions = new Dictionary<int, Dictionary<string, CloudManagedAccount>>();
        private readonly Dictionary<Luid, LogonInfo> m_logonInfo = new Dictionary<Luid, LogonInfo>();
        private readonly Dictionary<Guid, AccessTokenInfo> m_accessTokenInfo = new Dictionary<Guid, AccessTokenInfo>();
        private readonly Dictionary<Guid, LoopBackInfo> m_loopBackInfo = new Dictionary<Guid, LoopBackInfo>();
        private readonly Dictionary<int, PendingServerRequest> m_pendingServerRequests = new Dictionary<int, PendingServerRequest>();
        private readonly ConcurrentDictionary<string, MfaSession> m_mfaSession = new ConcurrentDictionary<string, MfaSession>();
        private readonly ConcurrentDictionary<string, bool> m_dzEnabledTargets = new ConcurrentDictionary<string, bool>();
        private readonly List<Process> m_dzTrayProcesses = new List<Process>();
        private readonly Dictionary<int, ProcessInfo> m_runAsProcessInfo = new Dictionary<int, ProcessInfo>();
        private PersistentCacheDictionary<OfflineProfile> m_mfaOfflineProfiles;
        private RecentLogons m_recentLogons;
        private MFAUserSidCache m_userSidCache;
        private readonly CertVerifyCache m_certVerifyCache = new CertVerifyCache();
        private readonly PsSessionManager m_psSessionManager = new PsSessionManager();
        private readonly AuditNotificationManager m_auditNotificationManager = new AuditNotificationManager();
        private ConsoleLogonUserManager m_consoleLogonUserManager;
        private RemoteLogonUserManager m_remoteLogonUserManager;

        private readonly GracePeriodHandler<Tuple<int, SerializableSid>, NonStatefulStopwatch, NonStatefulStopwatch.Actions> m_gracePeriodHandlerMfaForRunAsRole =
            new GracePeriodHandler<Tuple<int, SerializableSid>, NonStatefulStopwatch, NonStatefulStopwatch.Actions>(
                () => AgentSettings.EnableMFARunasRoleGracePeriod ? AgentSettings.MFARunAsRoleGracePeriod : TimeSpan.Zero,
                AgentSettings.MFARunAsRoleGracePeriodMaxConfigurableValue, AgentSettings.MFARunAsRoleGracePeriodMinConfigurableValue);
        private readonly GracePeriodHandler<Tuple<int, SerializableSid>, NonStatefulStopwatch, NonStatefulStopwatch.Actions> m_gracePeriodHandlerWindowsAuthForRunAsRole =
            new GracePeriodHandler<Tuple<int, SerializableSid>, NonStatefulStopwatch, NonStatefulStopwatch.Actions>(
                () => AgentSettings.EnableWindowsAuthRunasRoleGracePeriod ? AgentSettings.WindowsAuthRunAsRoleGracePeriod : TimeSpan.Zero,
                AgentSettings.WindowsAuthRunAsRoleGracePeriodMaxConfigurableValue, AgentSettings.WindowsAuthRunAsRoleGracePeriodMinConfigurableValue);
        private readonly GracePeriodHandler<Tuple<int, SerializableSid>, NonStatefulStopwatch, NonStatefulStopwatch.Actions> m_gracePeriodHandlerWindowsAuthForRunWithVaultedAcc =
            new GracePeriodHandler<Tuple<int, SerializableSid>, NonStatefulStopwatch, NonStatefulStopwatch.Actions>(
                () => AgentSettings.EnableWindowsAuthRunasRoleGracePeriod ? AgentSettings.WindowsAuthRunAsRoleGracePeriod : TimeSpan.Zero,
                AgentSettings.WindowsAuthRunAsRoleGracePeriodMaxConfigurableValue, AgentSettings.WindowsAuthRunAsRoleGracePeriodMinConfigurableValue);
        private readonly GracePeriodHandler<SecurityIdentifier, LockScreenStatefulStopwatch, LockScreenStatefulStopwatch.Actions> m_gracePeriodHandlerForLockScreen =
            new GracePeriodHandler<SecurityIdentifier, LockScreenStatefulStopwatch, LockScreenStatefulStopwatch.Actions>(
                () => AgentSettings.EnableMFALockScreenGracePeriod ? AgentSettings.MFALockScreenGracePeriod : TimeSpan.Zero,
                TimeSpan.MaxValue, TimeSpan.Zero);

        private Timer m_initializationTimer;
        private Timer m_heartbeatTimer;
        private Timer m_bindingCheckTimer;
        private Timer m_auditCheckTimer;
        private Timer m_refreshLocalInfoTimer;
        private Timer m_refreshCloudInfoTimer;
        private Timer m_cacheRefreshTimer;
        private Timer m_cleanStaleDataTimer;
        private Timer m_cleanMfaSessionTimer;
        private Timer m_cleanRunAsSessionTimer;
        private Timer m_zonelessClockTimer;
        private Timer m_dnsRefreshTimer;
        private Timer m_agentHealthSyncTimer;
        private Timer m_localAccountSyncTimer;
        private Timer m_McAfeeCPIntegrationTimer;
        private RegularUpdateHandle m_reconnectUpdater;
        private RegularUpdateHandle m_psRemoteUpdater;

        private PipeServer m_systemPipeServer;
        private PipeServer m_lsaPipeServer;
        private PipeServer m_svcHostPipeServer;
        private PipeServer m_adminPipeServer;
        private PipeServer m_userPipeServer;

        private static readonly SecurityIdentifier AuthenticatedUserSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);

        /// <summary>
        /// Builds the agent over the given role source, loads its caches and opens its pipes.
        /// </summary>
        public AgentCore(IRoleSource roleSource)
        {
            if (roleSource == null)
                throw new ArgumentNullException("roleSource");
            m_roleSource = roleSource;
            m_domain = AgentSettings.Domain;
            m_machine = Environment.MachineName;
            m_suiteVersion = FileVersionInfo.GetVersionInfo(typeof(AgentCore).Assembly.Location).ProductVersion;

            Directory.CreateDirectory(AgentSettings.CacheDirectory);
            m_mfaOfflineProfiles = PersistentCacheDictionary<OfflineProfile>.Load(Path.Combine(AgentSettings.CacheDirectory, FileNames.OfflineProfiles), FileMode.OpenOrCreate);
            m_recentLogons = new RecentLogons(Path.Combine(AgentSettings.CacheDirectory, FileNames.RecentLogons), FileMode.OpenOrCreate);
            m_userSidCache = new MFAUserSidCache(AgentSettings.CacheDirectory, FileNames.UserSidCache);

            m_roleProvider = new MemoryRoleProvider(roleSource);
            // The event definitions lie beside the exe, where the audit trail's event log target reads them
            m_auditEventsDef = ServerAudit.GetAuditEventDefinition(
                Path.Combine(Path.GetDirectoryName(typeof(AgentCore).Assembly.Location), "AuditTrailEvents.xml"));

            m_cacheRefreshTimer = new Timer(RefreshCacheCallback, null, Timeout.Infinite, Timeout.Infinite);
            m_refreshCloudInfoTimer = new Timer(RefreshCloudInfo, null, Timeout.Infinite, Timeout.Infinite);
            m_agentHealthSyncTimer = new Timer(SyncAgentHealth, null, Timeout.Infinite, Timeout.Infinite);
            m_zonelessClockTimer = new Timer(ClockHeartbeat, null, TimeSpan.Zero, Utilities.TimeSpanInfinite);
            m_bindingCheckTimer = new Timer(CheckBindings, null, TimeSpan.Zero, AgentSettings.BindingCheckInterval);
            m_cleanRunAsSessionTimer = new Timer(CleanRunAsSession, null, AgentSettings.CleanRunAsSessionInterval, Utilities.TimeSpanInfinite);
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;

            // Until CheckZone has set the state from the join settings, requests that need the
            // zone are answered "not initialized" (logon checks wait for it).
            lock (m_stateMutex)
            {
                CurrentState = AgentState.Initializing;
            }
            m_reconnectUpdater = new RegularUpdateHandle(CheckZone);
            m_reconnectUpdater.RequestRun();

            m_systemPipeServer = StartListener("DirectAuthorizeSystem", AgentSettings.SystemNamedPipeListenerCount, ProcessSystemMessage,
                PipeAccess(SystemSid, null));
            m_lsaPipeServer = StartListener("DirectAuthorizeLsa", AgentSettings.LsaNamedPipeListenerCount, ProcessSystemMessage,
                PipeAccess(SystemSid, null));
            m_svcHostPipeServer = StartListener("DirectAuthorizeSvcHost", AgentSettings.SvcHostNamedPipeListenerCount, ProcessSystemMessage,
                PipeAccess(SystemSid, null));
            m_adminPipeServer = StartListener("DirectAuthorizeAdmin", AgentSettings.AdminNamedPipeListenerCount, ProcessAdminMessage,
                PipeAccess(SystemSid, AdminSid));
            m_userPipeServer = StartListener("DirectAuthorizeUser", AgentSettings.UserNamedPipeListenerCount, ProcessUserMessage,
                PipeAccess(SystemSid, AuthenticatedUserSid));
        }

        /// <see cref="IAgentState.GetAgentState"/>
        public AgentState GetAgentState()
        {
            return CurrentState;
        }

        /// <summary>
        /// The role provider, once the agent is past initialization and has a zone to answer from.
        /// </summary>
        private IRoleProvider GetRoleProvider()
        {
            lock (m_stateMutex)
            {
                if (m_roleProvider == null || m_currentState == AgentState.Initializing)
                    throw new NotInitializedException();
                if (m_currentState == AgentState.NotJoinedToZone)
                    throw new NotJoinedException();
                if (m_currentState == AgentState.Rescue)
                    throw new RescueException();
                return m_roleProvider;
            }
        }

        /// <summary>
        /// Refreshes the cached information of the users who logged on recently; those refreshed
        /// leave the recent logon list.
        /// </summary>
        private void RefreshCacheCallback(object state)
        {
            try
            {
                DeleteRecentLogonSids(GetRoleProvider().RefreshCache(GetRecentLogonSids(), AgentSettings.CacheRefreshAge));
            }
            catch (Exception e)
            {
                Log.Error("Unable to refresh the cache: {0}", e);
            }
        }

        private IEnumerable<SecurityIdentifier> GetRecentLogonSids()
        {
            lock (m_recentLogons)
            {
                return new List<SecurityIdentifier>(m_recentLogons.Sids);
            }
        }

        private void DeleteRecentLogonSids(IEnumerable<SecurityIdentifier> sids)
        {
            lock (m_recentLogons)
            {
                m_recentLogons.Delete(sids);
            }
        }

        /// <summary>
        /// Full control for the owner account; read and write for the callers the pipe is for.
        /// </summary>
        private static PipeSecurity PipeAccess(SecurityIdentifier owner, SecurityIdentifier callers)
        {
            PipeSecurity security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(owner, PipeAccessRights.FullControl, AccessControlType.Allow));
            if (callers != null)
                security.AddAccessRule(new PipeAccessRule(callers, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            return security;
        }

        private PipeServer StartListener(string name, int listenerCount, Func<ClientContext, AgentMessage, AgentMessage> processor, PipeSecurity security)
        {
            return new PipeServer(name, listenerCount, stream => HandleConnect(stream, processor), security);
        }

        private void StopListeners()
        {
            foreach (PipeServer server in new[] { m_systemPipeServer, m_lsaPipeServer, m_svcHostPipeServer, m_adminPipeServer, m_userPipeServer })
            {
                if (server != null)
                    server.Dispose();
            }
        }

        /// <summary>
        /// One client connection: the client sends its process id and thread id, the agent answers
        /// with its own process id; then each request gets one reply until the client closes.
        /// </summary>
        private void HandleConnect(NamedPipeServerStream stream, Func<ClientContext, AgentMessage, AgentMessage> processor)
        {
            try
            {
                ClientContext clientContext = new ClientContext();
                clientContext.ProcessId = BitConverter.ToInt32(ReadExactly(stream, 4), 0);
                clientContext.ThreadId = BitConverter.ToInt32(ReadExactly(stream, 4), 0);
                WriteData(stream, BitConverter.GetBytes(Process.GetCurrentProcess().Id));

                using (Process process = Process.GetProcessById(clientContext.ProcessId))
                {
                    clientContext.SessionId = process.SessionId;
                }
                using (clientContext.AccessToken = new AccessToken(PipeServer.GetClientIdentity(stream)))
                {
                    while (stream.IsConnected)
                    {
                        AgentMessage request;
                        try
                        {
                            request = AgentMessage.DeserializeMessage(stream);
                        }
                        catch (EndOfStreamException)
                        {
                            break;
                        }
                        catch (IOException)
                        {
                            break;
                        }
                        WriteData(stream, ProcessMessage(clientContext, request, processor).ToByteArray());
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Unexpected error serving a client: {0}", e);
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(data, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return data;
        }

        private static void WriteData(PipeStream pipeStream, byte[] data)
        {
            pipeStream.Write(data, 0, data.Length);
            pipeStream.Flush();
        }

        /// <summary>
        /// Requests of the system components (logon, LSA, service hosts).
        /// </summary>
        private AgentMessage ProcessSystemMessage(ClientContext clientContext, AgentMessage request)
        {
            if (request is IsLogonPermittedRequest) return IsLogonPermitted(clientContext, (IsLogonPermittedRequest)request);
            if (request is GetAuditStateRequest) return GetAuditState(clientContext, (GetAuditStateRequest)request);
            if (request is GetRunAsAccessTokenRequest) return GetRunAsAccessToken(clientContext, (GetRunAsAccessTokenRequest)request);
            if (request is GetServerAccessTokenRequest) return GetServerAccessToken(clientContext, (GetServerAccessTokenRequest)request);
            if (request is GetApplicationLogonAccessTokenRequest) return GetApplicationLogonAccessToken(clientContext, (GetApplicationLogonAccessTokenRequest)request);
            if (request is GetNetworkSessionAccessTokenRequest) return GetNetworkSessionAccessToken(clientContext, (GetNetworkSessionAccessTokenRequest)request);
            if (request is GetLoopBackClientLogonInfoRequest) return GetLoopBackClientLogonInfo(clientContext, (GetLoopBackClientLogonInfoRequest)request);
            if (request is SetLoopBackInfoRequest) return SetLoopBackInfo(clientContext, (SetLoopBackInfoRequest)request);
            if (request is AddLogonFailureAuditTrailRequest) return AddLogonFailureAuditTrail(clientContext, (AddLogonFailureAuditTrailRequest)request);
            if (request is LogonAuditTrailRequest) return LogonAuditTrail(clientContext, (LogonAuditTrailRequest)request);
            if (request is PsRemoteCommandExecutionRequest) return PsRemoteCommandExecution(clientContext, (PsRemoteCommandExecutionRequest)request);
            if (request is IsTargetDzEnabledRequest) return IsTargetDzEnabled(clientContext, (IsTargetDzEnabledRequest)request);
            if (request is ClearLogonInfoRequest) return ClearLogonInfo(clientContext, (ClearLogonInfoRequest)request);
            if (request is GetActiveDesktopRequest) return GetActiveDesktopBySession(clientContext, (GetActiveDesktopRequest)request);
            if (request is GetDomainConnectedRequest) return GetDomainConnected(clientContext, (GetDomainConnectedRequest)request);
            if (request is AccountOperationRequest) return CreateAccountOperation(clientContext, (AccountOperationRequest)request);
            return ProcessUserMessage(clientContext, request);
        }

        /// <summary>
        /// Requests of the administrator tools (dzdiag, dzdump, dzflush, dzrefresh, the control panel).
        /// </summary>
        private AgentMessage ProcessAdminMessage(ClientContext clientContext, AgentMessage request)
        {
            if (request is GetDiagnosticsRequest) return GetDiagnostics(clientContext, (GetDiagnosticsRequest)request);
            if (request is GetOfflineMfaDiagnosticsRequest) return GetOfflineMfaDiagnostics(clientContext, (GetOfflineMfaDiagnosticsRequest)request);
            if (request is DumpCacheRequest) return DumpCache(clientContext, (DumpCacheRequest)request);
            if (request is RefreshCacheRequest) return RefreshCache(clientContext, (RefreshCacheRequest)request);
            if (request is FlushCacheRequest) return FlushCache(clientContext, (FlushCacheRequest)request);
            if (request is GetAuthorizationInfoExRequest) return GetAuthorizationInfoEx(clientContext, (GetAuthorizationInfoExRequest)request);
            if (request is SaveProxyCredentialsRequest) return SaveProxyCredentials(clientContext, (SaveProxyCredentialsRequest)request);
            if (request is LoadProxyCredentialsRequest) return LoadProxyCredentials(clientContext, (LoadProxyCredentialsRequest)request);
            if (request is RemoveProxyCredentialsRequest) return RemoveProxyCredentials(clientContext, (RemoveProxyCredentialsRequest)request);
            if (request is SyncZoneManagedLocalAccountsRequest) return SyncZoneManagedLocalAccounts(clientContext, (SyncZoneManagedLocalAccountsRequest)request);
            if (request is Zalmevik.DirectAuthorize.Agent.Common.SaveRadiusSharedSecretRequest)
                return m_dispatcher.HandleMessage(clientContext.AccessToken, request, (auditEventId, parameters) =>
                    ServerAudit.SendAlternativeMfaEvent(m_roleProvider, auditEventId, clientContext.SessionId,
                        GetActualSamName(clientContext.AccessToken), GetActualUser(clientContext.AccessToken), parameters));
            return ProcessUserMessage(clientContext, request);
        }

        /// <summary>
        /// Requests any signed-in user's programs may send.
        /// </summary>
        private AgentMessage ProcessUserMessage(ClientContext clientContext, AgentMessage request)
        {
            if (request is GetAgentStateRequest) return GetAgentState(clientContext, (GetAgentStateRequest)request);
            if (request is GetAuthorizationInfoRequest) return GetAuthorizationInfo(clientContext, (GetAuthorizationInfoRequest)request);
            if (request is GetRolesRequest) return GetRolesForPrivilegeElevation(clientContext, (GetRolesRequest)request);
            if (request is AuthenticatePrivilegeRequest) return AuthenticatePrivilege(clientContext, (AuthenticatePrivilegeRequest)request);
            if (request is JustifyPrivilegeRequest) return JustifyPrivilege(clientContext, (JustifyPrivilegeRequest)request);
            if (request is GetEncryptPropertyRequest) return GetEncryptProperty(clientContext, (GetEncryptPropertyRequest)request);
            if (request is RemoveRunAsSessionRequest) return RemoveRunAsSession(clientContext, (RemoveRunAsSessionRequest)request);
            if (request is StartSwitchDesktopRequest) return StartSwitchDesktop(clientContext, (StartSwitchDesktopRequest)request);
            if (request is GetAllDesktopsRequest) return GetAllDesktops(clientContext, (GetAllDesktopsRequest)request);
            if (request is ClearDesktopInfoRequest) return ClearDesktopInfo(clientContext, (ClearDesktopInfoRequest)request);
            if (request is ValidateDzTrayRequest) return ValidateDzTray(clientContext, (ValidateDzTrayRequest)request);
            if (request is RunDzTrayRequest) return RunDzTray(clientContext, (RunDzTrayRequest)request);
            if (request is GetVaultedAccountsRequest) return GetVaultedAccounts(clientContext, (GetVaultedAccountsRequest)request);
            if (request is RunWithVaultedAccountRequest) return RunWithVaultedAccount(clientContext, (RunWithVaultedAccountRequest)request);
            if (request is AuthenticateRunWithVaultedAccountRequest) return AuthenticateRunWithVaultedAccount(clientContext, (AuthenticateRunWithVaultedAccountRequest)request);
            if (request is RemoveRunWithVaultedAccountSessionRequest) return RemoveRunWithVaultedAccountSession(clientContext, (RemoveRunWithVaultedAccountSessionRequest)request);
            if (request is GetRunWithVaultedAccGracePeriodStatusRequest) return GetRunWithVaultedAccountGracePeriodStatus(clientContext, (GetRunWithVaultedAccGracePeriodStatusRequest)request);
            if (request is ClearRunWithVaultedAccGracePeriodCacheRequest) return ClearRunWithVaultedAccountGracePeriodCache(clientContext, (ClearRunWithVaultedAccGracePeriodCacheRequest)request);
            if (request is StartAuthenticationRequest) return StartAuthentication(clientContext, (StartAuthenticationRequest)request);
            if (request is ScreenSaverActivationRequest) return UpdateScreensaverStatus(clientContext, (ScreenSaverActivationRequest)request);
            if (request is StartPrivilegeElevationRequest) return StartPrivilegeElevation(clientContext, (StartPrivilegeElevationRequest)request);
            if (request is GetRolesForApplicationExRequest) return GetRolesForApplicationEx(clientContext, (GetRolesForApplicationExRequest)request);
            if (request is ElevatePrivilegeRequest) return ElevatePrivilege(clientContext, (ElevatePrivilegeRequest)request);
            if (request is ResumeApplicationRequest) return ResumeApplication(clientContext, (ResumeApplicationRequest)request);
            if (request is EndRunApplicationRequest) return EndRunApplication(clientContext, (EndRunApplicationRequest)request);
            if (request is RunAsRoleGracePeriodStatusRequest) return RunAsRoleGracePeriodStatus(clientContext, (RunAsRoleGracePeriodStatusRequest)request);
            if (request is RunAsRoleSuspendGracePeriodRequest) return RunAsRoleSuspendGracePeriod(clientContext, (RunAsRoleSuspendGracePeriodRequest)request);
            if (request is AdvanceAuthenticationRequest) return AdvanceAuthentication(clientContext, (AdvanceAuthenticationRequest)request);
            if (request is GetMfaOfflineInfoRequest) return GetMfaOfflineInfo(clientContext, (GetMfaOfflineInfoRequest)request);
            if (request is RunAuthorizationCenterRequest) return RunAuthorizationCenter(clientContext, (RunAuthorizationCenterRequest)request);
            if (request is NotifyZoneChangeRequest) return NotifyZoneChange(clientContext, (NotifyZoneChangeRequest)request);
            if (request is NotifyTenantChangeRequest) return NotifyTenantChange(clientContext, (NotifyTenantChangeRequest)request);
            if (request is NotifyPersonalizeChangeRequest) return NotifyPersonalizeChange(clientContext, (NotifyPersonalizeChangeRequest)request);
            if (request is NotifyUnpersonalizeChangeRequest) return NotifyUnpersonalizeChange(clientContext, (NotifyUnpersonalizeChangeRequest)request);
            if (request is NotifyUnpersonalizeDeviceRequest) return NotifyUnpersonalizeDevice(clientContext, (NotifyUnpersonalizeDeviceRequest)request);
            return new AgentErrorReply
            {
                ShortMessage = SafeFormat.Format("Unexpected request {0}", request.GetType().Name),
                Detail = SafeFormat.Format("The agent has no handler for {0} on this pipe", request.GetType().Name)
            };
        }
    }
}
