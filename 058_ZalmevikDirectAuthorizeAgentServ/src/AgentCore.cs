using System;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Session.Common;
using System.Management.Automation;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;
using Zalmevik.DirectAudit.AuditTrail.Common;
using Zalmevik.DirectAudit.Common.Dz;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public partial class AgentCore : IDisposable, IAgentState
    {
        private void SyncAgentHealth(object state)
        {
            var interval = AgentSettings.AgentHealthSyncInterval;
            // A zero or negative interval skips the directory write entirely; the timer is still
            // rearmed below with a 5 minute period so the setting is rechecked later.
            if (interval > TimeSpan.Zero)
            {
                try
                {
                    if (!BindingCache.IsInitialized())
                        // Should not happen normally as the very first call comes after ProcessBindings
                        CheckBindings(state);

                    BindingCache.UsingForest(null, (forestName, forest) =>
                    {
                        using (DirectoryObject computer =
                            forest.AdForest.GetDirectoryObject(
                                DistinguishedName.Get(SystemInfo.GetComputerDN())))
                        {
                            computer.SetCrammedData("CurrentDC", BindingCache.m_curDcName,
                                AttributeType.PostalAddress);

                            // Only the first process returned by name is measured; with none
                            // running the elapsed time stays zero and "0" is written.
                            var processes = Process.GetProcessesByName("dzagent");
                            var elapsedTime = TimeSpan.Zero;
                            if (processes.Length > 0)
                                elapsedTime = DateTime.Now - processes[0].StartTime;
                            // Seconds rounded to two decimals, e.g. 3725.4567 s is written as
                            // "3725.46" (culture-formatted).
                            computer.SetCrammedData("DzAgentProcessElapsedTime",
                                Math.Round(elapsedTime.TotalSeconds, 2).ToString(),
                                AttributeType.PostalAddress);

                            computer.SetCrammedData("PreferredSite", m_preferedSite, AttributeType.PostalAddress);

                            var installedPrograms = Wrapper.Install.Common.InstalledProgram.GetInstalledPrograms();
                            var programNames = installedPrograms
                                .Where(x =>
                                    string.Equals(x.Publisher, @"Zalmevik Corporation",
                                        StringComparison.InvariantCultureIgnoreCase))
                                .Select(x => x.Name);
                            // With no matching publisher the joined string is empty; the Trim
                            // calls then leave an empty value.
                            var upmPackages = string.Join(", ", programNames);
                            computer.SetCrammedData("Package", upmPackages.Trim().TrimEnd(','), AttributeType.PostalAddress);

                            // UTC ticks are written as a plain integer string so readers can
                            // compare times without a format or time zone.
                            computer.SetCrammedData("DCUpdateTime", DateTime.UtcNow.Ticks.ToString(), AttributeType.PostalAddress);

                            var computerUpTime = GetComputerUpTime();
                            // Days are written separately because the hh:mm format drops whole
                            // days, e.g. 1.02:30 becomes "1 days, 02:30".
                            computer.SetCrammedData("ComputerUpTime", $"{computerUpTime.Days} days, {computerUpTime:hh\\:mm}", AttributeType.PostalAddress);

                            //Count machine GP policy settings.
                            var machineRegRootPath = @"Software\Policies\Zalmevik";
                            var machineGPCounter = CountHklmRegValues(machineRegRootPath);
                            computer.SetCrammedData("MachineGPCounter", machineGPCounter.ToString(), AttributeType.PostalAddress);

                            // The computer object is passed in so the connector update reuses this
                            // binding and does not dispose it.
                            AgentHealthSynUpdateConnector(computer);
                        }
                    });
                }
                catch (Exception e)
                {
                    // A failure anywhere in the write is only logged; the timer is still rearmed
                    // below, so one bad sync never stops later ones.
                    Log.Error($"Agent Health Sync failed to write to AD: {e}");
                }
            }
            else
            {
                interval = TimeSpan.FromMinutes(5);
            }

            try
            {
                // Due time and period are both reset on every tick, so a changed interval setting
                // takes effect after the next sync without restarting the service.
                m_agentHealthSyncTimer.Change(interval, interval);
            }
            catch (Exception e)
            {
                Log.Error($"Unable to change Agent Health Sync timer interval: {e}");
            }
        }
        
        private int CountHklmRegValues(string regRootPath)
        {
            // Recursive calls pass RegistryKey.Name, which starts with the full hive name;
            // stripping the prefix turns it back into a path relative to HKLM.
            regRootPath = regRootPath.Replace(@"HKEY_LOCAL_MACHINE\", string.Empty);
            var subKeysAndValue = 0;

            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regRootPath))
            {
                // A missing policy key counts as zero instead of throwing.
                if (regKey == null) return 0;
                var subKeyNames = regKey.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    using (RegistryKey subKey = regKey.OpenSubKey(subKeyName))
                    {
                        // Counts values in every nested subkey, depth first; subkeys themselves
                        // add nothing, only their values.
                        subKeysAndValue += CountHklmRegValues(subKey.Name);
                    }
                }
                subKeysAndValue += regKey.ValueCount;//Count the number of values that each key owns
            }
            return subKeysAndValue;
        }
        

        /// <summary>
        /// Query for defaul connector, sync up at first start up and each time default connector changed
        /// Assume we have Arc binding established - hClient is available
        /// </summary>
        private void AgentHealthSynUpdateConnector(DirectoryObject computer = null)
        {
            try
            {
                var rp = GetRoleProvider();
                // Only the first available connector is reported; if none is available an empty
                // host name is written.
                var connectorStatus = rp.GetConnectorStatus().FirstOrDefault(x => x.Available);

                var disposeComputer = false;
                // When called without a computer object the method binds its own and must dispose
                // it at the end.
                if (computer == null) {
                    if (!BindingCache.IsInitialized())
                        // Should not happen normally as the very first call comes after ProcessBindings
                        CheckBindings(null);

                    BindingCache.UsingForest(null, (forestName, forest) =>
                    {
                        computer = forest.AdForest.GetDirectoryObject(
                            DistinguishedName.Get(SystemInfo.GetComputerDN()));
                        disposeComputer = true;
                    });
                }

                // The previous value is read before overwriting so the update time changes only
                // when the connector actually differs.
                var curVal = computer.GetCrammedData("CurrentConnector", AttributeType.PostalAddress);
                var newVal = connectorStatus == null ? string.Empty : connectorStatus.Connector.IwaHostName;
                computer.SetCrammedData("CurrentConnector", newVal, AttributeType.PostalAddress);
                // The comparison ignores case, so a host name that differs only in case does not
                // refresh ConnectorUpdateTime.
                if (!string.Equals(curVal, newVal, StringComparison.InvariantCultureIgnoreCase))
                    computer.SetCrammedData("ConnectorUpdateTime", DateTime.UtcNow.Ticks.ToString(), AttributeType.PostalAddress);

                // The self-bound object is disposed only on success; an exception before this line
                // skips disposal.
                if (disposeComputer)
                    computer.Dispose();
            }
            catch (Exception e)
            {
                Log.Error($"Agent Health Sync Update Connector failed: {e}");
            }
        }

        public void Stop()
        {
            ThrowIfDisposed();
            CurrentState = AgentState.Stopping;
            CurrentStateDescription = string.Empty;
            try
            {
                StopListeners();
            }
            catch (Exception ex)
            {
                Log.Verbose("Unable to cleanly stop listeners: {0}", ex);
            }
            CurrentState = AgentState.Stopped;
            CurrentStateDescription = string.Empty;
            // Unsubscribed last so a network change during shutdown can still be observed until
            // listeners are stopped.
            NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
        }

        /// <summary>
        /// Process message and return reply.
        /// </summary>
        public AgentMessage ProcessMessage(ClientContext clientContext, AgentMessage request,
            Func<ClientContext, AgentMessage, AgentMessage> messageProcessor)

        {
            ThrowIfDisposed();
            Log.Verbose("Received {0}{1} from {2}", request.GetType().Name, request, clientContext);
            AgentMessage messageReceived;
            try
            {
                messageReceived = messageProcessor(clientContext, request);
            }
            catch (Zalmevik.DirectAuthorize.Common.NotInitializedException)
            {
                string c = Resources.ComputerNotInitialized;
                messageReceived = new AgentErrorReply { ShortMessage = c, Detail = c };
            }
            catch (Zalmevik.DirectAuthorize.Common.NotJoinedException)
            {
                string c = Resources.ComputerNotJoinedZone;
                messageReceived = new AgentErrorReply { ShortMessage = c, Detail = c };
            }
            catch (Zalmevik.DirectAuthorize.Common.RescueException)
            {
                string c = Resources.ComputerRescueMode;
                messageReceived = new AgentErrorReply { ShortMessage = c, Detail = c };
            }
            catch (Zalmevik.Garratia.DisconnectedException ex)
            {
                Log.Verbose("Problem processing request: {0}", ex);
                // A disconnect exception always drops the connection before replying.
                Disconnect();
                string c = Resources.ComputerNotConnected;
                messageReceived = new AgentErrorReply { ShortMessage = c, Detail = c };
            }
            catch (Exception ex)
            {
                Log.Verbose("Problem processing request: {0}", ex);
                if (ex.InnerException != null)
                    Log.Verbose("Inner exception: {0}", ex.InnerException);
                // The state check and possible disconnect run under the state lock so another
                // request cannot change the state between the two reads.
                lock (m_stateMutex)
                {
                    var started = CurrentState == AgentState.Connected;
                    CheckForDisconnect(ex);
                    // Only when this request moved the agent out of Connected is the generic
                    // not-connected message returned; otherwise the exception text is passed
                    // through.
                    if (started && CurrentState != AgentState.Connected)
                    {
                        string c = Resources.ComputerNotConnected;
                        messageReceived = new AgentErrorReply { ShortMessage = c, Detail = c };
                    }
                    else
                    {
                        messageReceived = new AgentErrorReply { ShortMessage = ex.Message, Detail = ex.ToString() };
                    }
                }
            }
            Log.Verbose("Sending {0}{1} to {2}", messageReceived.GetType().Name, messageReceived, clientContext);
            return messageReceived;
        }

        public void InitializeSession(int sessionId, bool isSessionLogon)
        {
            ThrowIfDisposed();

            // A repeated logon event rebuilds the session from scratch, while an unlock for a
            // known session returns without doing anything.
            if (IsSessionInitialized(sessionId))
            {
                if (isSessionLogon)
                {
                    // The session logon event could be fired unexpectedlly (for example, lock and unlock the computer).
                    // The session will be reinitialized on the session logon process to make sure we always have the latest session info.
                    RemoveSession(sessionId);
                }
                else
                {
                    // The session unlook event calls this function to make sure the agent is notified when session is unlocked and to handle the database requests for desktop support.
                    // The agent is notified of a session lock using the UpdateSessionState but the agent only learns a session has been unlocked if requested from the wdad.
                    // At this point, the session is already initialized, there is a nothing more to initialize for session unlocking.
                    return;
                }
            }
            Log.Verbose("Initializing session {0}", sessionId);

            // Get username

            Session session;
            LogonType logonType = LogonType.ConsoleLogon;

            try
            {
                // If terminal services cannot be queried yet, the session is treated as a console
                // logon.
                logonType = TSSessionInfo.IsRemote(sessionId) ? LogonType.RemoteLogon : LogonType.ConsoleLogon;
            }
            catch (TerminalServicesNotAvailable ex)
            {
                Log.Information("Terminal services is not available yet. {0}. Set logon type of session {1} to console.",
                    ex.Message, sessionId);
            }

            using (WindowsIdentity windowsIdentity = TsAPI.GetWindowsIdentity((uint)sessionId))
            {
                // Maintain the role name cache for account name. So when the dzdo sends UpdateWdadWithSessionInfo to wdad,
                // it will find the reason we fails to get the account name from wdad is TSQueryInformation fails because the impersonation token is used.
                AccessTokenInfo accessTokenInfo = new AccessTokenInfo(windowsIdentity);
                m_roleProvider.CacheTokenInfo(accessTokenInfo);

                lock (m_recentLogons)
                {
                    // The logon SID is recorded even if the permission check below fails.
                    m_recentLogons.Add(windowsIdentity.User);
                }

                RoleReference permittingRole = null;
                // Defaults to auditing when IsLogonPermitted throws, so a failed check never
                // suppresses the audit.
                bool shouldAudit = true;

                try
                {
                    m_roleProvider.IsLogonPermitted(
                        sessionId,
                        accessTokenInfo.PrimarySid,
                        GetGroupSids(accessTokenInfo),
                        logonType,
                        ServerAudit.IsAuditingAvailable(),
                        out permittingRole,
                        out shouldAudit);
                }
                catch (Exception ex)
                {
                    Log.Verbose("Unable to get role permitting role information: {0}", ex);
                }

                // Before, the current session is visible only if there are permitted rights even it failed to get username
                // from a impersonation token. The session early visiblity feature changes this to show session list in traytool
                // when the session is created and it enables editing a role with rights to show/kill session. To support this
                // future feature, we don't check if failed to get the username.
                // this data is not used for now. Keep this logic to support initializing the session states.

                // It was supposed that checking rights from Zone's point of view would be enough.
                // However, the tray process may not be started or be ready when there is MFA pending steps,
                // And there is a "show session" dialog on the agent regardless of rights of users
                // So let's check rights from the computer's point of view.
                bool rightCheck = AgentSettings.ShowDZSessonAndSystray;
                // Role rights are only looked up when the setting does not already force the tray
                // on and the computer has a zone.
                if (!rightCheck && !string.IsNullOrEmpty(Zone))
                {
                    try
                    {
                        AuthorizationRoleInfo roleInfo =
                            m_roleProvider.GetRoleInfo(accessTokenInfo.PrimarySid, ServerAudit.IsAuditingAvailable());
                        rightCheck = roleInfo.Roles.Any(role => role.Rights.Any());
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Unable to get role information: {0}", ex);
                    }
                }

                bool isDznotXenAppSession = true;
                try
                {
                    // Defaults to true, so a failed Citrix query still launches the tray for
                    // sessions with rights.
                    isDznotXenAppSession = !TSSessionInfo.IsCitrixSession(sessionId) ||
                                           !TsAPI.IsXenApp(sessionId);
                }
                catch (Exception ex)
                {
                    Log.Warning("Failed find if this Citrix Session with error: {0}", ex.Message);
                }

                SamName samName =
                    m_roleProvider.LookupAccountSid(windowsIdentity.User);
                session = new Session(sessionId, windowsIdentity.User, samName, shouldAudit, rightCheck,
                    m_auditNotificationManager)
                {
                    LogonType = logonType
                };
                // The session is stored before the tray starts and the logon audit is sent, so
                // both can find it by id.
                StoreSession(session);
                Log.Verbose("Initialized Session: {0}", session);

                // Spawn a process in the user's context to show the tray icon
                if (rightCheck && isDznotXenAppSession) RunDzTray((uint)session.SessionId);
                else if (!rightCheck) {
                    Log.Verbose("Skip launching DzSession and DzTray because computer not joined to zone or logon user has no right. Zone: {0}", Zone);
                }
                else if (!isDznotXenAppSession)
                {
                    Log.Verbose("Skip launching DzSession and DzTray because this is an XenApp session. Session ID: {0}", sessionId);
                }

                if (isSessionLogon)
                {
                    // Send audit information to wdad
                    string rdpSourceHost = null;
                    try
                    {
                        if ((logonType & LogonType.RemoteLogon) == LogonType.RemoteLogon)
                        {
                            rdpSourceHost = GetRDPSourceHost(sessionId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Failed to get the RDP source address: {0}", ex);
                    }

                    bool mfaRequired = false;
                    try
                    {
                        mfaRequired = m_roleProvider.IsMfaRequiredForLogin(accessTokenInfo.PrimarySid,
                            GetGroupSids(accessTokenInfo));
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Unable to check if MFA is required for user {0}, {1}", accessTokenInfo.SamName, ex);
                    }
                    // The logon audit always uses the first desktop, which a newly built session
                    // is expected to have.
                    SendLogonSuccess(session, windowsIdentity, sessionId, permittingRole, session.Desktops[0], logonType, mfaRequired, rdpSourceHost, true);
                }
            }

            Log.Verbose("Sending updated audit state to wdad because a new session was created");
            // The audit state is sent for every initialization, including unlock-triggered
            // re-logons, not only first logons.
            ServerAudit.UpdateAuditState(CreateAuditState());

            // A notification is sent only when a computer SCP exists and the first desktop is
            // marked for audit now.
            if (AgentSettings.ComputerScp != null && session.Desktops[0].AuditNow)
            {
                Log.Verbose("Send audit notification for new session - desktop {0}", session.Desktops[0].ToString());
                m_auditNotificationManager.SendNotification(session.SessionId, session.Sid.ToString(), session.Desktops[0].Name, session.Desktops[0].DesktopGuid);
            }
        }

        public void ClearLogonSuccessAuditFlag(int sessionId)
        {
            Log.Verbose("Cleared logon success audit on session: {0}", sessionId);
            // Clearing the flag lets the next SendLogonSuccess for this session send the audit
            // again.
            if (TryGetSession(sessionId, out var session))
            {
                lock (session)
                {
                    session.IsLogonSuccessAuditSent = false;
                }
            }
        }

        public void SessionUnlock(int sessionId)
        {
            ThrowIfDisposed();
            
            if (TryGetSession(sessionId, out var session))
            {
                Desktop activeDesktop = null;
                try
                {
                    activeDesktop = session.GetActiveDesktop();
                }
                catch (Exception ex)
                {
                    Log.Verbose("Failed to get active desktop: {0}", ex);
                }

                SendLogonSuccess(sessionId, session, activeDesktop, 
                    session.LogonType | LogonType.Unlock, out _, true);

                m_gracePeriodHandlerForLockScreen.Action(new SerializableSid(session.Sid),
                    LockScreenStatefulStopwatch.Actions.MachineUnlocked);
            }
        }
        
        private void SendLogonSuccess(int sessionId, Session session, Desktop desktop, LogonType logonType, out bool shouldAudit, bool isSessionInitOrUnlock)
        {
            using (WindowsIdentity windowsIdentity = TsAPI.GetWindowsIdentity((uint) sessionId))
            {
                // added 2.8 to support MFA to audit the permitting role
                AccessTokenInfo accessTokenInfo = null;
                RoleReference permittingRole = null;

                // For current logon, when session has pending MFA steps, and the logon is unprivileged (does not need to get a session ticket), we should still audit logon success and ip-address.
                shouldAudit = true;
                try
                {
                    accessTokenInfo = new AccessTokenInfo(windowsIdentity);
                    IRoleProvider roleProvider = GetRoleProvider();
                    roleProvider.IsLogonPermitted(
                        sessionId,
                        accessTokenInfo.PrimarySid,
                        GetGroupSids(accessTokenInfo),
                        logonType,
                        ServerAudit.IsAuditingAvailable(),
                        out permittingRole, out shouldAudit);
                }
                catch (Exception ex)
                {
                    Log.Verbose("Assuming session {0} should be audited: {1}", sessionId, ex);
                }
                
                bool mfaRequired = false;
                try
                {
                    // If the token could not be read above, accessTokenInfo is null and this
                    // throws; the catch leaves MFA as not required.
                    mfaRequired = m_roleProvider.IsMfaRequiredForLogin(accessTokenInfo.PrimarySid,
                        GetGroupSids(accessTokenInfo));
                }
                catch (Exception ex)
                {
                    Log.Warning("Unable to check if MFA is required for user {0}, {1}", accessTokenInfo?.SamName, ex);
                }

                string rdpSource = null;
                try
                {
                    if ((logonType & LogonType.RemoteLogon) == LogonType.RemoteLogon)
                    {
                        rdpSource = GetRDPSourceHost(sessionId);
                    }
                }
                catch (Exception ex)
                {
                    Log.Verbose("Failed to get the RDP source address: {0}", ex);
                }

                SendLogonSuccess(session, windowsIdentity, sessionId, permittingRole, desktop, logonType, mfaRequired, rdpSource, isSessionInitOrUnlock);
            }
        }

        private void SendLogonSuccess(Session session, WindowsIdentity windowsIdentity, int sessionId, RoleReference permittingRole, Desktop desktop, LogonType logonType, bool mfaRequired, string rdpSource, bool isSessionInitOrUnlock)
        {
            // The check and the setting of the sent flag happen under one lock so two concurrent
            // events send the logon success at most once.
            lock (session)
            {
                Log.Verbose("Sending audit log on session: {0}, Log sent before: {1}, SessionInit/SessionUnlock: {2}, mfaRequired: {3}, is session Locked before: {4}",
                    sessionId, session.IsLogonSuccessAuditSent, isSessionInitOrUnlock, mfaRequired, session.IsSessionLocked);

                if (session.IsLogonSuccessAuditSent)
                {
                    // This log is already sent.
                    return;
                }

                // Logon-type changes send only when the session is unlocked and has an active
                // desktop; init and unlock calls skip this check.
                if (!isSessionInitOrUnlock && (session.IsSessionLocked || desktop == null))
                {
                    // Even we get the unlock message, if the session is still locked/cannot get active desktop, we will not send log sucess for unprivileged unlock user.
                    return;
                }

                session.IsLogonSuccessAuditSent = true;
                session.IsSessionLocked = false;
            }

            // The audit call runs outside the lock so a slow send does not block other session
            // events.
            ServerAudit.SendLogonSuccess(
                m_roleProvider,
                windowsIdentity.User,
                sessionId,
                permittingRole,
                desktop?.DesktopGuid ?? Guid.Empty,
                logonType,
                mfaRequired,
                m_auditEventsDef,
                rdpSource);
        }
        /// <summary>
        /// Get the timestamp from AD profile attribute. The uSNChanged and whenChanged attributes are not reconized
        /// by the AD system call check list, only interal known system attributes are accepted.
        /// </summary>
        private DateTime GetTimestamp(string dn) 
        {
            if (String.IsNullOrEmpty(dn))
                throw new ArgumentNullException("dn");

            DateTime timestamp = DateTime.MinValue;
            try
            {
                string timestampString = null;
                BindingCache.UsingForest(null, (forestName, forest) =>
                {
                    using (DirectoryObject computer =
                        forest.AdForest.GetDirectoryObject(DistinguishedName.Get(dn)))
                    {
                        timestampString = (string)computer.Properties[AttributeType.PostalAddress];
                    }
                });

                if (!String.IsNullOrEmpty(timestampString))
                {
                    // The attribute holds a Windows file time in UTC, matching what SetTimestamp
                    // writes.
                    timestamp = DateTime.FromFileTimeUtc(Convert.ToInt64(timestampString));
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("Problem getting zoneless computer logon timestamp from AD: {0}", ex);
            }

            // Returns DateTime.MinValue when the attribute is empty or unreadable, which makes the
            // caller treat the stamp as expired and rewrite it.
            return timestamp;
        }
        
        /// <summary>
        /// Update the timestamp and save it to AD profile attribute.
        /// </summary>
        private void SetTimestamp(string dn)
        {
            if (String.IsNullOrEmpty(dn))
                throw new ArgumentNullException("dn");

            try
            {
                BindingCache.UsingForest(null, (forestName, forest) =>
                {
                    using (DirectoryObject computer =
                        forest.AdForest.GetDirectoryObject(DistinguishedName.Get(dn)))
                    {
                        // The whole attribute is replaced with one value, overwriting whatever the
                        // attribute held before.
                        computer.Properties[AttributeType.PostalAddress].Set(new string[] { DateTime.UtcNow.ToFileTimeUtc().ToString() });
                        computer.Commit();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Verbose("Problem setting zoneless computer logon timestamp on AD: {0}", ex);
            }
        }

        /// <summary>
        /// if agent begin start, check timestamp once; if timestamp has expired for 24 hours, update it. 
        /// When agent connected to wdad successfully, do these steps once again. 
        /// </summary>
        private void ClockHeartbeat(object state)
        {
            try
            {
                if (AgentSettings.ZonelessMfaEnabled)
                {
                    // While initializing, the check is retried after the zone check interval
                    // instead of waiting a full day.
                    if (CurrentState == AgentState.Initializing)
                    {
                        Log.Verbose("Agent is initializing. Check for state again later.");
                        SetTimer(m_zonelessClockTimer, AgentSettings.ZoneCheckInterval, Timeout.InfiniteTimeSpan, "Unable to set zoneless heartbeat timer: {0}");
                        return;
                    }
                    
                    // Only the Started state writes the timestamp; other states just rearm the
                    // daily timer.
                    if (CurrentState == AgentState.Started)
                    {
                        string machineDN = string.Empty;
                        Type systemInfoType = Type.GetTypeFromCLSID(Zalmevik.Garratia.DirectoryServices.ADSystemInfo.Clsid);
                        IADsADSystemInfo serviceInfo =
                            (Zalmevik.Garratia.DirectoryServices.IADsADSystemInfo) Activator.CreateInstance(systemInfoType);
                        try
                        {
                            machineDN = serviceInfo.ComputerName;
                        }
                        catch (COMException ex)
                        {
                            Log.Error("Failed to get the machine DN: {0}", ex);
                        }

                        // Set timestamp for zoneless computers
                        if (!string.IsNullOrEmpty(machineDN))
                        {
                            DateTime timestamp = GetTimestamp(machineDN);
                            // The stamp is refreshed at most once per 24 hours, e.g. written at
                            // 09:00 it is left alone until 09:00 the next day.
                            if (DateTime.UtcNow - timestamp >= TimeSpan.FromDays(1))
                            {
                                Log.Verbose("Last update: {0}. Setting new zoneless computer logon timestamp on AD...", timestamp.ToLocalTime().ToString(@"yyyy-MM-dd HH:mm:ss"));
                                SetTimestamp(machineDN);
                            }
                            else
                                Log.Verbose("Last update: {0}. Skip updating zoneless computer logon timestamp on AD", timestamp.ToLocalTime().ToString(@"yyyy-MM-dd HH:mm:ss"));
                        }
                    }

                    // The timer is one-shot (infinite period), so every path must rearm it or the
                    // heartbeat stops.
                    SetTimer(m_zonelessClockTimer, TimeSpan.FromDays(1), Timeout.InfiniteTimeSpan, "Unable to set zoneless heartbeat timer: {0}");
                }
                else SetTimer(m_zonelessClockTimer, TimeSpan.FromDays(1), Timeout.InfiniteTimeSpan, "Unable to set zoneless heartbeat timer: {0}");
            }
            catch (Exception ex)
            {
                Log.Error("Problem updating clock heart beat: {0}", ex);
            }
        }

        /// <summary>
        /// Timer changes can fail, for example after the timer was disposed; the error is logged
        /// with the caller's format rather than thrown.
        /// </summary>
        private void SetTimer(Timer timer, TimeSpan dueTime, TimeSpan period, string format)
        {
            try
            {
                timer.Change(dueTime, period);
            }
            catch (Exception ex)
            {
                Log.Error(format, ex);
            }
        }

        private static string GetUpnName(SamName samName, SecurityIdentifier sid)
        {
            if (samName == null) return null;

            var upnName = samName.ToExplicitUpn(sid);
            if (!string.IsNullOrEmpty(upnName))
                return upnName;
            // An explicit UPN is preferred; the implicit form is built only when none is set.
            return samName.ToImplicitUpn(sid);
        }
        
        private static string GetRDPSourceHost(int sessionID)
        {
            // ExternalIP - client address
            try
            {
                // The client address reported by terminal services is preferred; the client name
                // is resolved only if that fails or is empty.
                var clientAddr = TSSessionInfo.GetClientAddress(sessionID);
                Log.Verbose("RDP Client Host: {0}", clientAddr);
                if (!string.IsNullOrEmpty(clientAddr))
                    return clientAddr;
            }
            catch (Exception ex)
            {
                Log.Verbose("RDP Client Host: {0}", ex);
            }

            // ExternalName - client username
            //get the hostname first, and resolve the hostname to ip
            try
            {
                var name = TSSessionInfo.GetClientName(sessionID);
                Log.Verbose("RDP Client Host: {0}", name);
                var addrs =  Dns.GetHostAddresses(name);
                if (addrs != null)
                    return addrs[0].ToString();
            }
            catch (Exception ex)
            {
                Log.Verbose("Failed resolve the IP address of {0}", ex);
            }

            return null;
        }

        /*
         * REMARKS: 
         * 1) Impersonated logon process can change its logon type (impersonate from console to remote, or vice versa).
         * 2) If audit is disabled, the audit for the session will be cancelled. 
         * 3) If audit is disabled and then enabled, the audit will also be disabled because the session is not re-initialized.
         */
        public void ChangeSessionLogonType(int sessionId, LogonType logonType)
        {
            ThrowIfDisposed();

            if (TryGetSession(sessionId, out var session))
            {
                bool shouldAudit = true;
                Desktop activeDesktop = null;
                try
                {
                    activeDesktop = session.GetActiveDesktop();
                }
                catch (Exception ex)
                { 
                    Log.Verbose("Failed to get active desktop: {0}", ex);
                }

                // Passing false applies the locked-session and missing-desktop checks, so a type
                // change does not audit a locked session.
                SendLogonSuccess(sessionId, session, activeDesktop, logonType, out shouldAudit, false);

                if (activeDesktop != null)
                {
                    m_gracePeriodHandlerForLockScreen.Action(new SerializableSid(session.Sid),
                        LockScreenStatefulStopwatch.Actions.MachineUnlocked);
                }

                if (session.LogonType != logonType)
                {
                    Log.Verbose("Changing logon type of session {0} from {1} to {2}", sessionId, session.LogonType,
                        logonType);
                    session.LogonType = logonType;

                    // The audit flag is reevaluated only when the logon type actually changed.
                    if (shouldAudit != session.AlwaysAudit)
                    {
                        Log.Verbose("Changing session {0} 'always audit' flag to {1}", sessionId, shouldAudit);
                        session.AlwaysAudit = shouldAudit;

                        var oldShouldSend = false;
                        Desktop newActiveDesktop = null;

                        if (shouldAudit)
                        {
                            // Check on audit state if session is changed from no right to have right
                            Desktop localDesktop = null;
                            try
                            {
                                localDesktop = session.GetActiveDesktop();
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose("Failed to get active desktop: {0}", ex);
                            }

                            if (localDesktop != null)
                            {
                                newActiveDesktop = localDesktop;
                                // The current AuditNow value is captured before
                                // UpdateDesktopAuditing so a change can be detected afterwards.
                                oldShouldSend = localDesktop.AuditNow;
                            }
                            else if (AgentSettings.ComputerScp != null)
                            {
                                Log.Verbose("Active desktop is not ready, cannot decide whether to send audit notification, capture audit states and retry when active desktop is ready.");
                                session.CheckAuditStateOnDesktopActive();
                            }
                        }

                        //update desktop auditing
                        session.UpdateDesktopAuditing();

                        var auditStates = CreateAuditState();
                        Log.Verbose("Sending updated audit state to wdad because a change in the session logon type");
                        ServerAudit.UpdateAuditState(auditStates);

                        // A notification is sent only when the desktop's audit state flipped
                        // because of this change.
                        if (AgentSettings.ComputerScp != null && newActiveDesktop != null && newActiveDesktop.AuditNow != oldShouldSend)
                        {
                            Log.Verbose(
                                "Send audit notification due to session logon type change - active desktop {0}", newActiveDesktop.ToString());
                            m_auditNotificationManager.SendNotification(session.SessionId, session.Sid.ToString(), newActiveDesktop.Name, newActiveDesktop.DesktopGuid);
                        }
                    }
                }
            }
        }

        public void CloseSession(int sessionId, bool isLogoff)
        {
            ThrowIfDisposed();

            // Tray cleanup runs under the tray process lock, since the cache is shared with tray
            // launches.
            lock (m_dzTrayProcesses)
            {
                // dztrayCache is just a cache, so making sure it is clean is not critical.
                DzTrayCacheCleanup();
            }

            // Remove grace period and stop timer, if any.
            m_gracePeriodHandlerMfaForRunAsRole.Action(key => key.Item1 == sessionId,
                NonStatefulStopwatch.Actions.StopTimer);
            m_gracePeriodHandlerWindowsAuthForRunAsRole.Action(key => key.Item1 == sessionId,
                NonStatefulStopwatch.Actions.StopTimer);
            m_gracePeriodHandlerWindowsAuthForRunWithVaultedAcc.Action(key => key.Item1 == sessionId,
                NonStatefulStopwatch.Actions.StopTimer);

            Log.Verbose("Closing session {0}", sessionId);
            if (!TryGetSession(sessionId, out var session))
            {
                Log.Warning("Session {0} is not open", sessionId);
                return;
            }

            bool forceShutdown = false, allowRestart = false;
            var reason = 0u;
            if (isLogoff)
            {
                Log.Verbose("shutdown flags: {0}, reason: {1}", session.ShutdownFlags, session.ShutdownReason);
                // Bit 1 of the shutdown flags requests a forced shutdown and bit 2 allows restart;
                // e.g. flags 3 sets both.
                forceShutdown = (session.ShutdownFlags & 1u) == 1u;
                allowRestart = (session.ShutdownFlags & 2u) == 2u;
                reason = session.ShutdownReason;

                session.DeleteAllDesktops();
            }

            // The session is removed before Shutdown, so shutdown runs with the session no longer
            // tracked.
            RemoveSession(sessionId);

            // Shutdown is called for every closed session; without a logoff it gets no force, no
            // restart and reason 0.
            Shutdown(forceShutdown, allowRestart, reason);
        }

        public void CheckZoneConfiguration()
        {
            ThrowIfDisposed();
            Log.Verbose("Forcing check of zone configuration");
            m_reconnectUpdater.RequestRun();
        }

        /// <summary>
        /// Sets the state from the join settings: without a zone the computer is not joined;
        /// otherwise the zone hierarchy and its assignments are loaded through the role source
        /// (connected). When the source cannot be read, the zone data an earlier run cached is
        /// served (not connected), or with none the agent is in rescue mode, and the check is tried
        /// again after the zone check interval. It runs on m_reconnectUpdater: at start, on each
        /// registry change and after a disconnect.
        /// </summary>
        private TimeSpan CheckZone()
        {
            IRoleProvider roleProvider;
            lock (m_stateMutex)
            {
                roleProvider = m_roleProvider;
            }

            string zone = Zone;
            TimeSpan next = Utilities.TimeSpanInfinite;
            if (string.IsNullOrEmpty(zone))
            {
                Log.Information("The computer is not joined to a zone");
                CurrentZoneCanonicalName = string.Empty;
                CurrentState = AgentState.NotJoinedToZone;
                CurrentStateDescription = string.Empty;
            }
            else
            {
                try
                {
                    Log.Verbose("Loading zone {0}", zone);
                    roleProvider.RefreshLocalInfo(TimeSpan.Zero);
                    AgentSettings.RescueUserSids = roleProvider.GetRescueUserSids();
                    CurrentZoneCanonicalName = roleProvider.GetZoneHierarchy()[0].Name;
                    CurrentState = AgentState.Connected;
                    CurrentStateDescription = string.Empty;
                }
                catch (Exception ex)
                {
                    Log.Warning("Unable to load zone {0}: {1}", zone, ex);
                    CurrentState = roleProvider.HasZoneData ? AgentState.NotConnected : AgentState.Rescue;
                    CurrentStateDescription = ex.Message;
                    next = AgentSettings.ZoneCheckInterval;
                }
            }

            // Cloud information is read in either state; the timer arms itself again.
            SetTimer(m_refreshCloudInfoTimer, TimeSpan.Zero, Utilities.TimeSpanInfinite, "Unable to set refresh cloud info timer: {0}");
            if (CurrentState == AgentState.Connected)
                SetTimer(m_agentHealthSyncTimer, AgentSettings.BindingCheckInterval, Utilities.TimeSpanInfinite, "Unable to set Agent Health Sync timer: {0}");
            return next;
        }
    }
}
