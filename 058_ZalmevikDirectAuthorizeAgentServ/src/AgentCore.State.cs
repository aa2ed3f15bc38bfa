/*
 * Keeps the agent's state, background refresh work, session lock handling and shutdown in one
 * place. Timer and event callbacks read the shared state under m_stateMutex, copy the role
 * provider and current state, release the lock, and then do slow directory or cache work on those
 * copies. Each state, description, SCP, zone and zone-name change is written to the log, and the
 * state, description, SCP and zone changes also go to AgentSettings; a state change additionally
 * wakes any thread waiting on m_stateMutex. Dispose releases the timers, pipe servers, caches and
 * role provider in sequence and stops the listeners last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public partial class AgentCore : IDisposable, IAgentState
    {
        /// <summary>
        /// Result holder that pairs a success flag with the agent state and role provider in effect
        /// when the result was produced.
        /// </summary>
        public class CheckStatus
        {
            public Boolean Succeed { get; set; }

            public AgentState State { get; set; }

            public IRoleProvider RoleProvider { get; set; }
        }

        private static readonly int[] NO_REAUTH_ERROR_CODES = new[] { 1327, 1330, 1331, 1907, 1909 };


        #region Fields
        /// <summary>
        /// Well-known SIDs are built once with a null domain SID, which these well-known types
        /// accept, and are shared by all instances.
        /// </summary>
        private static readonly SecurityIdentifier LocalSid = new SecurityIdentifier(WellKnownSidType.LocalSid, null);
        private static readonly SecurityIdentifier SystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        private static readonly SecurityIdentifier AdminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        private static readonly SecurityIdentifier UserSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        public static readonly SecurityIdentifier NullSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
        private static readonly RSACryptoServiceProvider g_provider = new RSACryptoServiceProvider();
        #endregion

        /// <summary>
        /// Runs one zone-based local account pass. The m_isLocalAccountSyncRunning flag ensures
        /// only one pass runs at a time; a second caller returns at once instead of waiting. The
        /// flag is set and cleared under m_stateMutex, and the actual work runs outside the lock on
        /// a copy of the provider and state.
        /// </summary>
        private void InternalSyncZoneManagedLocalAccounts()
        {
            IRoleProvider roleProvider = null;
            AgentState currentState = AgentState.Nonexistent;

            lock (m_stateMutex)
            {
                // CurrentState takes m_stateMutex again; Monitor locks are reentrant, so this
                // nested acquire does not block.
                if (CurrentState == AgentState.NotJoinedToZone)
                {
                    Log.Verbose("Skip local account management because agent is not joined to zone");
                    return;
                }

                if (m_isLocalAccountSyncRunning)
                {
                    Log.Verbose("Skip local account management because local account synchronization is running");
                    return;
                }

                // Set before the lock is released, so a concurrent caller sees the flag; the
                // finally block below always clears it, even when the pass throws.
                m_isLocalAccountSyncRunning = true;
                // Copies are taken while the lock is held so the rest of the pass works with one
                // consistent provider and state, even if another thread changes them meanwhile.
                roleProvider = m_roleProvider;
                currentState = m_currentState;
            }

            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // Only a fully running agent pulls fresh account data; a failed refresh is only
                // logged, and the pass continues with whatever data the provider already holds.
                if (currentState == AgentState.Running)
                {
                    Log.Verbose("Refresh data for zone managed local accounts");
                    try
                    {
                        Stopwatch sw = Stopwatch.StartNew();
                        roleProvider.RefreshZoneManagedLocalAccounts();
                        sw.Stop();
                        Log.Verbose("Completed refreshing data for zone managed local accounts. Time elasped: {0} sec", sw.Elapsed.TotalSeconds);
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Failed to refresh data for zone managed local accounts. {0}", ex.Message);
                    }
                }

                // SoftRunning still synchronizes, but it uses the cached data, because the refresh
                // step above is skipped for it.
                if (currentState == AgentState.Running || currentState == AgentState.SoftRunning)
                {
                    List<ZoneLocalUser> zoneLocalUsers = null;
                    List<ZoneLocalGroup> zoneLocalGroups = null;
                    roleProvider.GetZoneManagedLocalAccounts(out zoneLocalUsers, out zoneLocalGroups);
                    // Both lists must be present; if either one is null, nothing on the machine is
                    // changed and a failure audit is sent instead.
                    if (zoneLocalUsers != null && zoneLocalGroups != null) 
                    {
                        Log.Verbose("Synchronize zone managed local users and groups on this computer");
                        Stopwatch sw = Stopwatch.StartNew();
                        // The success audit and the notification command run only after
                        // Synchronize returns, so an exception in Synchronize skips both and goes
                        // to the outer catch.
                        using (LocalAccountManager localAccMgr = new LocalAccountManager(roleProvider))
                        {
                            localAccMgr.Synchronize(zoneLocalUsers, zoneLocalGroups);
                            sw.Stop();
                            Log.Verbose("Completed synchronizing zone managed local users and groups on this computer. Time elasepd: {0} sec", sw.Elapsed.TotalSeconds);
                            ServerAudit.SendManageLocalAccountsSuccessEvent(roleProvider);
                            localAccMgr.InvokeNotificationCommand();
                        }

                        try
                        {
                            // Refresh the local role assignments only if agent state is running
                            if (currentState == AgentState.Running)
                            {
                                Log.Verbose("Refreshing local role assignements");
                                // Runs after the account sync, so role assignments and rescue SIDs
                                // are read against the accounts that now exist; failures here are
                                // logged without undoing the sync.
                                roleProvider.RefreshLocalInfo(AgentSettings.CacheRefreshAge);
                                Log.Verbose("Completed refreshing local role assignements");
                                
                                Log.Verbose("Refreshing rescue users");
                                AgentSettings.RescueUserSids = roleProvider.GetRescueUserSids();
                                Log.Verbose("Completed refreshing rescue users");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose("Failed to refresh local role assignments and rescue users. {0}", ex);
                        }
                    }
                    else
                    {
                        Log.Verbose("Skip synchronizing zone managed local users and groups because no data found.");
                        ServerAudit.SendManageLocalAccountsFailureEvent(roleProvider, Properties.Resources.ErrorLocalAccMgmtDataNotAvailable);
                    }
                }
            }
            catch (Exception exw)
            {
                try
                {
                    Log.Warning("Error occurs in zone-based local account management. {0}", exw.Message);
                    // The provider is null if the failure happened before the copy was taken, so
                    // one is obtained just for the audit.
                    if (roleProvider == null) { roleProvider = GetRoleProvider(); } 
                    ServerAudit.SendManageLocalAccountsFailureEvent(roleProvider, exw.Message);
                } 
                catch (Exception e) 
                {
                    Log.Warning("Error occurs in sending audit trail. {0}", e.Message);
                }
                // The exception is rethrown after auditing, so the caller still sees the failure;
                // an error while sending the audit is only logged and does not replace it.
                throw;
            }
            finally
            {
                lock (m_stateMutex)
                {
                    m_isLocalAccountSyncRunning = false;
                }
                stopwatch.Stop();
                Log.Verbose("Local account management completed. Time elasped: {0} sec", stopwatch.Elapsed.TotalSeconds);
            }
        }

        /// <summary>
        /// Handles a workstation lock or console disconnect for a session. It may start the
        /// lock-screen grace period for the session user, and it always ends that session's run-as
        /// and vaulted-account grace periods. Any error in this part is only logged.
        /// </summary>
        public void MachineLocked(int sessionId, bool isDisconnect = true)
        {
            try
            {
                Session ses = null;
                m_sessions.TryGetValue(sessionId, out ses);
                bool isRDPsession = false;
                // The session counts as RDP only if it is known in m_sessions and its logon type
                // has the SF_RDP bit; an unknown session is treated as non-RDP.
                if (ses != null && (ses.LogonType & SessionFlags.SF_RDP) == SessionFlags.SF_RDP)
                {
                    isRDPsession = true;
                }

                using (WindowsIdentity windowsIdentity = TsAPI.GetWindowsIdentity((uint)sessionId))
                {
                    AccessTokenInfo accessTokenInfo = new AccessTokenInfo(windowsIdentity);

                    Log.Information("User {1} SID {0} is locked/console disconnected", accessTokenInfo.PrimarySid, accessTokenInfo.SamName);

                    lock (m_dzTrayProcesses)
                    {
                        // Exited tray processes are pruned first so that the count below only sees
                        // live ones.
                        DzTrayCacheCleanup(); // remove dzTray that has already exited.

                        // Handle the case where dztray.exe gets killed during workstation lock without the lock session event being trigerred.
                        // All grace periods of the session are turned off if there is no dztray running in the specified session.
                        if (m_dzTrayProcesses.Count(x => x.SessionId == sessionId) == 0)
                        {
                            Log.Verbose("No dztray.exe is running for screensaver detection in session {0}, force turning off grace period for this session", sessionId);
                            m_gracePeriodHandlerForLockScreen.Remove(accessTokenInfo.PrimarySid);
                            m_gracePeriodHandlerMfaForRunAsRole.Remove(key => key.Item1 == sessionId);
                            m_gracePeriodHandlerWindowsAuthForRunAsRole.Remove(key => key.Item1 == sessionId);
                            m_gracePeriodHandlerWindowsAuthForRunWithVaultedAcc.Remove(key => key.Item1 == sessionId);
                            // Returning here also skips the IsSessionLocked update at the end of
                            // the method.
                            return;
                        }
                    }

                    // The lock-screen grace period always starts for non-RDP sessions, and for RDP
                    // sessions only when ApplyLockScreenGracePeriodToRDPSessions is set.
                    if (!isRDPsession || AgentSettings.ApplyLockScreenGracePeriodToRDPSessions)
                    {
                        m_gracePeriodHandlerForLockScreen.Action(accessTokenInfo.PrimarySid, LockScreenStatefulStopwatch.Actions.MachineLocked);
                    }

                    // Run-as and vaulted-account grace periods are keyed by a tuple whose first
                    // item is the session id; every entry for this session is dropped whether or
                    // not the lock-screen timer started.
                    m_gracePeriodHandlerMfaForRunAsRole.Remove(key => key.Item1 == sessionId);
                    m_gracePeriodHandlerWindowsAuthForRunAsRole.Remove(key => key.Item1 == sessionId);
                    m_gracePeriodHandlerWindowsAuthForRunWithVaultedAcc.Remove(key => key.Item1 == sessionId);
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("Unable to trigger grace period from machine locked event: {0}", ex.Message);
            }

            // Only a real lock, not a disconnect, marks the session as locked; this step runs even
            // when the grace-period handling above failed and was caught.
            if (!isDisconnect)
            {
                Session session;
                if (TryGetSession(sessionId, out session))
                {
                    session.IsSessionLocked = true;
                }
            }
        }

        /// <summary>
        /// Timer callback for the one-shot cloud refresh timer. Each run re-arms the timer in its
        /// finally block with an infinite period, so runs never overlap. The timer is re-armed even
        /// when the early return below is taken.
        /// </summary>
        private void RefreshCloudInfo(object state)
        {
            Log.Verbose("Refreshing cloud information");

            // Set when bindings are not ready; it makes the finally block pick the shorter
            // binding-check interval instead of the normal refresh interval.
            Boolean checkBinding = false;

            try
            {
                IRoleProvider roleProvider;
                Boolean bindingsInitialized;
                AgentState currentState;

                // Make sure we're in the correct mode to do a cloud refresh
                lock (m_stateMutex)
                {
                    // Running and NotJoinedToZone are the only states that refresh; for example,
                    // SoftRunning returns here, and the timer is still re-armed with
                    // RefreshCloudInfoInterval.
                    if (CurrentState != AgentState.Running && CurrentState != AgentState.NotJoinedToZone)
                    {
                        Log.Verbose("Stopping refresh of cloud information because we're not in running/zoneless state");
                        return;
                    }

                    // remember state, because it may be changed now
                    currentState = m_currentState;

                    // Get role provider for binding checking
                    roleProvider = m_roleProvider;

                    bindingsInitialized = m_areBindingsInitialized;
                }

                if (bindingsInitialized)
                {
                    roleProvider.RefreshCloudInfo();

                    Log.Verbose("Completed refreshing cloud information");
                }
                else
                {
                    Log.Verbose("Bindings not ready for refreshing cloud information, retry bindings later.");
                    checkBinding = true;
                }

                // The check uses the copied state, so cache cleanup is decided by the state seen
                // under the lock, not by a state change made afterwards.
                if (currentState == AgentState.Running)
                {
                    // Clean the cached data if all bindings are connected
                    if (BindingCache.AreAllBindingsConnected())
                    {
                        roleProvider.CleanCache(AgentSettings.CleanCacheAge);
                        Log.Verbose("Completed cleaning cache");
                    }
                    else
                    {
                        Log.Verbose("Skipping cleaning cache because some bindings aren't connected");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at verbose level only; the timer is still re-armed, so the
                // next run tries again.
                Log.Verbose("Problem updating cloud information: {0}", ex);
            }
            finally
            {
                try
                {
                    lock (m_stateMutex)
                    {
                        // Retry after the binding check interval when bindings are not ready yet
                        if (checkBinding)
                        {
                            // Example: while bindings are still initializing, the next attempt
                            // follows after BindingCheckInterval; once they are ready,
                            // RefreshCloudInfoInterval is used.
                            m_refreshCloudInfoTimer.Change(AgentSettings.BindingCheckInterval, Utilities.TimeSpanInfinite);
                        }
                        else
                        {
                            m_refreshCloudInfoTimer.Change(AgentSettings.RefreshCloudInfoInterval, Utilities.TimeSpanInfinite);
                        }
                    }
                }
                catch (Exception tx)
                {
                    Log.Error("Unable to set refresh cloud info timer: {0}", tx);
                }
            }
        }

        /// <summary>
        /// Builds a snapshot of all sessions and their desktops for auditing. The dictionary is
        /// locked for the whole copy, so the result is consistent, and callers can use it after the
        /// lock is released.
        /// </summary>
        private List<SessionAuditInfo> CreateAuditState()
        {
            List<SessionAuditInfo> sessions = new List<SessionAuditInfo>();

            lock (m_sessions)
            {
                // Convert the sessions and desktops to audit state
                foreach (Session session in m_sessions.Values)
                {
                    List<DesktopAuditInfo> desktops = new List<DesktopAuditInfo>();
                    foreach (Desktop desktop in session.Desktops)
                    {
                        desktops.Add(new DesktopAuditInfo
                        {
                            DesktopName = desktop.Name,
                            DesktopGuid = desktop.DesktopGuid,
                            RoleReference = desktop.LogonInfo == null ? null : desktop.LogonInfo.RoleReference,
                            NetworkRoleReferences = desktop.LogonInfo == null ? null : desktop.LogonInfo.NetworkRoleReferences,
                            AlwaysAudit = desktop.AlwaysAudit,
                            AuditNow = desktop.AuditNow
                        });
                    }

                    sessions.Add(new SessionAuditInfo
                    {
                        SessionId = session.SessionId,
                        SamName = session.SamName,
                        AlwaysAudit = session.AlwaysAudit,
                        DesktopAuditInfoList = desktops
                    });
                }

                Log.Verbose("Created audit state: {0}", sessions.ListToString());
                return sessions;
            }
        }

        /// <summary>
        /// Returns the token's group SIDs plus one extra entry, the all-users SID derived from the
        /// primary SID, so rules aimed at all users also match this token.
        /// </summary>
        static private List<SecurityIdentifier> GetGroupSids(AccessTokenInfo accessTokenInfo)
        {
            // Grab the groupSIDs the user belongs to
            List<SecurityIdentifier> groupSidList = new List<SecurityIdentifier>(accessTokenInfo.GroupSids.Select(groupSid => groupSid.Sid.Value));
            groupSidList.Add(SidUtilities.GetAllUsersSid(accessTokenInfo.PrimarySid));
            return groupSidList;
        }

        #region Current state/liveness properties

        /// <summary>
        /// The getter and setter both take m_stateMutex, so reads are consistent with updates made
        /// under that lock elsewhere.
        /// </summary>
        private AgentState CurrentState
        {
            get
            {
                lock (m_stateMutex)
                {
                    return m_currentState;
                }
            }
            set
            {
                lock (m_stateMutex)
                {
                    // Setting the same value again does nothing: there is no log entry, no
                    // registry write and no wake-up.
                    if (value != m_currentState)
                    {
                        Log.Verbose("Changing current state from {0} to {1}", m_currentState, value);
                        m_currentState = value;

                        // Also update the registry
                        SetRegistryCurrentState(value);
                        // Wake up any waiters
                        Monitor.PulseAll(m_stateMutex);
                    }
                }
            }
        }

        /// <summary>
        /// The getter reads the field without a lock; the setter takes m_mutex, not m_stateMutex,
        /// so it is not ordered with state changes.
        /// </summary>
        private string CurrentStateDescription
        {
            get { return m_currentStateDescription; }
            set
            {
                lock (m_mutex)
                {
                    if (value != m_currentStateDescription)
                    {
                        Log.Verbose("Setting current state description to '{0}'", value);
                        m_currentStateDescription = value;
                        // Also update the registry
                        SetRegistryCurrentStateDescription(value);
                    }
                }
            }
        }

        private AdGuid CurrentComputerScp
        {
            get { return AgentSettings.CurrentComputerScp; }
            set
            {
                lock (m_mutex)
                {
                    var oldScp = AgentSettings.CurrentComputerScp;
                    // Object.Equals handles null on either side, so clearing the SCP to null, or
                    // setting it from null, is still detected and logged.
                    if (!Object.Equals(value, oldScp))
                    {
                        Log.Verbose("Changing current computer SCP from '{0}' to '{1}'", oldScp == null ? "<none>" : oldScp.ToString(), value == null ? "<none>" : value.ToString());
                        AgentSettings.CurrentComputerScp = value;
                    }
                }
            }
        }

        /// <summary>
        /// The setter compares the new value against the value stored in AgentSettings, not against
        /// the field. It writes to AgentSettings only when the two differ, but it always updates
        /// the field.
        /// </summary>
        private string CurrentZoneCanonicalName
        {
            get { return m_currentZoneCanonicalName; }
            set
            {
                lock (m_mutex)
                {
                    string oldZoneCanonicalName = AgentSettings.CurrentZoneCanonicalName;
                    // This is an ordinal, case-sensitive comparison, so a change in letter case
                    // alone counts as a change and is written out.
                    if (!String.Equals(value, oldZoneCanonicalName))
                    {
                        Log.Verbose("Changing current zone canonical name from '{0}' to '{1}'", oldZoneCanonicalName.NoneIfNullOrEmpty(), value.NoneIfNullOrEmpty());
                        AgentSettings.CurrentZoneCanonicalName = value;
                    }

                    m_currentZoneCanonicalName = value;
                }
            }
        }

        /// <summary>
        /// Reads and writes AgentSettings.Zone directly under m_mutex; there is no separate field
        /// for it.
        /// </summary>
        private string Zone
        {
            get { lock (m_mutex) { return AgentSettings.Zone; } }
            set
            {
                lock (m_mutex)
                {
                    // A null zone is rejected with an exception; an empty string is accepted.
                    if (value == null) throw new ArgumentNullException("Zone");
                    var oldZone = AgentSettings.Zone;
                    // The comparison ignores case, so renaming "ZoneA" to "zonea" leaves the
                    // stored value unchanged.
                    if (!String.Equals(value, oldZone, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Verbose("Changing zone from '{0}' to '{1}'", oldZone.NoneIfNullOrEmpty(), value.NoneIfNullOrEmpty());
                        AgentSettings.Zone = value;
                    }
                }
            }

        }

        #endregion

        #region Registry helpers

        /// <summary>
        /// Errors writing the registry are logged and swallowed, so a state change inside the
        /// CurrentState setter still completes and still wakes the waiters.
        /// </summary>
        private static void SetRegistryCurrentState(AgentState agentState)
        {
            try
            {
                AgentSettings.CurrentState = agentState;
            }
            catch (Exception ex)
            {
                Log.Verbose("Unable to set current state in registry: {0}", ex);
            }
        }

        /// <summary>
        /// Same rule for the description: a failed write does not stop the in-memory value from
        /// changing.
        /// </summary>
        private static void SetRegistryCurrentStateDescription(string stateDescription)
        {
            try
            {
                AgentSettings.CurrentStateDescription = stateDescription;
            }
            catch (Exception ex)
            {
                Log.Verbose("Unable to set current state description in registry: {0}", ex);
            }
        }

        #endregion

        /// <summary>
        /// Replaces a persistent cache with a new, empty one. The ref parameter lets the caller's
        /// field be disposed and then reassigned.
        /// </summary>
        private static void CleanupCache<TValue>(ref PersistentCacheDictionary<TValue> persistentDictionary, string filePath,
            bool backupCache) where TValue : Serializable, new()
        {
            Log.Verbose("Cleanup cache file {0}", filePath);

            if (persistentDictionary != null)
            {
                // The old dictionary is disposed before its file is moved or recreated.
                persistentDictionary.Dispose();
            }

            if (backupCache)
            {
                // With backupCache set, the existing file is moved to the corrupt-cache directory,
                // so it is kept for inspection instead of being overwritten by Create.
                PersistentCacheDictionary<TValue>.Move(filePath, AgentSettings.CorruptCacheDirectory);
            }

            persistentDictionary = PersistentCacheDictionary<TValue>.Create(filePath);
        }

        /// <summary>
        /// Turns the configured zoneless rescue entries, which may be SIDs, account names or "*",
        /// into SID strings. A missing setting gives an empty result.
        /// </summary>
        private static IEnumerable<string> GetZonelessRescueSids()
        {
            List<string> zonelessRescueUsers = new List<string>();
            if (AgentSettings.ZonelessRescueUsers != null) zonelessRescueUsers.AddRange(AgentSettings.ZonelessRescueUsers);

            // Accept SID or name.
            List<string> zonelessRescueSids = new List<string>();
            foreach (string nameOrSid in zonelessRescueUsers)
            {
                try
                {
                    string sidString = null;
                    // Each entry is first parsed as a SID string; a parse failure is expected for
                    // names and is ignored, so the code falls through to the name handling below.
                    try
                    {
                        SecurityIdentifier sid = new SecurityIdentifier(nameOrSid);
                        sidString = sid.Value;
                    }
                    catch
                    {
                    }

                    if (String.IsNullOrEmpty(sidString))
                    {
                        // "*" maps to a fixed SID string instead of an account lookup.
                        if (string.Equals(nameOrSid, "*", StringComparison.OrdinalIgnoreCase))
                        {
                            sidString = "S-1-5-37-38";
                        }
                        else
                        {
                            // A null system name makes the lookup start on the local computer.
                            sidString = Account.LookupAccountName(null, nameOrSid);
                        }
                    }

                    if (!String.IsNullOrEmpty(sidString)) zonelessRescueSids.Add(sidString);
                }
                catch (Exception e)
                {
                    Log.Verbose("Failed to translate zoneless rescue account name {0} : {1}", nameOrSid, e.Message);
                    // A single name that fails to resolve is logged and rethrown, so the whole
                    // call fails rather than returning a partial list.
                    throw;
                }
            }
            // Duplicates are removed with ordinary string equality, so listing an account both by
            // name and by its SID gives one entry. The result is a deferred sequence over the
            // built list.
            return zonelessRescueSids.Distinct();
        }


        #region IDisposable Members

        /// <summary>
        /// The finalizer is suppressed after a full dispose, because all cleanup has already run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set; managed members are not
        /// touched from the finalizer thread.
        /// </summary>
        ~AgentCore()
        {
            Dispose(false);
        }

        /// <summary>
        /// Guard for public entry points: any call after disposal throws ObjectDisposedException.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (m_disposed) throw new ObjectDisposedException("AgentCore");
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // The m_disposed check makes a second Dispose call do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Timers are disposed before the role provider and caches they use, which
                    // stops any new callbacks from being scheduled against those objects.
                    if (m_initializationTimer != null)
                    {
                        m_initializationTimer.Dispose();
                    }

                    if (m_bindingCheckTimer != null)
                    {
                        m_bindingCheckTimer.Dispose();
                    }

                    if (m_auditCheckTimer != null)
                    {
                        m_auditCheckTimer.Dispose();
                    }

                    if (m_refreshLocalInfoTimer != null)
                    {
                        m_refreshLocalInfoTimer.Dispose();
                    }

                    if (m_refreshCloudInfoTimer != null)
                    {
                        m_refreshCloudInfoTimer.Dispose();
                    }

                    if (m_cacheRefreshTimer != null)
                    {
                        m_cacheRefreshTimer.Dispose();
                    }

                    if (m_cleanStaleDataTimer != null)
                    {
                        m_cleanStaleDataTimer.Dispose();
                    }

                    if (m_cleanMfaSessionTimer != null)
                    {
                        m_cleanMfaSessionTimer.Dispose();
                    }

                    if (m_zonelessClockTimer != null)
                    {
                        m_zonelessClockTimer.Dispose();
                    }

                    if (m_cleanRunAsSessionTimer != null)
                    {
                        m_cleanRunAsSessionTimer.Dispose();
                    }

                    if (m_dnsRefreshTimer != null)
                    {
                        m_dnsRefreshTimer.Dispose();
                    }

                    if (m_reconnectUpdater != null)
                    {
                        m_reconnectUpdater.Dispose();
                    }

                    if (m_psRemoteUpdater != null)
                    {
                        m_psRemoteUpdater.Dispose();
                    }

                    if (m_roleProvider != null)
                    {
                        m_roleProvider.Dispose();
                    }

                    if (m_recentLogons != null)
                    {
                        m_recentLogons.Dispose();
                    }

                    if (m_mfaOfflineProfiles != null)
                    {
                        m_mfaOfflineProfiles.Dispose();
                    }

                    if (m_systemPipeServer != null)
                    {
                        m_systemPipeServer.Dispose();
                    }
                    
                    if (m_lsaPipeServer != null)
                    {
                        m_lsaPipeServer.Dispose();
                    }

                    if (m_adminPipeServer != null)
                    {
                        m_adminPipeServer.Dispose();
                    }

                    if (m_userPipeServer != null)
                    {
                        m_userPipeServer.Dispose();
                    }

                    if (m_svcHostPipeServer != null)
                    {
                        m_svcHostPipeServer.Dispose();
                    }

                    if (m_consoleLogonUserManager != null)
                    {
                        m_consoleLogonUserManager.Dispose();
                    }
                    if (m_remoteLogonUserManager != null)
                    {
                        m_remoteLogonUserManager.Dispose();
                    }

                    // Each active run-as session is disposed, and then the dictionary is emptied
                    // so no disposed session remains reachable through it.
                    if (m_runAsSession != null)
                    {
                        // Dispose all the running session && clear the dictionary
                        RunAsSession.CollectionDispose(m_runAsSession.Values);
                        m_runAsSession.Clear();
                    }

                    if (m_runWithVautledAccountSession != null)
                    {
                        // Dispose all the running session && clear the dictionary
                        RunWithVaultedAccountSession.CollectionDispose(m_runWithVautledAccountSession.Values);
                        m_runWithVautledAccountSession.Clear();
                    }

                    // Unlike the other members, this one is disposed without a null check, so it
                    // must have been created before Dispose runs.
                    m_auditNotificationManager.Dispose();

                    if (m_userSidCache != null)
                    {
                        m_userSidCache.Dispose();
                    }

                    if (m_dnsRefreshTimer != null)
                    {
                        m_dnsRefreshTimer.Dispose();
                    }

                    if (m_McAfeeCPIntegrationTimer != null)
                    {
                        m_McAfeeCPIntegrationTimer.Dispose();
                    }

                    if (m_localAccountSyncTimer != null)
                    {
                        m_localAccountSyncTimer.Dispose();
                    }

                    if (m_heartbeatTimer != null)
                    {
                        m_heartbeatTimer.Dispose();
                    }

                    if (m_agentHealthSyncTimer != null)
                    {
                        m_agentHealthSyncTimer.Dispose();
                    }
                    // An error while unloading the audit trail library is logged, so the listeners
                    // are still stopped and the object is still marked disposed.
                    try
                    {
                        DirectAudit.AuditTrail.AuditTrailEventsLibrary.Unload();
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Unable to cleanly unload audit trail library: {0}", ex);
                    }

                    // Listeners are stopped last, after the pipe servers and the other members
                    // above have been disposed.
                    StopListeners();
                }

                // Set on both dispose paths, so ThrowIfDisposed rejects later calls even after a
                // finalizer-only dispose.
                m_disposed = true;
            }
        }

        #endregion
    }
}
