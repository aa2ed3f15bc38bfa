using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using DataProtector = Zalmevik.DirectAuthorize.Common.DataProtector;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// The members of AgentCore that its other parts call: authentication, rights, process start,
    /// network drives, zone connection and the per-session helpers.
    /// </summary>
    public partial class AgentCore
    {
        private const string DZ_TRAY_EXE = "dztray.exe";
        private const string ZALMEVIK_START_MENU_EXE = "ZalmevikStartMenu.exe";
        private const string NO_RUNAS_ROLE_ARGUMENT = " /norunasrole";
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int RESOURCETYPE_DISK = 1;
        private const int RESOURCE_REMEMBERED = 3;
        private const int CONNECT_UPDATE_PROFILE = 1;

        private readonly MfaAuthentcationSourceDispatcher m_dispatcher = new MfaAuthentcationSourceDispatcher();

        private static SerializableElevatedAccount CreateSerializableElevatedAccount(ElevatedAccount account)
        {
            if (account == null)
                return null;
            var service = account as ElevatedServiceAccount;
            if (service != null)
                return new SerializableElevatedAccount { AccountType = ElevatedAccountType.ServiceAccount, ServiceAccount = service.Sid };
            var self = account as ElevatedSelfAccount;
            return new SerializableElevatedAccount
            {
                AccountType = ElevatedAccountType.Self,
                AdditionalSelfGroups = self == null || self.AdditionalGroupList == null ? new List<string>() : self.AdditionalGroupList.Select(g => g.ToString()).ToList()
            };
        }

        private static List<Zalmevik.DirectAuthorize.Agent.Common.Role> CreateRoleList(IEnumerable<RoleDefinition> roleDefinitions)
        {
            var roles = new List<Zalmevik.DirectAuthorize.Agent.Common.Role>();
            if (roleDefinitions == null)
                return roles;
            foreach (RoleDefinition definition in roleDefinitions)
            {
                roles.Add(new Zalmevik.DirectAuthorize.Agent.Common.Role
                {
                    Name = definition.RoleReference.RoleName,
                    ZoneDn = definition.RoleReference.ZoneDn,
                    Description = definition.Description,
                    IsNetwork = definition.HasNetworkRights
                });
            }
            return roles;
        }

        /// <summary>
        /// The domain answers when the computer's own domain binding is connected after a refresh.
        /// </summary>
        private bool TryConnectDomain()
        {
            BindingCache.Refresh();
            return BindingCache.IsDomainConnected(m_domain);
        }

        /// <summary>
        /// Sets the bindings up (once) and marks them initialized; the binding check timer calls it
        /// too, so a lost domain is found again.
        /// </summary>
        private void CheckBindings(object state)
        {
            try
            {
                if (!BindingCache.IsInitialized())
                    BindingCache.Reload();
                else
                    BindingCache.Refresh();
                lock (m_stateMutex)
                {
                    m_areBindingsInitialized = BindingCache.IsInitialized();
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to check bindings: {0}", ex);
            }
        }

        /// <summary>
        /// Checks the password the client sent for the actual user. quietMfaFailure is false when
        /// the credentials belong to somebody else (no retry is offered then).
        /// </summary>
        private bool Authenticate(ClientContext clientContext, AuthenticationPackage package, SecurityIdentifier actualUser, out bool quietMfaFailure, out int lastError)
        {
            quietMfaFailure = true;
            int status;
            using (WindowsIdentity identity = Authenticate(package, null, (uint)clientContext.SessionId, clientContext.ThreadId, out status))
            {
                lastError = status;
                if (identity == null)
                    return false;
                if (actualUser != null && !actualUser.Equals(identity.User))
                {
                    Log.Warning("Credentials of {0} were given for user {1}", identity.Name, actualUser);
                    quietMfaFailure = false;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Logs the package's user on interactively; null with the Win32 error in status on failure.
        /// </summary>
        private WindowsIdentity Authenticate(AuthenticationPackage package, string workstation, uint sessionId, int threadId, out int status)
        {
            status = 0;
            string password = package.Password == null ? string.Empty : Encoding.Unicode.GetString(package.Password);
            string user = package.Username;
            string domain = package.Domain;
            if (string.IsNullOrEmpty(domain) && user != null && user.Contains("\\"))
            {
                domain = user.Substring(0, user.IndexOf('\\'));
                user = user.Substring(user.IndexOf('\\') + 1);
            }
            IntPtr token;
            if (!LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                status = Marshal.GetLastWin32Error();
                Log.Verbose("Logon of {0} in session {1} (thread {2}) failed: {3}", package.Username, sessionId, threadId, status);
                return null;
            }
            try
            {
                return new WindowsIdentity(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Remembers the UPN the user typed, for the MFA challenge of later logons.
        /// </summary>
        private static void WriteMfaLogonUserName(SecurityIdentifier sid, string userName)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegistrySchema.Agent.AGENT_KEY + @"\MfaLogonUserName"))
            {
                key.SetValue(sid.Value, userName);
            }
        }

        private static bool IsRequiredToJustify(SecurityIdentifier userSid)
        {
            if (userSid == null)
                return false;
            using (var userKey = new UserRegistryKey(userSid.Value))
            {
                return userKey.Key != null && new UserSettings(userKey.Key).IsRequiredToJustifiy;
            }
        }

        private void VerifyApplicationRight(RunAsSession session)
        {
            if (session.BestRight == null && (session.SelectedNetworkRoles == null || session.SelectedNetworkRoles.Count == 0))
                throw new RoleNotFoundException(Properties.Resources.ErrorAttemptRunAsRoleNoRoles);
        }

        private void VerifyDesktopRight(RunAsSession session)
        {
            if (!session.AllowedLocalRole(session.SelectedLocalRole) || !session.AllowedNetworklRoles(session.SelectedNetworkRoles))
                throw new RoleNotFoundException(Properties.Resources.ErrorAttemptCreateDesktopNoRoles);
        }

        /// <summary>
        /// The role provider tells which authentication the run needs; what the session already did
        /// and what a running grace period covers is dropped. Anything left throws, with the key
        /// the client encrypts its answer with.
        /// </summary>
        private void CheckAuthentication(ClientContext clientContext, RunAsSession session, Func<IRoleProvider, AuthenticationType> required)
        {
            var authenticationType = required(GetRoleProvider()) & ~session.Authenticated;
            var key = new Tuple<int, SerializableSid>(clientContext.SessionId, new SerializableSid(session.CurrentUserSid ?? GetActualUser(session.UserToken)));
            if (authenticationType.HasFlag(AuthenticationType.WindowsAuth)
                && m_gracePeriodHandlerWindowsAuthForRunAsRole.CheckAndAction(key, NonStatefulStopwatch.Actions.RestartTimerIfRunning, NonStatefulStopwatch.Actions.StopTimer))
            {
                authenticationType &= ~AuthenticationType.WindowsAuth;
                ServerAudit.SendWindowsAuthenticationSkipped(m_roleProvider, clientContext.SessionId, key.Item2.Value, Properties.Resources.WindowsAuthSkipGracePeriodSession);
            }
            if (authenticationType.HasFlag(AuthenticationType.Mfa)
                && m_gracePeriodHandlerMfaForRunAsRole.CheckAndAction(key, NonStatefulStopwatch.Actions.RestartTimerIfRunning, NonStatefulStopwatch.Actions.StopTimer))
            {
                authenticationType &= ~AuthenticationType.Mfa;
            }

            session.AuthType = authenticationType;
            if (authenticationType != AuthenticationType.None)
            {
                var publicKey = g_provider.ExportParameters(true);
                throw new AuthenticationFailureException(GetActualSamName(session.UserToken), 0, (ushort)authenticationType, string.Empty, new AuthenticationPackage.EncryptProperty
                {
                    PublicKeyExponent = publicKey.Exponent,
                    PublicKeyModulus = publicKey.Modulus,
                    IV = DataProtector.GetInitialVector()
                });
            }
        }

        /// <summary>
        /// Runs the configured validator with the ticket; a non-zero exit code rejects it.
        /// </summary>
        private static void ValidateValidator(string validatorPath, string ticket)
        {
            using (var process = Process.Start(new ProcessStartInfo(validatorPath, "\"" + ticket + "\"") { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new DirectAuthorizeException(SafeFormat.Format("The ticket '{0}' was rejected by the validator (exit code {1}).", ticket, process.ExitCode));
            }
        }

        private void RunApplication(ClientContext clientContext, RunAsSession runAsSession, out int threadId, out int processId, out IntPtr processHandle)
        {
            IRoleProvider roleProvider = GetRoleProvider();
            AccessTokenInfo accessTokenInfo;
            List<SidAndAttributes> additionalGroups;
            ElevatedAccount account;
            bool shouldAudit;
            string bestApplication, bestArguments;
            bool useDefaultStartIn;
            roleProvider.GetRunAsAccessTokenInfo(runAsSession.CurrentUserSid, runAsSession.Application, runAsSession.Arguments, runAsSession.BestRight,
                runAsSession.SelectedLocalRole, runAsSession.SelectedNetworkRoles, ServerAudit.IsAuditingAvailable(), out accessTokenInfo,
                out additionalGroups, out account, out shouldAudit, out bestApplication, out bestArguments, out useDefaultStartIn);

            // The right may name the program and arguments to run in place of the requested ones.
            LogonInfo logonInfo;
            threadId = clientContext.ThreadId;
            RunProcess(clientContext, runAsSession.UserToken ?? clientContext.AccessToken, bestApplication ?? runAsSession.Application,
                bestArguments ?? runAsSession.Arguments, useDefaultStartIn ? null : runAsSession.StartIn, runAsSession.DesktopName, null,
                runAsSession.SelectedLocalRole, runAsSession.SelectedNetworkRoles, accessTokenInfo, additionalGroups, account, shouldAudit,
                runAsSession.UseRestrictedToken, runAsSession.ParentProcessId, false, false, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, null,
                out logonInfo, out processId, out processHandle, runAsSession.MapNetworkDrives);
        }

        /// <summary>
        /// Builds the run-as token (GetSessionToken) and starts the program with it on the desktop.
        /// </summary>
        private int RunProcess(ClientContext clientContext, AccessToken requestorToken, string application, string arguments, string startIn,
            string desktopName, string title, RoleReference roleReference, List<RoleReference> networkRoleReferences,
            AccessTokenInfo accessTokenInfo, List<SidAndAttributes> additionalGroups, ElevatedAccount account, bool shouldAudit,
            bool restricted, int parentProcessId, bool suspended, bool inheritHandles, IntPtr stdInput, IntPtr stdOutput, IntPtr stdError,
            EventWaitHandle processEndedHandle, out LogonInfo logonInfo, out int processId, out IntPtr processHandle, bool mapNetworkDrives)
        {
            IntPtr sessionToken;
            GetSessionToken(clientContext, requestorToken, accessTokenInfo, additionalGroups, account, restricted, shouldAudit, out logonInfo,
                roleReference, networkRoleReferences, mapNetworkDrives, out sessionToken);
            try
            {
                return ProcessCreator2.StartWithToken(sessionToken, application, arguments, desktopName, startIn, title, parentProcessId,
                    suspended, inheritHandles, stdInput, stdOutput, stdError, IsConnected, processEndedHandle, out processId, out processHandle);
            }
            finally
            {
                CloseHandle(sessionToken);
            }
        }

        private static IntPtr GetAccessTokenPtr(SecurityIdentifier userSid, List<SidAndAttributes> additionalGroups)
        {
            return GetAccessTokenPtr(userSid, additionalGroups, ProcessCreator2.SecurityLogonType.Interactive);
        }

        /// <summary>
        /// An S4U logon of the user (no password) with the role's extra groups.
        /// </summary>
        private static IntPtr GetAccessTokenPtr(SecurityIdentifier userSid, List<SidAndAttributes> additionalGroups, ProcessCreator2.SecurityLogonType logonType)
        {
            var account = (NTAccount)userSid.Translate(typeof(NTAccount));
            string[] parts = account.Value.Split('\\');
            return ProcessCreator2.LsaLogon(parts.Length > 1 ? parts[0] : null, parts[parts.Length - 1], null, additionalGroups, logonType);
        }

        /// <summary>
        /// The disk connections the (impersonated) user has remembered.
        /// </summary>
        private static List<NETRESOURCE> GetNetResources()
        {
            var resources = new List<NETRESOURCE>();
            IntPtr hEnum;
            int result = WNetOpenEnum(RESOURCE_REMEMBERED, RESOURCETYPE_DISK, 0, IntPtr.Zero, out hEnum);
            if (result != 0)
                return resources;
            try
            {
                int size = 16384;
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    while (true)
                    {
                        int count = -1;
                        int bufferSize = size;
                        result = WNetEnumResource(hEnum, ref count, buffer, ref bufferSize);
                        if (result != 0)
                            break;
                        for (int i = 0; i < count; i++)
                            resources.Add((NETRESOURCE)Marshal.PtrToStructure(buffer + i * Marshal.SizeOf(typeof(NETRESOURCE)), typeof(NETRESOURCE)));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                WNetCloseEnum(hEnum);
            }
            return resources;
        }

        private static void ParallelMapNetworkDrive(List<NETRESOURCE> resources)
        {
            Parallel.ForEach(resources, resource =>
            {
                NETRESOURCE r = resource;
                int result = WNetAddConnection2(ref r, null, null, CONNECT_UPDATE_PROFILE);
                if (result != 0)
                    Log.Warning("Failed to map {0} to {1}: {2}", r.lpRemoteName, r.lpLocalName, new Win32Exception(result).Message);
            });
        }

        private void HandleCallResponse(CallResponse response, MfaSession session, int sessionId, SecurityIdentifier sid, string message, bool audit = false, bool advance = false)
        {
            session.Success = response.Success;
            Log.Verbose("MFA call response for {0} in session {1}: success={2} {3} {4}", sid, sessionId, response.Success, response.Message, message);
            if (audit && !response.Success)
                Log.Warning("MFA challenge of {0} failed: {1}", sid, response.Message);
        }

        private void HandleChallengeResponse(ChallengeResponse response, MfaSession session, int sessionId, SecurityIdentifier sid)
        {
            if (!response.Success)
                session.Success = false;
            Log.Verbose("MFA challenge response for {0} in session {1}: success={2} {3}", sid, sessionId, response.Success, response.Message);
        }

        /// <summary>
        /// Whether the target of the SPN runs a joined agent; the local machine is a loop back.
        /// </summary>
        private bool IsDzEnabled(string servicePrincipalName, Luid dzLogonId, out bool loopBack)
        {
            string host = servicePrincipalName;
            int slash = host.IndexOf('/');
            if (slash >= 0) host = host.Substring(slash + 1);
            int colon = host.IndexOf(':');
            if (colon >= 0) host = host.Substring(0, colon);
            string shortHost = host.Split('.')[0];
            loopBack = string.Equals(shortHost, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                       || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase);
            if (loopBack)
                return CurrentState == AgentState.Running || CurrentState == AgentState.Connected;
            bool enabled;
            if (!m_dzEnabledTargets.TryGetValue(host, out enabled))
            {
                enabled = IsProfileEnabled(shortHost);
                m_dzEnabledTargets[host] = enabled;
            }
            return enabled;
        }

        /// <summary>
        /// A computer runs a joined agent when the zone profile a join gives it (the service
        /// connection point named after it) has privilege elevation enabled.
        /// </summary>
        private static bool IsProfileEnabled(string computerName)
        {
            // The name goes into an LDAP filter, so its filter characters are escaped.
            string name = string.Concat(computerName.Select(c => "\\*()\0".IndexOf(c) >= 0 ? "\\" + ((int)c).ToString("x2") : c.ToString()));
            bool enabled = false;
            BindingCache.UsingForest(null, (forestName, forest) =>
            {
                SearchFilter filter = SearchFilter.And(
                    SearchFilter.IsClass(ClassType.Scp),
                    SearchFilter.EqualityMatch(AttributeType.CommonName, name),
                    SearchFilter.EqualityMatch(AttributeType.PostalAddress, "PrivilegeElevationEnabled:True"));
                using (IDirectoryObjectCollection profiles = forest.AdForest.Find(filter, true, new[] { AttributeType.PostalAddress }))
                {
                    foreach (DirectoryObject profile in profiles)
                    {
                        enabled = true;
                        profile.Dispose();
                    }
                }
            });
            return enabled;
        }

        private void CollectAuthorizationInfo(IRoleProvider roleProvider, SecurityIdentifier userSid, out AuthorizationRoleInfo roleInfo, out List<AuthorizationSession> sessions, out bool isAuditingAvailable)
        {
            isAuditingAvailable = ServerAudit.IsAuditingAvailable();
            roleInfo = roleProvider.GetRoleInfo(userSid, isAuditingAvailable);
            sessions = new List<AuthorizationSession>();
            lock (m_sessions)
            {
                foreach (Session session in m_sessions.Values.Where(s => userSid.Equals(s.Sid)))
                {
                    sessions.Add(new AuthorizationSession
                    {
                        SessionId = session.SessionId,
                        Desktops = session.Desktops.Select(d => new AuthorizationDesktop
                        {
                            DesktopName = d.Name,
                            AlwaysAudit = d.AlwaysAudit,
                            AuditNow = d.AuditNow,
                            AuthRequired = d.AuthRequired
                        }).ToList()
                    });
                }
            }
        }

        /// <summary>
        /// Starts the tray helper in the user's session.
        /// </summary>
        private void RunDzTray(uint sessionId)
        {
            string dztrayPath = Path.Combine(Environment.CurrentDirectory, DZ_TRAY_EXE);
            try
            {
                ProcessCreator2.Start(ProcessCreator2.ProcessType.Windows, sessionId, "\"" + dztrayPath + "\"");
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to start {0} in session {1}: {2}", dztrayPath, sessionId, ex);
            }
        }

        /// <summary>
        /// Shuts the computer down (or restarts it) with the reason the logoff gave.
        /// </summary>
        private static void Shutdown(bool forceShutdown, bool allowRestart, uint reason)
        {
            if (!forceShutdown && !allowRestart)
                return;
            Log.Information("Shutdown requested: force={0}, restart={1}, reason={2}", forceShutdown, allowRestart, reason);
            if (!InitiateSystemShutdownEx(null, null, 0, forceShutdown, allowRestart, reason))
                Log.Warning("Shutdown failed: {0}", new Win32Exception(Marshal.GetLastWin32Error()).Message);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetOpenEnum(int scope, int type, int usage, IntPtr resource, out IntPtr hEnum);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetEnumResource(IntPtr hEnum, ref int count, IntPtr buffer, ref int bufferSize);

        [DllImport("mpr.dll")]
        private static extern int WNetCloseEnum(IntPtr hEnum);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE resource, string password, string user, int flags);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool InitiateSystemShutdownEx(string machine, string message, uint timeout, bool forceAppsClosed, bool rebootAfterShutdown, uint reason);
    }

    internal static class ProcessThreadExtensions
    {
        private const uint THREAD_QUERY_INFORMATION = 0x0040;
        private const uint TOKEN_QUERY_DUPLICATE = 0x000A;

        /// <summary>
        /// The identity the thread impersonates, else the one of its process.
        /// </summary>
        public static WindowsIdentity GetWindowsIdentity(this ProcessThread thread, Process process)
        {
            IntPtr hThread = OpenThread(THREAD_QUERY_INFORMATION, false, (uint)thread.Id);
            IntPtr token = IntPtr.Zero;
            try
            {
                if (hThread == IntPtr.Zero || !OpenThreadToken(hThread, TOKEN_QUERY_DUPLICATE, true, out token))
                {
                    if (!OpenProcessToken(process.Handle, TOKEN_QUERY_DUPLICATE, out token))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                return new WindowsIdentity(token);
            }
            finally
            {
                if (token != IntPtr.Zero) CloseHandle(token);
                if (hThread != IntPtr.Zero) CloseHandle(hThread);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenThread(uint access, bool inherit, uint threadId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenThreadToken(IntPtr thread, uint access, bool openAsSelf, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
