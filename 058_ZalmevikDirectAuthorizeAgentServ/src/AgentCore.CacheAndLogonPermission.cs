using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.DirectoryServices;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management.Automation;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Serialization;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAudit.AuditTrail.Common;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Session.Common;
using Zalmevik.DirectAuthorize.Wrapper.Install.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Encapsulates the core logic of the DirectAuthorize Agent service.  This class must not be
    /// reliant on Windows Service APIs so that it can be easily tested.
    /// </summary>
    public partial class AgentCore : IDisposable, IAgentState
    {
        /// <summary>
        /// Triggers a refresh the agent's in memory cache.  This call occurs asynchronously
        /// and returns immediately.
        /// </summary>
        /// <param name="clientContext">The window messaging data</param>
        /// <param name="request">The request for the cache refresh</param>
        /// <returns>A <see cref="RefreshCacheReply"/> message</returns>
        private RefreshCacheReply RefreshCache(ClientContext clientContext, RefreshCacheRequest request)
        {
            // The state and role provider are copied under the lock so the rest of the method
            // works from one consistent snapshot without holding the lock.
            IRoleProvider roleProvider;
            AgentState currentState;

            lock (m_stateMutex)
            {
                currentState = m_currentState;
                roleProvider = m_roleProvider;
            }
        
            // The cloud managed account cache is cleared in both modes, before the mode is known
            // to be usable.
            ClearCloudManagedAccountCache();

            if (currentState == AgentState.Zoneless)
            {
                Log.Verbose("Refreshing zoneless local info");
                // The work is queued and the reply returns at once, so the caller never sees
                // failures from the refresh. They appear only in the verbose log.
                ThreadPool.QueueUserWorkItem(s =>
                    {
                        try
                        {
                            CloudConfig.UpdateZonelessMfaSids();
                            Log.Verbose("Completed refreshing mfa users");
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose("Problem updating zoneless mfa sid. Skipping... : Reason {0}", ex);
                        }    
                        // This is a separate try so a failure while updating MFA SIDs does not
                        // stop the rescue SID and computer info refresh.
                        try
                        {
                            AgentSettings.ZonelessRescueUserSids = GetZonelessRescueSids();
                            Log.Verbose("Completed refreshing zoneless rescue users");
                            roleProvider.RefreshComputerInfo();
                            Log.Verbose("Completed refreshing computer info");
                        }
                        catch(Exception ex)
                        {
                            Log.Verbose("Problem updating zoneless cache: {0}", ex);
                        }
                    }
                );
                return new RefreshCacheReply();
            }
            else
            {
                // The role provider is fetched again under the lock, and the call throws unless
                // the agent is Connected. A Rescue or Initializing agent therefore rejects the
                // refresh request.
                lock(m_stateMutex)
                {
                    roleProvider = GetRoleProvider();

                    if (m_currentState != AgentState.Connected)
                        throw new Exception("The agent current status is not connected");
                }

                ThreadPool.QueueUserWorkItem(
                    s =>
                    {
                        try
                        {
                            // Do a targeted computer profile refresh before we refresh our SID-based cache info
                            // so that res profile is available for anyone with newly assigned roles. 
                            // Only force when refresh computer info API is called and only force for remote refresh, Not calling AD.
                            Log.Verbose("Refreshing local info");
                            // Local info is refreshed first so newly assigned roles are present
                            // before the SID-based cache refresh that follows.
                            roleProvider.RefreshLocalInfo(TimeSpan.Zero);

                            var recentLogonSids = GetRecentLogonSids();

                            Log.Verbose("Refreshing SID-based info");
                            // Only SIDs that were actually refreshed are removed from the recent
                            // logon list. SIDs that failed stay queued for a later refresh.
                            var refreshedSids = roleProvider.RefreshCache(recentLogonSids, TimeSpan.Zero);

                            // We only delete recent user logon from department when we refresh them.
                            DeleteRecentLogonSids(refreshedSids);

                            Log.Verbose("Refreshing rescue users");
                            // The rescue SIDs are replaced only after both refreshes have
                            // succeeded. Any exception above leaves the previous list in place.
                            AgentSettings.RescueUserSids = roleProvider.GetRescueUserSids();

                            Log.Verbose("Completed refreshing cache");
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose("Unable to refresh cache: {0}", ex);
                        }
                    });

                return new RefreshCacheReply();
            }
        }

        /// <summary>
        /// Flushes all cached data within the agent. 
        /// </summary>
        /// <param name="request">The <see cref="FlushCacheRequest"/> request</param>
        /// <returns>A <see cref="RefreshCacheReply"/> message </returns>
        /// <exception cref="Exception"> </exception>
        private FlushCacheReply FlushCache(ClientContext clientContext, FlushCacheRequest request)
        {
            AgentState currentState;
            IRoleProvider roleProvider;
            lock (m_stateMutex)
            {
                currentState = m_currentState;
                roleProvider = m_roleProvider;
            }

            // The certificate verification cache is flushed in every mode, including Zoneless.
            m_certVerifyCache.Clear();            
            ClearCloudManagedAccountCache();

            if (currentState == AgentState.Zoneless)
            {
                Log.Verbose("Flush cache for zoneless mode");
                // In zoneless mode only the cloud info is refreshed, and this runs synchronously
                // on the caller's thread.
                roleProvider.RefreshCloudInfo();
                return new FlushCacheReply();
            }
            else
            {
                lock (m_stateMutex)
                {
                    // Get the current role provider
                    IRoleProvider innerRoleProvider = GetRoleProvider();

                    if (m_currentState != AgentState.Connected)
                        throw new Exception("The agent current status is not connected");

                    // The flush, the clearing of DZ targets and the rescheduled refresh all run
                    // under the state lock, so no other state change can come in between them.
                    innerRoleProvider.FlushCache();
                
                    m_dzEnabledTargets.Clear();

                    // Schedule a cache refresh
                    m_cacheRefreshTimer.Change(0, Timeout.Infinite);
                }

                return new FlushCacheReply();
            }
        }

        /// <summary>
        /// Trigger a asynchronous call to sync Zalmevik managed local accounts.
        /// </summary>
        /// <param name="clientContext"> </param>
        /// <param name="request">The <see cref="SyncZoneManagedLocalAccountsRequest"/> request</param>
        /// <returns>A <see cref="SyncZoneManagedLocalAccountsReply"/> message</returns>
        private SyncZoneManagedLocalAccountsReply SyncZoneManagedLocalAccounts(ClientContext clientContext, SyncZoneManagedLocalAccountsRequest request)
        {
            string errorMessage = string.Empty;

            // Domain controllers are refused first, even when local account management is enabled.
            if (DomainController.IsLocalMachineDomainController())
            {
                errorMessage = "Local account management is not supported on domain controller.";
            }
            else
            {
                if (AgentSettings.EnableLocalAccountManage)
                {
                    // The sync runs in the background, so a success reply only means the sync was
                    // started. Sync errors are only logged as warnings.
                    ThreadPool.QueueUserWorkItem(
                        state =>
                            {
                                try
                                {
                                    InternalSyncZoneManagedLocalAccounts();
                                }
                                catch (Exception e)
                                {
                                    Log.Warning("Failed to sync zone managed local accounts. {0}", e.Message);
                                }
                            });
                }
                else
                {
                    errorMessage = "Local account management is disabled.";
                }
            }

            SyncZoneManagedLocalAccountsReply reply = new SyncZoneManagedLocalAccountsReply();
            reply.Message = string.IsNullOrEmpty(errorMessage)
                                ? "Successfully initiated a synchronization for local Windows accounts"
                                : errorMessage;
            return reply;
        }

        /// <summary>
        /// Gets the agent state
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="request">The request</param>
        /// <returns>A <see cref="GetAgentStateReply"/> message</returns>
        private GetAgentStateReply GetAgentState(ClientContext clientContext, GetAgentStateRequest request)
        {
            AgentState agentState = CurrentState;
            return new GetAgentStateReply {
                    IsJoined = agentState != AgentState.Zoneless,
                    IsReady = agentState == AgentState.Connected ||
                               (agentState == AgentState.Zoneless && AgentSettings.ComputerScp == null) ||
                               agentState == AgentState.FederatedZoneless
                               };
        }

        /// <summary>
        /// Gets whether or not the agent is connected to its domain
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="request">The request</param>
        /// <returns>A <see cref="GetDomainConnectedReply"/> message</returns>
        private GetDomainConnectedReply GetDomainConnected(ClientContext clientContext, GetDomainConnectedRequest request)
        {
            Log.Verbose("Was domain connected? - {0}", m_domainConnected);
            bool domainConnected = false;
            int connectTimeout = AgentSettings.DomainConnectTimeout;
            // The domain probe runs on its own thread so a caller waits at most
            // DomainConnectTimeout seconds for the reply. For example, a setting of 5 gives a join
            // limit of 5 × MSEC_PER_SEC milliseconds.
            Thread thread = new Thread(delegate()
            {
                try
                {
                    domainConnected = this.TryConnectDomain();
                }
                catch (Exception ex)
                {
                    Log.Warning("Connect domain exception: {0}", ex);
                }
            });
            thread.Start();
            // The worker thread is not aborted when the wait times out. Whatever value it has
            // written to domainConnected by then is the value reported, so a slow lookup that has
            // not finished reads as not connected.
            bool threadStatus = thread.Join(Constants.MSEC_PER_SEC * connectTimeout);
            if (!threadStatus)
            {
                Log.Warning("Connect domain thread did not finish after specified {0}-second timeout.", connectTimeout);
            }
            // We cannot 'reliably' abort a test thread (https://msdn.microsoft.com/en-us/library/95hbf2ta(v=vs.110).aspx).
            // In this case, a certain duration elapsed, but the thread is still running.
            // We can still read the data that is currently available, because the threads main task was to fetch the necessary information from AD.
            m_domainConnected = domainConnected;

            Log.Verbose("Is domain connected? - {0}", m_domainConnected);
            return new GetDomainConnectedReply {DomainConnected = m_domainConnected};
        }

        /// <summary>
        /// Retrieves the active desktop for a given session id
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="request"> sessionId</param>
        /// <returns>returns the active desktop of the given session Id in the request object</returns>
        private GetActiveDesktopReply GetActiveDesktopBySession(ClientContext clientContext, GetActiveDesktopRequest request)
        {
            try
            {
                Session session = null;
                lock (m_sessions)
                {
                    // An unknown session id returns an empty reply rather than an error.
                    if (!m_sessions.TryGetValue(request.SessionID, out session))
                    {
                        return new GetActiveDesktopReply();
                    }
                }

                if (session != null)
                {
                    // The lock on m_sessions is released before the desktop is read, so the
                    // session object is used outside that lock.
                    Desktop activeDesktop = session.GetActiveDesktop();
                    return new GetActiveDesktopReply { ActiveDesktop = activeDesktop != null ? activeDesktop.Name : null };
                }
            }
            catch (Exception e)
            {
                Log.Error("Cannot get active desktop. {0}", e);
            }
            return new GetActiveDesktopReply();
        }
        
        /// <summary>
        /// Processes a switch desktop request, should be called by the service.
        /// </summary>
        /// <remarks>
        /// This must not be run under the windows session - all code must be calling back
        /// into this class from serially ordered asynchronous threads as to not block the main
        /// workload.
        /// </remarks>
        /// <param name="clientContext"></param>
        /// <param name="request">The request</param>
        /// <returns>The <see cref="AgentMessage">reply message</see></returns>
        private AgentMessage StartSwitchDesktop(ClientContext clientContext, StartSwitchDesktopRequest request)
        {
            if (string.IsNullOrEmpty(request.DesktopName))
                throw new ArgumentException("The desktop name may not be null or empty", "request.DesktopName");

            RunAsSession runAsSession = new RunAsSession();
            try
            {
                // The message contained the user token as bytes
                runAsSession.UserToken = clientContext.AccessToken;
                // Get the calling user SID from the access token, in case RunAs from an MFAed user.
                runAsSession.CurrentUserSid = GetActualUser(clientContext.AccessToken);
                // Save the register desktop parameters
                runAsSession.StoreValues(request);
                // Add the RunAsSession
                AddRunAsSession(runAsSession, clientContext.ProcessId);
            }
            catch (Exception ex)
            {
                // Send event ETOF_EID_ELEVATE_PRIVILEGE_FAILED
                SendElevatePrivilegeFailedAudit(runAsSession, clientContext.SessionId, ex.Message); // audit RunAs role failure
                return new StartSwitchDesktopReply()
                {
                    ErrorMessage = ex.Message
                };
            }

            return new StartSwitchDesktopReply();
        }

        /// <summary>
        /// Processes a single switch desktop message
        /// </summary>
        /// <param name="clientContext"> </param>
        /// <param name="runAsSession"> The details of the run as session </param>
        private void SwitchDesktop(ClientContext clientContext, RunAsSession runAsSession)
        {
            try
            {
                Session session = GetSession(clientContext.SessionId);

                session.SwitchToDesktop(runAsSession.DesktopName);

                // The grace period key is the pair of session id and caller SID, so each user in
                // each session has its own timer.
                Tuple<int, SerializableSid> tuple = new Tuple<int, SerializableSid>(clientContext.SessionId, new SerializableSid(runAsSession.CurrentUserSid));

                // suspend mfa for run as role grace period
                if (runAsSession.AuthType.HasFlag(AuthenticationType.Mfa))
                {
                    m_gracePeriodHandlerMfaForRunAsRole.Action(tuple, NonStatefulStopwatch.Actions.StartTimer);
                    
                }

                // suspend windows authentication for run as role grace period
                if (runAsSession.AuthType.HasFlag(AuthenticationType.Windows))
                {
                    m_gracePeriodHandlerWindowsAuthForRunAsRole.Action(tuple, NonStatefulStopwatch.Actions.StartTimer);
                }

                Desktop desktop = session.GetDesktop(runAsSession.DesktopName);

                // The audit notification is sent only for desktops flagged AuditNow. The success
                // audit below is sent for every switch.
                if (desktop.AuditNow)
                {
                    Log.Verbose("Send audit notification for switch desktop '{0}' {1}", desktop.Name, desktop.DesktopGuid);
                    m_auditNotificationManager.SendNotification(session.SessionId, session.Sid.ToString(), desktop.Name,
                        desktop.DesktopGuid);
                }

                // Do the success logging
                ServerAudit.SendSwitchDesktopSuccess(m_roleProvider, 
                                                    runAsSession.CurrentUserSid, 
                                                    clientContext.SessionId, 
                                                    runAsSession.DesktopName, 
                                                    desktop.DesktopGuid, 
                                                    runAsSession.AuthType.HasFlag(AuthenticationType.Windows),
                                                    // Use the user original role as RunAs logon role.
                                                    (desktop.LogonInfo != null) ? desktop.LogonInfo.RoleReference : null, 
                                                    (desktop.LogonInfo != null) ? desktop.LogonInfo.NetworkRoleReferences : Enumerable.Empty<RoleReference>(),
                                                    runAsSession.AuthType.HasFlag(AuthenticationType.Mfa),
                                                    m_auditEventsDef);
            }
            catch (Exception ex)
            {
                Log.Verbose("Failed to switch to desktop '{0}': {1}", runAsSession.DesktopName, ex);
                // The error is logged and rethrown so the caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Answers whether or not a user is permitted to logon at a given time
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="request">the request</param>
        /// <returns>The <see cref="IsLogonPermittedReply">reply message</see></returns>
        private IsLogonPermittedReply IsLogonPermitted(ClientContext clientContext, IsLogonPermittedRequest request)
        {
            IRoleProvider roleProvider;
            if (string.IsNullOrEmpty(request.UserName))
                throw new ArgumentException("UserName in request may not be null or empty", "request.UserName");
            // Input is checked before any lock is taken, so malformed requests fail without
            // waiting on initialization.
            MemoryRoleProvider.VerifyLogonType(request.LogonType);

            if ((request.UserSid == null) || (request.UserSid.Value == null))
                throw new ArgumentNullException("request.UserSid");

            AgentState currentState;
            bool isComputerZoneless = false;
            bool initializationWaitResult = false;
            lock (m_stateMutex)
            {
                // Wait for initialization to finish - Bug #44141
                initializationWaitResult = Utilities.WaitForCondition(m_stateMutex, () => (m_currentState != AgentState.Initializing), AgentSettings.InitializationTimeout);
                currentState = m_currentState;
                roleProvider = m_roleProvider;
                // The computer is zoneless when there is no computer scp available.
                isComputerZoneless = (AgentSettings.ComputerScp == null);
            }

            SecurityIdentifier userSid = request.UserSid.Value;
            bool isPermitted;

            
            // A true wait result sends the request to the rescue check using the state captured
            // above. The checks against Rescue and Zoneless below are only reached when the wait
            // result is false.
            if (initializationWaitResult)
            {
                Log.Verbose("Falling back to rescue mode because the agent is in {0} state", currentState);
                isPermitted = IsRescueLogonPermitted(userSid, request, isComputerZoneless);
            }
            else if (currentState == AgentState.Rescue)
            {
                Log.Verbose("Agent is in rescue mode");
                isPermitted = IsRescueLogonPermitted(userSid, request, isComputerZoneless);
            }
            else if (currentState == AgentState.Zoneless)
            {
                Log.Verbose("User is permitted to logon because the Computer is not joined to a zone");
                isPermitted = true;
            }
            else
            {
                try
                {
                    // Get the user's list of sids, excluding alias sids (which must not be counted
                    // toward role assignment).
                    List<SecurityIdentifier> lookedUpSids = new List<SecurityIdentifier>();
                    if (request.GroupSids != null)
                        lookedUpSids.AddRange(request.GroupSids.Select(groupSid => groupSid.Sid.Value));

                    // We need to add the machine's AllUserSid so that role assignments to all users will apply.
                    lookedUpSids.Add(SidUtilities.GetAllUsersSid(userSid));

                    // Lookup the local user's local group sids on this server, since its membership may have been
                    // overridden by local policy to result the equivalent of administrator membership in certain scenarios. 
                    IList<string> localUserGroupNames = null;
                    // Failing to read local group membership is not fatal. The decision then rests
                    // only on the group SIDs supplied with the request and the all-users SID.
                    try
                    {
                        // This may fail due to a variety of reasons - if the user doesn't exist as a local user, or if we don't
                        // have permission to look up that local group membership due to the thread running in a different
                        // user context (e.g. D-1 AUTH RSO).
                        localUserGroupNames = NetManagement.GetLocalUserGroups(null, request.UserName);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Unable to determine local group membership for local user '{0}': {1}", request.UserName, e);
                    }

                    if (localUserGroupNames != null)
                    {
                        foreach (string localUserGroupName in localUserGroupNames)
                        {
                            try
                            {
                                Log.Verbose("Adding local group '{0}' to membership of local user '{1}'", localUserGroupName, request.UserName);
                                string localUserGroupSid = Account.LookupAccountName(null, localUserGroupName);
                                // A local group whose name does not resolve is skipped, so one
                                // stale group name cannot block the whole logon check.
                                if (String.IsNullOrEmpty(localUserGroupSid))
                                {
                                    Log.Verbose("Unable to find SID for local group '{0}'", localUserGroupName);
                                    continue;
                                }
                                lookedUpSids.Add(new SecurityIdentifier(localUserGroupSid));
                            }
                            catch (Exception e)
                            {
                                Log.Verbose("Unable to find SID for local group '{0}': {1}", localUserGroupName, e);
                            }
                        }
                    }

                    // Determine if the user has been assigned any roles permitting logon of the given type.
                    RoleReference logonRoleRef;
                    bool isRoleDataRefreshNeeded;
                    // use overloaded method to avoid changing sessionId.
                    isPermitted = roleProvider.IsLogonPermitted(null, /* Logon time is in the future. */
                                                                userSid, lookedUpSids, 
                                                                request.LogonType, 
                                                                ServerAudit.IsAuditingAvailable(),
                                                                out logonRoleRef, out isRoleDataRefreshNeeded);
                    // The cache refresh for this user is queued only when the agent is Connected
                    // and the logon is permitted. Denied logons never trigger a refresh.
                    if (isPermitted)
                    {
                        // We don't short circut here for performance because our refresh is quite expensive (as in 2 AD calls, 2 AD batch searches, 1 per session member)
                        Log.Verbose("User is assigned to role '{0}' which permits logon", logonRoleRef);

                        if (currentState == AgentState.Connected)
                        {
                            // Refresh the cache so the next logon occurs quickly
                            ThreadPool.QueueUserWorkItem(
                                state =>
                                {
                                    try
                                    {
                                        // The refresh uses CacheRefreshAge rather than
                                        // TimeSpan.Zero, so entries younger than that age are not
                                        // fetched again.
                                        roleProvider.RefreshCache(new[] { userSid }, AgentSettings.CacheRefreshAge);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Verbose("Problem caching authorization info for {0}: {1}", userSid, ex);
                                    }
                                });
                        }
                    }
                    else
                    {
                        // if agent auditing is not available (network failure etc) and rescue is active, permit rescue users to logon
                        bool isAuditingBroken = !ServerAudit.IsAuditingAvailable() && ServerAudit.IsAuditingConfigured();
                        Log.Verbose("Get whether auditing is broken: {0}", isAuditingBroken);

                        // whenever we have authz data for the user, we can do accounting/auditing and RSO
                        if (isAuditingBroken && IsRescueLogonPermitted(userSid, request, isComputerZoneless))
                        {
                            Log.Verbose("Rescue user is permitted to logon because auditing is broken");
                            isPermitted = true;
                        }
                        else
                        {
                            // User cannot logon because not assigned to any role permitting logon, or matching role is disabled.

                            Log.Verbose("User is not assigned to a role which permits {0} logon at this time", request.LogonType);
                            // A logon failure is audited only on this denial path. A later rescue
                            // denial sends its own failure event from IsRescueLogonPermitted.
                            ServerAudit.SendLogonFailure(m_roleProvider, userSid, request.UserName, request.LogonType, Resources.LogonNotPermittedNotInRole, false, m_auditEventsDef);
                        }
                    }
                }
                catch (DisconnectedException ex)
                {
                    Log.Verbose("Detected disconnected mode at logon time: {0}", ex);
                    Disconnect();

                    Log.Verbose("User is permitted to logon because the computer is disconnected to the AD domain");
                    isPermitted = true;

                }
                catch (Exception ex)
                {
                    Log.Verbose("Detected error on logon, check if it is a disconnected error: {0}", ex);
                    // Errors that are not recognised as disconnects are rethrown, so the caller
                    // gets no permit or deny reply for them.
                    if (ExceptionHandler.IsDisconnectedException(ex))
                    {
                        Log.Verbose("Detected disconnected exception at logon time: {0}", ex);
                        Disconnect();
                        Log.Verbose("User is permitted to logon because the computer is disconnected to the AD domain");
                        isPermitted = true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            IsLogonPermittedReply reply = new IsLogonPermittedReply()
            {
                IsPermitted = isPermitted
            };
            return reply;
        }

        /// <summary>
        /// Answers whether or not the user is permitted to logon as a rescue user.
        /// </summary>
        /// <param name="sid"> user sid </param>
        /// <param name="request"> The request </param>
        /// <param name="zonelessMode"> true if the local computer is in zoneless mode</param>
        /// <returns> true if the rescue logon is permitted, false otherwise </returns>
        private bool IsRescueLogonPermitted(SecurityIdentifier sid, IsLogonPermittedRequest request, bool zonelessMode)
        {
            Log.Verbose("Checking rescue user login '{0}', zonelessMode={1}", request.UserName, zonelessMode);
            bool isPermitted;
            
            // Zoneless computers use the zoneless rescue list and joined computers use the regular
            // one. The two lists never mix.
            IEnumerable<string> sids = zonelessMode
                ? AgentSettings.ZonelessRescueUserSids
                : AgentSettings.RescueUserSids;
            // The list is copied so the checks below work on a fixed snapshot of the setting.
            List<string> permittedSids = (sids != null)
                ? new List<string>(sids)
                : null;

            // A null rescue list and an empty rescue list are handled the same way, by falling
            // back to administrators.
            if (permittedSids == null || permittedSids.Count == 0)
            {
                // When local administrator rescue is disabled and no rescue users are configured,
                // every rescue logon is denied.
                if (AgentSettings.DisableLocalAdminRescue)
                {
                    Log.Verbose("No explicit rescue users have been set.  Local Administrators are also disabled for rescue logon.");

                    isPermitted = false;
                    ServerAudit.SendLogonFailure(m_roleProvider, sid, request.UserName, request.LogonType,Resources.LogonNotPermittedLocalAdminRescueDisabled, false, m_auditEventsDef);
                }
                else
                {
                    Log.Verbose("No explicit rescue users have been set.  Only Administrators are permitted logon");

                    // Only the machine's own default administrator account passes here directly.
                    if (!sid.IsWellKnown(WellKnownSidType.AccountAdministratorSid))
                    {
                        Log.Verbose("User {0} is not the default administrator account", request.UserName);
                        isPermitted = false;
                    }
                    else
                    {
                        Log.Verbose("User {0} is permitted because the user is the default administrator account", request.UserName);
                        isPermitted = true;
                    }
                    if (!isPermitted)
                    {
                        // Other users pass only if their own SID or one of the request's group
                        // SIDs is a direct member of the local Administrators group.
                        List<SecurityIdentifier> sids2 = new List<SecurityIdentifier>();
                        sids2.Add(sid);
                        if (request.GroupSids != null)
                            sids2.AddRange(request.GroupSids.Select(p => p.Sid.Value));

                        // if the request.UserName is not the default administrator account, and has
                        // additional group SIDs, check the intersection of these group SIDs with the first group's SID (i.e. the primary group's SID).
                        // the intersection process represented in the code section below is used to 
                        // filter out work group accounts instead of the domain accounts which 
                        // has passed the check at the end of Kerberos exchange.
                        // See .Net code ReferencedAccount::Resolve() to fetch user name from SID
                        
                        SecurityIdentifier administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);    // Administrators

                        // The Administrators group is looked up by name from its well-known SID.
                        // If the name cannot be resolved, nobody but the default administrator is
                        // permitted.
                        string sidStr = NameFormats.GetAccountName(administratorsSid);
                        if (!string.IsNullOrEmpty(sidStr))
                        {
                            SamName samName = new SamName(sidStr);
                            var grouplist = NetManagement.InternalGetLocalGroupMembers(null, samName.User);
                            foreach (SecurityIdentifier sid2 in sids2)
                            {
                                if (grouplist.ContainsKey(sid2))
                                {

                                    Log.Verbose("User {0} is permitted because the user is a member of the administrators group", request.UserName);
                                    isPermitted = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Log.Error("Built-in Administrators group not found");
                        }


                    }
                    // A failure is audited only when neither the administrator account check nor
                    // the group check succeeded.
                    if (!isPermitted)
                    {
                        ServerAudit.SendLogonFailure(m_roleProvider, sid, request.UserName, request.LogonType, Resources.LogonNotPermittedNotAdmin, false, m_auditEventsDef);
                    }
                }
            }
            else
            {
                isPermitted = false;
                List<SecurityIdentifier> sids2 = new List<SecurityIdentifier>();
                sids2.Add(sid);
                if (request.GroupSids != null)
                    sids2.AddRange(request.GroupSids.Select(p => p.Sid.Value));
                // The all-users SID is included, so a rescue list entry for it admits every user.
                sids2.Add(SidUtilities.GetAllUsersSid(sid));
                foreach (SecurityIdentifier userOrGroup in sids2)
                {
                    // SID strings are compared ordinally and without regard to case. The first
                    // match ends the search.
                    if (permittedSids.Any(sid1 => string.Equals(sid1, userOrGroup.Value, StringComparison.OrdinalIgnoreCase)))
                    {
                        Log.Verbose("User {0} is a permitted rescue user", request.UserName);

                        isPermitted = true;
                        break;
                    }
                }
                if (!isPermitted)
                {
                    Log.Verbose("User {0} is not a permitted rescue user", request.UserName);
                    ServerAudit.SendLogonFailure(m_roleProvider, sid, request.UserName, request.LogonType, Resources.LogonNotPermittedNotRescue, false, m_auditEventsDef);
                }
            }
            
            return isPermitted;
        }
    }
}
