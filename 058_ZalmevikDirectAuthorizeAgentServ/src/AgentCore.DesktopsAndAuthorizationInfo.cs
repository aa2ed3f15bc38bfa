/*
 * Handles the agent requests that create, list, switch and remove desktops in a user's session,
 * check and start the tray client, and answer authorization and run-as-role queries. Each handler
 * takes a ClientContext that carries the caller's session ID, process ID and access token, finds
 * the Session through GetSession, and asks the role provider from GetRoleProvider for tokens and
 * role checks. Creating a desktop builds a token for the selected roles, starts explorer and
 * optional helpers on the new desktop, sends audit events, pushes a rebuilt audit state to
 * ServerAudit, and then switches to the desktop. GetApplicationLogonAccessToken saves a LogonInfo
 * through StoreLogonInfo; SetLoopBackInfo reads one through GetLogonInfo, and ClearLogonInfo
 * removes one through RemoveLogonInfo, each by DzLogonId.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.DirectoryServices;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Wrapper.Install.Common;
using Zalmevik.DirectAuthorize.Session.Common;
using Zalmevik.DirectAudit.AuditTrail.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Newtonsoft.Json;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Represents the agent core.
    /// </summary>
    public partial class AgentCore : IDisposable, IAgentState
    {
        /// <summary>
        /// Set desktop information.
        /// </summary>
        private void SetDesktopInfo(ClientContext clientContext, RunAsSession runAsSession)
        {
            // Creates a desktop for the selected local and network roles, starts its shell, and
            // switches to it. The desktop name is checked first, because every later step
            // (creation, process start, deletion on failure, switching) addresses the desktop by
            // this name.
            if (string.IsNullOrEmpty(runAsSession.DesktopName))
            {
                throw new ArgumentException("The desktop name may not be null or empty", "request.DesktopName");
            }

            // The authorizing SID comes from the caller's token through GetActualUser, not from
            // the request, so a client cannot name another user.
            SecurityIdentifier userSid = GetActualUser(clientContext.AccessToken);

            IRoleProvider roleProvider = null;
            try
            {
                roleProvider = GetRoleProvider();
            }
            catch (NotJoinedException)
            {
                // A machine that is not joined cannot hand out roles, so the lower-level
                // NotJoinedException is replaced with a desktop-specific error before any session
                // state is touched.
                throw new DirectAuthorizeException(Resources.ErrorCreateDesktopNotJoinedToZone);
            }

            // GetDesktopAccessTokenInfo fills all four out values below. If it throws, the reason
            // is logged and the exception is rethrown unchanged. Nothing has been created yet, so
            // there is nothing to undo.
            Session session = GetSession(clientContext.SessionId);
            AccessTokenInfo accessTokenInfo;
            List<SidAndAttributes> additionalGroups;
            ElevatedAccount account;
            bool shouldAudit;
            try
            {
                roleProvider.GetDesktopAccessTokenInfo(clientContext.SessionId, userSid, runAsSession.SelectedLocalRole, runAsSession.SelectedNetworkRoles, ServerAudit.IsAuditingAvailable(), out accessTokenInfo, out additionalGroups, out account, out shouldAudit);
            }
            catch (Exception exception)
            {
                Log.Verbose("User is not authorized to use role '{0}' to create desktop: {1}", runAsSession.SelectedLocalRole, exception);
                throw;
            }

            // Only self-elevation is handled. The desktop is created under the caller's own SID
            // string, and any other ElevatedAccount type throws here, before a desktop exists.
            string account2 = string.Empty;
            if (account is ElevatedSelfAccount)
            {
                account2 = userSid.Value;
            }
            else
            {
                throw new ArgumentException(SafeFormat.Format("Unsupported elevated account type {0}", account.GetType()));
            }

            // A grace-period timer starts for each authentication kind set in AuthType, keyed by
            // the (session ID, user SID) pair. If both the Mfa and WindowsAuth flags are set, both
            // timers start.
            if (runAsSession.AuthType.HasFlag(AuthenticationType.Mfa))
            {
                Tuple<int, SerializableSid> mfaGraceArgs = new Tuple<int, SerializableSid>(clientContext.SessionId, new SerializableSid(userSid));
                m_gracePeriodHandlerMfaForRunAsRole.Action(mfaGraceArgs, NonStatefulStopwatch.Actions.StartTimer);
            }

            if (runAsSession.AuthType.HasFlag(AuthenticationType.WindowsAuth))
            {
                Tuple<int, SerializableSid> winAuthGraceArgs = new Tuple<int, SerializableSid>(clientContext.SessionId, new SerializableSid(userSid));
                m_gracePeriodHandlerWindowsAuthForRunAsRole.Action(winAuthGraceArgs, NonStatefulStopwatch.Actions.StartTimer);
            }

            Desktop newDesktop = null;
            // Every step from desktop creation to the start menu launch runs inside this try. Any
            // failure deletes the half-built desktop with force set to true and rethrows, so the
            // success audit and the switch below never run.
            try
            {
                newDesktop = session.CreateDesktop(runAsSession.DesktopName, account2, runAsSession.SelectedLocalRole, runAsSession.SelectedNetworkRoles, shouldAudit, roleProvider.IsAuthenticationRequiredForDesktop(runAsSession.SelectedLocalRole, runAsSession.SelectedNetworkRoles), runAsSession.UseRestrictedToken, runAsSession.MapNetworkDrives);

                //initiate session token
                IntPtr sessionToken = IntPtr.Zero;
                // GetSessionToken builds the primary token that explorer and the start menu run
                // under. Its LogonInfo output is the one kept on the desktop.
                GetSessionToken(clientContext, clientContext.AccessToken, accessTokenInfo, additionalGroups, account, runAsSession.UseRestrictedToken, shouldAudit, out var logonInfo, runAsSession.SelectedLocalRole, runAsSession.SelectedNetworkRoles, runAsSession.MapNetworkDrives, out sessionToken);

                //launch explorer
                int pid;
                IntPtr hKill;
                // Explorer is found through the windir environment variable and started on the new
                // desktop. The desktop's UnloadProfileWaitHandle and IsConnected are passed along
                // with the token. Its pid and hKill outputs are overwritten by later launches.
                string windir = Environment.GetEnvironmentVariable("windir");
                string explorer = Path.Combine(windir, "explorer.exe");
                const string COMPAT_NO_UAC = "/NOUACCHECK";
                // The compatibility argument is sent only when the OS major version equals
                // WIN10_MAJOR_VERSION; on any other version an empty argument string is used. The
                // same value is reused for the start menu launch.
                string compatFlags = Environment.OSVersion.Version.Major == WIN10_MAJOR_VERSION ? COMPAT_NO_UAC : string.Empty;

                ProcessCreator2.StartWithToken(sessionToken, explorer, compatFlags,
                    runAsSession.DesktopName, null, null, 0, false, false, IntPtr.Zero, IntPtr.Zero,
                    IntPtr.Zero, IsConnected, newDesktop.UnloadProfileWaitHandle, out pid, out hKill);
                // The LogonInfo from GetSessionToken is attached to the desktop before the startup
                // script runs. The script's RunProcess call reassigns the local logonInfo, but the
                // desktop keeps this first value.
                newDesktop.LogonInfo = logonInfo;

                // The BUILTIN\Administrators SID is no longer a part of the membership data that is passed to Windows when a persisted user is logges on
                // https://blogs.technet.microsoft.com/askpfeplat/2018/02/02/what-are-the-impacts-of-kb4055417-on-active-directory-security-groups/
                // We will keep track of local admins ourselves since they aren't tracked directly by Windows anymore.
                newDesktop.IsLocalAdmin = accessTokenInfo.GroupSids.Any(s => s.Sid.Value.Equals(AdminSid))
                    || additionalGroups.Any(g => g.Sid.Value.Equals(AdminSid));

                // The startup script path is read from the machine setting, its group-policy value
                // or the default. The script runs only when the path is non-null and the file
                // exists; otherwise the step is skipped silently.
                var startUpScript = RegistryReader.GetMachineString(
                        RegistrySchema.Agent.AGENT_KEY,
                        RegistrySchema.Agent.NEW_DESKTOP_STARTUP_SCRIPT,
                        RegistrySchema.Agent.NEW_DESKTOP_STARTUP_SCRIPT_GP,
                        RegistrySchema.Agent.NEW_DESKTOP_STARTUP_SCRIPT_DEFAULT);
                if (startUpScript != null && File.Exists(startUpScript))
                {
                    Log.Verbose("Running new desktop startup script {0}", startUpScript);
                    RunProcess(clientContext, clientContext.AccessToken, startUpScript, null, null, runAsSession.DesktopName,
                        null, runAsSession.SelectedLocalRole, runAsSession.SelectedNetworkRoles, accessTokenInfo, additionalGroups,
                        account, shouldAudit, runAsSession.UseRestrictedToken, 0, false, false,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, null, out logonInfo,
                        out pid, out hKill, runAsSession.MapNetworkDrives);
                }

                // The start menu helper runs unless START_MENU_ALWAYS_DISABLE is true, which
                // overrides everything else. Otherwise it runs when enable-all-windows is set, or
                // on WIN10_MAJOR_VERSION, or on version 6.2 or 6.3. For example, version 6.1 with
                // enable-all-windows false gets no helper, and version 6.3 gets one.
                bool alwaysDisableStartMenu = RegistryReader.GetMachineBool(
                        RegistrySchema.Agent.AGENT_KEY,
                        RegistrySchema.Agent.START_MENU_ALWAYS_DISABLE,
                        RegistrySchema.Agent.START_MENU_ALWAYS_DISABLE_GP,
                        RegistrySchema.Agent.START_MENU_ALWAYS_DISABLE_DEFAULT);
                bool enableStartMenuAllWindows = RegistryReader.GetMachineBool(
                        RegistrySchema.Agent.AGENT_KEY,
                        RegistrySchema.Agent.START_MENU_ENABLE_ALL_WINDOWS,
                        RegistrySchema.Agent.START_MENU_ENABLE_ALL_WINDOWS_GP,
                        RegistrySchema.Agent.START_MENU_ENABLE_ALL_WINDOWS_DEFAULT);
                if (!alwaysDisableStartMenu &&
                    (enableStartMenuAllWindows ||
                    Environment.OSVersion.Version.Major == WIN10_MAJOR_VERSION ||
                    ((Environment.OSVersion.Version.Major == 6) && ((Environment.OSVersion.Version.Minor == 2) || (Environment.OSVersion.Version.Minor == 3)))))
                {
                    // start menu
                    Log.Verbose("Running start menu");

                    //DuplicateToken using desktop pid
                    IntPtr hPrimaryTokenDup = ProcessCreator2.GetDuplicatedAccessToken(sessionToken);
                    // The helper runs from the service's current directory under a duplicate of
                    // the session token. Unlike explorer, it gets no profile-unload wait handle.
                    string startMenupathString = Path.Combine(Environment.CurrentDirectory, ZALMEVIK_START_MENU_EXE);
                    ProcessCreator2.StartWithToken(hPrimaryTokenDup, startMenupathString, compatFlags,
                        runAsSession.DesktopName, null, null, 0, false, false, IntPtr.Zero, IntPtr.Zero,
                        IntPtr.Zero, IsConnected, null, out pid, out hKill);

                }
            }
            catch (Exception)
            {
                //delete desktop if it was created
                session.DeleteDesktop(runAsSession.DesktopName, true, clientContext.ProcessId);
                // The exception is rethrown after the desktop has been deleted, so the caller sees
                // the original failure.
                throw;
            }
            // The success audit carries the desktop's LogonGuid, or Guid.Empty when no LogonInfo
            // was set. Each authentication flag is tested by masking AuthType, so both can be
            // reported true at once.
            ServerAudit.SendCreateDesktopSuccess(m_roleProvider, userSid, session.SessionId, runAsSession.SelectedLocalRole, account,
                newDesktop.LogonInfo != null ? newDesktop.LogonInfo.LogonGuid : Guid.Empty, newDesktop.DesktopGuid, (runAsSession.AuthType & AuthenticationType.WindowsAuth) == AuthenticationType.WindowsAuth,
                runAsSession.DesktopName, runAsSession.SelectedNetworkRoles, (runAsSession.AuthType & AuthenticationType.Mfa) == AuthenticationType.Mfa, m_auditEventsDef, runAsSession.Justification);

            Log.Verbose("Sending updated audit state to wdad because a new desktop was created");
            // The audit state is rebuilt from all sessions and sent again, so the new desktop's
            // audit setting takes effect before the switch.
            List<SessionAuditInfo> sessionAuditInfo = CreateAuditState();
            ServerAudit.UpdateAuditState(sessionAuditInfo);

            // A failed switch is logged and audited but not rethrown. The desktop stays created,
            // and the caller gets no error for it.
            try
            {
                // Switch to newly created desktop
                session.SwitchToDesktop(runAsSession.DesktopName);
                
                // An audit notification goes out only when the new desktop is already being
                // audited.
                if (newDesktop.AuditNow)
                {
                    Log.Verbose("Send audit notification for new desktop {0}", newDesktop.ToString());
                    m_auditNotificationManager.SendNotification(session.SessionId, session.Sid.ToString(), newDesktop.Name, newDesktop.DesktopGuid);
                }

                // Without LogonInfo the switch audit reports no local role and an empty list of
                // network roles, rather than null.
                RoleReference initialRoleReference = null;
                IEnumerable<RoleReference> initialNetworkRoleReferences = new List<RoleReference>();

                if (newDesktop.LogonInfo != null)
                {
                    initialRoleReference = newDesktop.LogonInfo.RoleReference;
                    initialNetworkRoleReferences = newDesktop.LogonInfo.NetworkRoleReferences;
                }

                ServerAudit.SendSwitchDesktopSuccess(m_roleProvider, userSid, session.SessionId, runAsSession.DesktopName,
                    newDesktop.DesktopGuid, (runAsSession.AuthType & AuthenticationType.WindowsAuth) == AuthenticationType.WindowsAuth,
                    initialRoleReference, initialNetworkRoleReferences,
                    (runAsSession.AuthType & AuthenticationType.Mfa) == AuthenticationType.Mfa, m_auditEventsDef);
            }
            catch (Exception e2)
            {
                Log.Verbose("Failed to switch to desktop '{0}': {1}", runAsSession.DesktopName, e2);

                // fail audit
                ServerAudit.SendSwitchDesktopFailure(m_roleProvider, userSid, session.SessionId, runAsSession.DesktopName,
                    e2.Message, (runAsSession.AuthType & AuthenticationType.WindowsAuth) == AuthenticationType.WindowsAuth,
                    (runAsSession.AuthType & AuthenticationType.Mfa) == AuthenticationType.Mfa, m_auditEventsDef);
            }
        }

        /// <summary>
        /// Clear desktop information.
        /// </summary>
        private ClearDesktopInfoReply ClearDesktopInfo(ClientContext clientContext, ClearDesktopInfoRequest request)
        {
            // Deletes the named desktop and, only when the deletion succeeds, switches back to the
            // default desktop and audits that switch.
            if (string.IsNullOrEmpty(request.DesktopName))
                throw new ArgumentException("The desktop name may not be null or empty", "request.DesktopName");

            Session session = GetSession(clientContext.SessionId);
            // request.Force and the caller's process ID are passed to DeleteDesktop. A false
            // result skips the switch and its audit and is returned as Succeeded = false.
            bool succeeded = session.DeleteDesktop(request.DesktopName, request.Force, clientContext.ProcessId);
            if (succeeded)
            {
                // The default desktop is read before switching, and its name, GUID and LogonInfo
                // feed both the notification and the audit.
                SecurityIdentifier userSid = GetActualUser(clientContext.AccessToken);
                Desktop defaultDesktop = session.GetDefaultDesktop();
                try
                {
                    // switch to default desktop
                    session.SwitchToDefaultDesktop();

                    // The notification needs both a non-null ComputerScp setting and an
                    // already-audited default desktop.
                    if (AgentSettings.ComputerScp != null &&
                    defaultDesktop.AuditNow)
                    {
                        Log.Verbose("Send audit notification to default desktop after closing desktop '{0}' ", request.DesktopName);
                        m_auditNotificationManager.SendNotification(session.SessionId, session.Sid.ToString(), defaultDesktop.Name, defaultDesktop.DesktopGuid);
                    }

                    RoleReference initialRoleReference = null;
                    IEnumerable<RoleReference> initialNetworkRoleReferences = new List<RoleReference>();

                    if (defaultDesktop.LogonInfo != null)
                    {
                        initialRoleReference = defaultDesktop.LogonInfo.RoleReference;
                        initialNetworkRoleReferences = defaultDesktop.LogonInfo.NetworkRoleReferences;
                    }

                    // This switch follows a close, not a new authentication, so both the
                    // Windows-auth and MFA flags are reported as false.
                    ServerAudit.SendSwitchDesktopSuccess(m_roleProvider, userSid, session.SessionId, defaultDesktop.Name,
                        defaultDesktop.DesktopGuid, false,
                        initialRoleReference, initialNetworkRoleReferences, false, m_auditEventsDef);
                }
                catch (Exception e)
                {
                    // fail audit
                    Log.Verbose("Failed to switch to default desktop: {0}", e);
                    // The failure audit names the closed desktop, not the default one. Unlike a
                    // failed switch in SetDesktopInfo, this error is rethrown to the caller.
                    ServerAudit.SendSwitchDesktopFailure(m_roleProvider, userSid, session.SessionId,
                        request.DesktopName, e.Message, false, false, m_auditEventsDef);
                    throw;
                }
            }

            return new ClearDesktopInfoReply { Succeeded = succeeded };
        }

        /// <summary>
        /// Gets all desktop information.
        /// </summary>
        private GetAllDesktopsReply GetAllDesktops(ClientContext clientContext, GetAllDesktopsRequest request)
        {
            // Lists every desktop in the caller's session. The two auditing flags are read once
            // per call and copied into every entry; only Auditing and the role references vary per
            // desktop.
            Session session = GetSession(clientContext.SessionId);
            bool isAuditingConfigured = ServerAudit.IsAuditingConfigured();
            bool isAuditingAvailable = ServerAudit.IsAuditingAvailable();
            List<DesktopInfo> desktops = new List<DesktopInfo>();
            foreach (Desktop desktop in session.Desktops)
            {
                var desktopInfo = new DesktopInfo
                {
                    DesktopName = desktop.Name,
                    AuditEnabled = isAuditingConfigured,
                    AuditAvailable = isAuditingAvailable,
                    Auditing = desktop.AuditNow,
                    RoleReference = (desktop.LogonInfo == null) ? null : desktop.LogonInfo.RoleReference,
                    NetworkRoleReferences = (desktop.LogonInfo == null) ? null : desktop.LogonInfo.NetworkRoleReferences
                };

                desktops.Add(desktopInfo);
            }

            var reply = new GetAllDesktopsReply
            {
                Desktops = desktops
            };
            return reply;
        }

        /// <summary>
        /// Accepts the caller only if its main module is the DZ_TRAY_EXE file in the service's
        /// current directory, compared without regard to case. A different path throws instead of
        /// returning false.
        /// </summary>
        private ValidateDzTrayReply ValidateDzTray(ClientContext clientContext, ValidateDzTrayRequest request)
        {
            string dztrayPath = Path.Combine(Environment.CurrentDirectory, DZ_TRAY_EXE);
            Process client = Process.GetProcessById(clientContext.ProcessId);
            if (!client.MainModule.FileName.Equals(dztrayPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid client. The client must be dztray process.");
            }

            // A process at any integrity level other than Medium, higher or lower, is reported as
            // invalid.
            IntegrityLevel integrityLevel = ProcessCreator2.GetIntegrityLevel(client.Handle);
            bool isValid = (integrityLevel == IntegrityLevel.Medium);

            var reply = new ValidateDzTrayReply
            {
                IsValid = isValid
            };
            return reply;
        }

        /// <summary>
        /// Starts the tray program in the caller's session; the signed session ID is cast to uint
        /// for the overload.
        /// </summary>
        private RunDzTrayReply RunDzTray(ClientContext clientContext, RunDzTrayRequest request)
        {
            RunDzTray((uint)clientContext.SessionId);
            return new RunDzTrayReply();
        }

        /// <summary>
        /// Returns the same per-session audit list that is pushed to ServerAudit after desktop
        /// changes.
        /// </summary>
        private GetAuditStateReply GetAuditState(ClientContext clientContext, GetAuditStateRequest request)
        {
            List<SessionAuditInfo> auditState = CreateAuditState();
            return new GetAuditStateReply { AuditState = auditState };
        }

        /// <summary>
        /// Records the logon and token data for a network session ID. The logon is found through
        /// GetLogonInfo by request.DzLogonId.
        /// </summary>
        private SetLoopBackInfoReply SetLoopBackInfo(ClientContext clientContext, SetLoopBackInfoRequest request)
        {
            LogonInfo logonInfo = GetLogonInfo(request.DzLogonId);

            // The check and the insert run under one lock on the dictionary, so two requests for
            // the same ID cannot both pass the check. The second one throws and leaves the first
            // entry in place.
            lock (m_loopBackInfo)
            {
                if (m_loopBackInfo.ContainsKey(request.NetworkSessionId))
                    throw new Exception("Duplicated network session ID");

                m_loopBackInfo[request.NetworkSessionId] = new LoopBackInfo { ClientLogonInfo = logonInfo, ClientAccessToken = request.AccessTokenInfo };
            }
            return new SetLoopBackInfoReply();
        }

        /// <summary>
        /// Decides whether a thread of a given process may run under the requested role. It saves a
        /// LogonInfo and returns the role token when permitted. Authorization failures are audited
        /// and returned as IsPermitted = false rather than thrown.
        /// </summary>
        private GetApplicationLogonAccessTokenReply GetApplicationLogonAccessToken(ClientContext clientContext, GetApplicationLogonAccessTokenRequest request)
        {
            bool isPermitted = false;
            AccessTokenInfo accessTokenInfo = null;
            RoleReference roleReference = new RoleReference(request.RoleName);

            // The target process comes from request.ProcessId, not from the caller's
            // ClientContext.
            Process client = Process.GetProcessById(request.ProcessId);
            AccessToken token = null;
            bool found = false;

            // find the access token that is associated with the thread
            foreach (ProcessThread thread in client.Threads)
            {
                // Every ProcessThread is disposed in the finally, whether or not it matches. For
                // the matching thread, the identity is wrapped in an AccessToken before the
                // WindowsIdentity is disposed.
                try
                {
                    if (thread.Id == request.ThreadId)
                    {
                        using (WindowsIdentity winIdentity = thread.GetWindowsIdentity(client))
                        {
                            token = new AccessToken(winIdentity);
                            found = true;
                        }
                    }
                }
                finally
                {
                    thread.Dispose();
                }
            }

            // If no thread with request.ThreadId exists in the process, the request fails before
            // any role check or audit.
            if (!found)
                throw new Exception(SafeFormat.Format("Thread {0} is not owned by Process {1}", request.ThreadId, request.ProcessId));

            // The session is taken from the thread's token, and the desktop from the thread ID.
            // The desktop can be null, which the null checks below allow for.
            Session session = GetSession(token.SessionId);
            Desktop desktop = session.GetDesktop(request.ThreadId);

            string filePath = client.MainModule.FileName;

            // The audited command line is the executable path, with the process arguments appended
            // only when HideAnalyticsCmdArguments is false.
            string commandLine = client.MainModule.FileName;
            if (AgentSettings.HideAnalyticsCmdArguments == false)
                commandLine = commandLine + " " + client.StartInfo.Arguments;

            string sanitizedCommandLine = commandLine;
            // NO_RUNAS_ROLE_ARGUMENT is removed, ignoring case, from the command line that is
            // written to audit events. The role check itself uses filePath, not this text.
            if (commandLine.IndexOf(NO_RUNAS_ROLE_ARGUMENT) >= 0)
                sanitizedCommandLine = commandLine.Replace(NO_RUNAS_ROLE_ARGUMENT, string.Empty, StringComparison.OrdinalIgnoreCase);

            // When no desktop owns the thread, audits carry Guid.Empty and an empty name.
            Guid desktopGuid = (desktop == null) ? Guid.Empty : desktop.DesktopGuid;
            string desktopName = (desktop == null) ? string.Empty : desktop.Name;

            IRoleProvider roleProvider;
            try
            {
                roleProvider = GetRoleProvider();
            }
            catch (NotJoinedException)
            {
                // A not-joined machine is audited as a run-as failure with the caller's context
                // session ID and is then rethrown, unlike the authorization failures below.
                ServerAudit.SendRunAsRoleFailure(m_roleProvider, request.UserSid.Value, clientContext.SessionId, sanitizedCommandLine, Resources.ErrorRunAsRoleNotJoinedToZone, roleReference, Enumerable.Empty<RoleReference>(), desktopGuid, desktopName, false, false, m_auditEventsDef);
                throw;
            }

            try
            {
                List<SidAndAttributes> additionalGroups;
                ElevatedAccount account;
                bool shouldAudit;
                string elevatedActionParameters, elevatedActionOutput;
                bool windowsAuthRequired;
                // GetRunAsAccessTokenInfo sets accessTokenInfo for the role and the executable
                // path. It throws if the user may not use the role, which the catch turns into a
                // denied reply.
                roleProvider.GetRunAsAccessTokenInfo(request.UserSid.Value, filePath, null, null, roleReference, null, ServerAudit.IsAuditingAvailable(), out accessTokenInfo, out additionalGroups, out account, out shouldAudit, out elevatedActionParameters, out elevatedActionOutput, out windowsAuthRequired);
                // get samName
                SamName proposedSamName = roleProvider.LookupAccountSid(request.UserSid.Value);

                // The new LogonInfo lists the requested role as both the local role and the only
                // network role.
                LogonInfo logonInfo = new LogonInfo
                {
                    BaseLogonId = request.BaseLogonId,
                    DzLogonId = request.DzLogonId,
                    BaseUserSid = request.UserSid.Value,
                    BaseSamName = proposedSamName,
                    ElevatedAccount = account,
                    RoleReference = roleReference,
                    NetworkRoleReferences = new List<RoleReference> { roleReference },
                    ShouldAudit = shouldAudit
                };
                StoreLogonInfo(logonInfo);
                // isPermitted becomes true only after the LogonInfo is stored. An exception before
                // this point clears accessTokenInfo, so a denied reply never carries a token.
                isPermitted = true;

                ServerAudit.SendRunAsRoleSuccess(m_roleProvider, request.UserSid.Value, session.SessionId,
                    sanitizedCommandLine, account, roleReference, Enumerable.Empty<RoleReference>(), logonInfo.LogonGuid, desktopGuid, desktopName, false, false, null, m_auditEventsDef);

                // Send update audit state if desktop wasn't already being audited
                if (!(desktop?.AuditNow ?? true) && shouldAudit)
                {
                    desktop.AuditProcesses = true;
                    desktop.AuditNow = true;

                    Log.Verbose("Sending updated audit state to wdad because a privileged process is being run");
                    List<SessionAuditInfo> sessionAuditInfo = CreateAuditState();
                    ServerAudit.UpdateAuditState(sessionAuditInfo);

                    Log.Verbose("Send audit notification because a privileged process is being run - current desktop {0} ", desktop.ToString());
                    m_auditNotificationManager.SendNotification(session.SessionId, session.Sid.ToString(), desktop.Name, desktop.DesktopGuid);
                }
            }
            catch (Exception e)
            {
                // An exception raised after isPermitted was set, such as from the audit calls,
                // keeps the token and the permitted result. In every case it is logged and audited
                // as a failure, not thrown.
                if (!isPermitted)
                {
                    accessTokenInfo = null;
                }
                Log.Verbose("User is not authorized to use role '{0}' in application '{1}': {2}", roleReference, filePath, e);

                ServerAudit.SendRunAsRoleFailure(m_roleProvider, request.UserSid.Value, session.SessionId,
                    sanitizedCommandLine, e.Message, roleReference, Enumerable.Empty<RoleReference>(), desktopGuid, desktopName, false, false, m_auditEventsDef);
            }
            finally
            {
                // The thread's AccessToken and the Process are disposed on both the success path
                // and the denied path.
                if (token != null)
                {
                    token.Dispose();
                }
                if (client != null)
                {
                    client.Dispose();
                }
            }

            var reply = new GetApplicationLogonAccessTokenReply
            {
                IsPermitted = isPermitted,
                AccessTokenInfo = accessTokenInfo,
                MachineName = Environment.MachineName
            };
            return reply;
        }

        /// <summary>
        /// Gets information about whether or not the user is authorizened to use the roles.
        /// </summary>
        private GetAuthorizationInfoReply GetAuthorizationInfo(ClientContext clientContext, GetAuthorizationInfoRequest request)
        {
            // Reports the caller's roles and sessions for the user in the caller's own token. A
            // NotJoinedException from GetRoleProvider is not caught here and reaches the caller.
            IRoleProvider roleProvider = GetRoleProvider();
            SecurityIdentifier userIdentifier = GetActualUser(clientContext.AccessToken);
            SamName samName = GetActualSamName(clientContext.AccessToken);

            AuthorizationRoleInfo userAuthRoleInfo;
            List<AuthorizationSession> authorizationSessions;
            bool isAuditingAvailable;
            // CollectAuthorizationInfo fills the role info, the session list and the auditing
            // flag; the rest of the reply comes from the agent's fields.
            CollectAuthorizationInfo(roleProvider, userIdentifier, out userAuthRoleInfo, out authorizationSessions, out isAuditingAvailable);

            var retVal = new GetAuthorizationInfoReply
            {
                SamName = samName,
                RoleInfo = userAuthRoleInfo,
                Sessions = authorizationSessions,
                Version = m_suiteVersion,
                Computer = m_machine,
                JoinedDomain = m_domain,
                ZoneCanonicalName = CurrentZoneCanonicalName,
                AgentState = m_currentState,
                IsAuditingAvailable = isAuditingAvailable
            };
            return retVal;
        }

        #region GetAuthorizationInfoEx

        /// <summary>
        /// Gets information about whether or not the user is authorizned to use the roles.
        /// </summary>
        private GetAuthorizationInfoExReply GetAuthorizationInfoEx(ClientContext clientContext, GetAuthorizationInfoExRequest request)
        {
            // Same as GetAuthorizationInfo, but for a named account that the role provider
            // resolves to a SID, instead of the caller's token.
            if (null == request.SamName) throw new ArgumentNullException("request.SamName");

            IRoleProvider roleProvider = GetRoleProvider();
            SecurityIdentifier userIdentifier = null;
            SamName samName = request.SamName;
            try
            {
                // The exception type in the first catch is rethrown unchanged. A Win32Exception
                // becomes a message that includes the reason, with the original kept as the inner
                // exception. Any other error is logged with its reason but rethrown with only the
                // generic message and no inner exception.
                userIdentifier = roleProvider.LookupAccountName(samName.ToString());
                samName = request.SamName;
            }
            catch (ZalmevikException)
            {
                // we already have good message here. rethrow
                throw;
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // we want to preserve original underlying exception information
                // since backward compatibility was broken for 2.7
                // we need to make it work for now with inner exception
                throw new Exception(SafeFormat.Format(Resources.ErrorRetrieveSIDWithReason, samName, e.Message), e);
            }
            catch (Exception e2)
            {
                Log.Error(SafeFormat.Format(Resources.ErrorRetrieveSIDWithReason, samName, e2.Message));
                // if underlying is not win32exception retain the legacy message
                throw new Exception(SafeFormat.Format(Resources.ErrorRetrieveSID, samName));
            }

            AuthorizationRoleInfo userAuthRoleInfo;
            List<AuthorizationSession> authorizationSessions;
            bool isAuditingAvailable;
            // From here on the flow matches GetAuthorizationInfo; only the user SID and SamName
            // differ.
            CollectAuthorizationInfo(roleProvider, userIdentifier, out userAuthRoleInfo, out authorizationSessions, out isAuditingAvailable);

            var retVal = new GetAuthorizationInfoExReply
            {
                SamName = samName,
                RoleInfo = userAuthRoleInfo,
                Sessions = authorizationSessions,
                Version = m_suiteVersion,
                Computer = m_machine,
                JoinedDomain = m_domain,
                ZoneCanonicalName = CurrentZoneCanonicalName,
                AgentState = m_currentState,
                IsAuditingAvailable = isAuditingAvailable
            };
            return retVal;
        }

        #endregion

        /// <summary>
        /// Clear logon information.
        /// </summary>
        private ClearLogonInfoReply ClearLogonInfo(ClientContext clientContext, ClearLogonInfoRequest request)
        {
            // A missing DzLogonId is only logged, not treated as an error, so the reply is the
            // same whether or not an entry was removed.
            if (RemoveLogonInfo(request.DzLogonId))
            {
                Log.Verbose("LogonInfo for Logon ID {0} is removed", request.DzLogonId);
            }
            else
            {
                Log.Verbose("LogonInfo for Logon ID {0} cannot be found", request.DzLogonId);
            }

            return new ClearLogonInfoReply();
        }

        /// <summary>
        /// Add the local and network sids to the group sid list
        /// </summary>
        private void AddLocalAndLogonSidGroups(ClientContext clientContext, ref List<SidAndAttributes> groups)
        {
            // Add logon SID (Groups is readonly so we need to recreate)
            groups.Add(new SidAndAttributes()
            {
                Sid = clientContext.AccessToken.LogonSid,
                Attributes = GroupAttributes.SE_GROUP_ENABLED | GroupAttributes.SE_GROUP_MANDATORY | GroupAttributes.SE_GROUP_ENABLED_BY_DEFAULT | GroupAttributes.SE_GROUP_LOGON_ID
            });
            // The logon SID appended above is flagged SE_GROUP_LOGON_ID as well as enabled and
            // mandatory. The list must be non-null, and nothing prevents duplicates: each call
            // appends two more entries.
            Log.Verbose("Added logon SID {0} to additional groups", clientContext.AccessToken.LogonSid);

            // Add local SID
            groups.Add(new SidAndAttributes
            {
                Sid = new SerializableSid(LocalSid),
                Attributes = GroupAttributes.SE_GROUP_MANDATORY | GroupAttributes.SE_GROUP_ENABLED_BY_DEFAULT | GroupAttributes.SE_GROUP_ENABLED,
            });
            // The local SID appended above is enabled and mandatory but carries no logon-ID flag.
            Log.Verbose("Added local SID {0} to additional groups", LocalSid);

        }
    }
}
