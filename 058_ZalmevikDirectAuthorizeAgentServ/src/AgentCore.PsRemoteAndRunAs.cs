/*
 * Holds the agent's request handlers for PowerShell remote access checks, logon information
 * lookups and "run as role" privilege elevation. Each handler takes the caller's ClientContext and
 * a request object and returns a reply object; most decisions go through the shared role provider
 * and the agent state, both guarded by m_stateMutex. Run-as sessions are kept in m_runAsSession,
 * one per client process id, and are written by GetRolesForApplicationEx and
 * StartPrivilegeElevation. They are disposed when replaced, when removed, or when the cleanup
 * timer finds them older than the configured age. FindRoles resolves a requested role name against
 * the roles the provider reports.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Session.Common;
using Zalmevik.DirectAuthorize.Common;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using Zalmevik.DirectAudit.AuditTrail.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public partial class AgentCore : IDisposable, IAgentState
    {
        #region IsPsRemotePermitted Handler

        /// <summary>
        /// Decides whether a user may open a PowerShell remote session. It fills Reason only when
        /// access is denied and Role only when access is granted; otherwise both stay empty
        /// strings. Disconnected-from-domain errors become a denial, and any other error from the
        /// role check propagates to the caller.
        /// </summary>
        IsPsRemotePermittedReply IsPsRemotePermitted(ClientContext clientContext, IsPsRemotePermittedRequest request)
        {
            // Both the user name and the SID are required: the name drives the local group lookup
            // and the SID drives the role check.
            if (string.IsNullOrEmpty(request.UserName)) throw new ArgumentException("UserName in request may not be null or empty", "request.UserName");
            if ((request.UserSid == null) || (request.UserSid.Value == null)) throw new ArgumentNullException("request.UserSid");

            AgentState state;
            IRoleProvider roleProvider;
            bool computerScpIsNull = false;
            bool timedOut = false;
            // The state, role provider and settings are read under m_stateMutex so the later
            // decision works from one consistent snapshot. The role check itself runs outside the
            // lock.
            lock (m_stateMutex)
            {
                // The caller waits, up to InitializationTimeout, for the agent to leave the
                // Initializing state. The returned flag is kept as timedOut and leads to a denial
                // below.
                timedOut = Utilities.WaitForCondition(m_stateMutex, () => m_currentState != AgentState.Initializing,
                    AgentSettings.InitializationTimeout);
                state = m_currentState;
                roleProvider = m_roleProvider;
                computerScpIsNull = AgentSettings.ComputerScp == null;
            }

            SecurityIdentifier userSid = request.UserSid.Value;

            bool allowed;
            string role = String.Empty;
            string reason = String.Empty;
            // Decision order: a timeout denies, Rescue denies, NotJoinedToDomainOrZone allows
            // everyone, and every other state asks the role provider.
            if (timedOut)
            {
                Log.Verbose("Agent initializing timed out, falling back to rescue mode because the agent is in {0} state", state);
                reason = "Agent initializing timed out, falling back to rescue mode and no PowerShell remote access is allowed.";
                allowed = false;
            }
            else if (state == AgentState.Rescue)
            {
                Log.Verbose("No PowerShell remote access is allowed in rescue mode.");
                reason = "No PowerShell remote access is allowed in rescue mode.";
                allowed = false;
            }
            else if (state == AgentState.NotJoinedToDomainOrZone)
            {
                Log.Verbose("User is permitted to do ps remote access because the Computer is not joined to a zone");
                allowed = true;
            }
            else
            {
                try
                {
                    // Builds the full membership list passed to the role check. It holds the group
                    // SIDs supplied in the request, the all-users SID derived from the user SID,
                    // and the SIDs of the user's local groups on this computer.
                    List<SecurityIdentifier> sids = new List<SecurityIdentifier>();

                    if (request.GroupSids != null)
                        sids.AddRange(request.GroupSids.Select(groupSid => groupSid.Sid.Value));

                    sids.Add(SidUtilities.GetAllUsersSid(userSid));

                    IList<string> localGroups = null;
                    // A failure to enumerate local groups is only logged; the check then continues
                    // with the request's groups and the all-users SID alone.
                    try
                    {
                        localGroups = NetManagement.GetLocalUserGroups(null, request.UserName);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Unable to determine local group membership for local user '{0}': {1}", request.UserName, e);
                    }

                    if (localGroups != null)
                    {
                        foreach (string group in localGroups)
                        {
                            // Each local group is resolved by name. A group whose SID is empty or
                            // whose lookup throws is skipped, so one bad group does not block the
                            // whole check.
                            try
                            {
                                Log.Verbose("Adding local group '{0}' to membership of local user '{1}'", group, request.UserName);
                                string sid = Account.LookupAccountName(null, group);
                                if (string.IsNullOrEmpty(sid))
                                {
                                    Log.Verbose("Unable to find SID for local group '{0}'", group);
                                    continue;
                                }
                                sids.Add(new SecurityIdentifier(sid));
                            }
                            catch (Exception e)
                            {
                                Log.Verbose("Unable to find SID for local group '{0}': {1}", group, e);
                            }
                        }
                    }

                    RoleReference roleReference;
                    bool isLocalUser;
                    // Asks the role provider for a RemotePsSession logon decision and passes
                    // whether auditing is currently available. On success, roleReference names the
                    // role that granted access.
                    allowed = roleProvider.IsLogonPermitted(null, userSid, sids, LogonType.RemotePsSession, ServerAudit.IsAuditingAvailable(), out roleReference, out isLocalUser);
                    if (allowed)
                    {
                        Log.Verbose("User is assigned to role '{0}' which permits ps remote access", roleReference);
                        role = roleReference.ToShortString();

                        // If the agent is connected try and cache the roles for later use.
                        if (state == AgentState.Connected)
                        {
                            ThreadPool.QueueUserWorkItem(
                                workItemState =>
                                {
                                    try
                                    {
                                        roleProvider.RefreshCache(new SecurityIdentifier[] { userSid },
                                                                  AgentSettings.CacheRefreshAge);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Verbose("Problem caching authorization info for {0}: {1}", userSid, e);
                                    }
                                });
                        }
                    }
                    else
                    {
                        reason = "User is not authorized for PowerShell remote access.";
                        
                        // When auditing is configured but not available, no remote access is allowed.
                        bool isAuditingIsBroken = !ServerAudit.IsAuditingAvailable() && ServerAudit.IsAuditingConfigured();
                        Log.Verbose("Get whether auditing is broken: {0}", isAuditingIsBroken);
                        if (isAuditingIsBroken)
                        {
                            Log.Verbose("No PowerShell remote access is allowed in rescue mode.");
                            reason = "No PowerShell remote access is allowed in rescue mode.";
                            allowed = false;
                        }
                    }
                }
                catch (DisconnectedException de)
                {
                    Log.Verbose("Detected disconnected mode at ps remote access: {0}", de);
                    // Disconnect() switches the agent out of connected mode before the denial is
                    // returned, so later requests see the changed state.
                    Disconnect();
                    Log.Verbose("PowerShell remote access is not permitted because the computer is disconnected to the AD domain");
                    reason = "This machine is disconnected from the AD domain.";
                    allowed = false;
                }
                catch (Exception exp)
                {
                    Log.Verbose("Detected error on ps remote access, check if it is a disconnected error: {0}", exp);
                    // Other exceptions are checked for a wrapped disconnection. Only those are
                    // turned into a denial; everything else is rethrown to the caller.
                    if (ExceptionHandler.IsDisconnectedException(exp))
                    {
                        Log.Verbose("Detected disconnected exception at ps remote: {0}", exp);
                        Disconnect();
                        Log.Verbose("PowerShell remote access is not permitted because the computer is disconnected to the AD domain");
                        reason = "This machine is disconnected from the AD domain.";
                        allowed = false;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            IsPsRemotePermittedReply reply = new IsPsRemotePermittedReply()
            {
                IsPermitted = allowed,
                Role = role,
                Reason = reason
            };
            return reply;
        }

        #endregion

        #region PsRemoteSessionChanged Handler

        /// <summary>
        /// Records or forgets a PowerShell remote session, keyed by the client process id and the
        /// session id in the request. Failures are logged and swallowed, and an empty reply is
        /// always returned, so the client never sees an error.
        /// </summary>
        PsRemoteSessionChangedReply PsRemoteSessionChanged(ClientContext clientContext, PsRemoteSessionChangedRequest request)
        {
            try
            {
                if (request.IsCreated)
                {
                    m_psSessionManager.Add(clientContext.ProcessId, request.Id, request.UserName, request.AuthType, request.HttpUrl);
                }
                else
                {
                    m_psSessionManager.Remove(clientContext.ProcessId, request.Id);
                }
            }
            catch(Exception e)
            {
                Log.Error("Cannot change the powershell session information. Reason {0}", e);
            }
            return new PsRemoteSessionChangedReply();
        }

        #endregion

        #region GetLogonInfo Handler

        /// <summary>
        /// Looks up a logon by its DzLogonId and reports its base logon id, GUID, local role,
        /// network roles and elevated account. When the logon is not found, Found is false, the ids
        /// are empty and the role lists and account are null.
        /// </summary>
        GetLogonInfoReply GetLogonInfo(ClientContext clientContext, GetLogonInfoRequest request)
        {
            LogonInfo logonInfo;
            bool found;
            Luid logonId = Luid.Empty;
            Guid logonGuid = Guid.Empty;
            string roleReference = null;
            List<string> networkRoleReferences = null, networkRoleShortReferences = null;
            SerializableSid reEuid = null;

            if (TryGetLogonInfo(request.DzLogonId, out logonInfo))
            {
                found = true;
                logonId = logonInfo.BaseLogonId;
                logonGuid = logonInfo.LogonGuid;

                networkRoleReferences = new List<string>();
                networkRoleShortReferences = new List<string>();
                // The elevated account is reported as a SID. A self account maps to the base user
                // SID and a service account to its own SID. Any other account type throws
                // ArgumentException instead of returning a partial reply.
                if (logonInfo.ElevatedAccount is ElevatedSelfAccount)
                {
                    reEuid = new SerializableSid(logonInfo.BaseUserSid);
                }
                else if (logonInfo.ElevatedAccount is ElevatedServiceAccount)
                {
                    reEuid = new SerializableSid((SecurityIdentifier) ((ElevatedServiceAccount) logonInfo.ElevatedAccount).Sid);
                }
                else
                {
                    throw new ArgumentException(SafeFormat.Format("Don't know about type {0}", logonInfo.ElevatedAccount.GetType()));
                }

                if (logonInfo.RoleReference != null) roleReference = logonInfo.RoleReference.ToString();

                // Network roles are sent in two forms: the full string in NetworkRoles and the
                // short string in NetworkRolesV1. Both lists stay empty, not null, when the logon
                // has no network roles.
                if (logonInfo.NetworkRoleReferences != null)
                {
                    foreach (RoleReference rr in logonInfo.NetworkRoleReferences)
                        networkRoleReferences.Add(rr.ToString());
                }

                if (logonInfo.NetworkRoleReferences != null)
                {
                    foreach (RoleReference rr in logonInfo.NetworkRoleReferences)
                        networkRoleShortReferences.Add(rr.ToShortString());
                }
            }
            else
            {
                found = false;
            }

            GetLogonInfoReply reply = new GetLogonInfoReply()
            {
                Found = found,
                BaseLogonId = logonId,
                LocalRole = roleReference,
                NetworkRoles = networkRoleReferences,
                NetworkRolesV1 = networkRoleShortReferences,
                ElevatedAccount = reEuid,
                LogonGuid = logonGuid
            };

            return reply;
        }

        #endregion

        #region Find Role

        // This function is used to find the possible roles, the following cases 
        // 1. When only Role name is specified
        // 2. Role and Zone name is specified
        // 3. Role and ZoneID is specified. 
        // The function handles the problem when the Zone DN and Zone Name are the same ie in the case of C2P restricted role support

        List<RoleReference> FindRoles(RoleReference targetReference, List<Role> roleList)
        {
            // The result is empty when nothing matches. A match on both name and ZoneDn always
            // yields exactly one entry; a name-plus-zone-name match can yield several.
            List<RoleReference> retRoleLst = new List<RoleReference>();
            // RoleReference Match can return only a single role the following cases 
            // 1. Role with the matching name which also has a zone equal to its zone-id 
            // 2. Role with the matching name which has a null zone name, only if no other role meets case 1
            // Basically in the case of C2P since the tenant root zone is not present in the AD, thus we set the zone name whose value will be same as zone-id
            Zalmevik.DirectAuthorize.Agent.Common.Role findRole = roleList.FirstOrDefault(r => (String.Equals(r.Name, targetReference.RoleName, StringComparison.OrdinalIgnoreCase)
                                                                                                    && String.Equals(r.ZoneDn, targetReference.ZoneDn, StringComparison.OrdinalIgnoreCase)));
            // An exact match on role name and zone DN, ignoring case, ends the search with that
            // single role, and the zone-name search below is not tried.
            if (findRole != null)
            {
                retRoleLst.Add(new RoleReference() { RoleName = findRole.Name, ZoneDn = findRole.ZoneDn });
            }
            else
            {
                // if this Computer is C2P, we keep the ZoneName in the admin role as ZoneDN, during policy download
                // As a result we wont find a role with ZoneName == ZoneDN. To keep this consistent, in this use-case
                // we will keep the ZoneName of all zones as ZoneDN when reading roles from the policy. Further more 
                // Remove the following aspects of the if condition and what happens is both RoleReference zone name and Zone DN
                // match the zone name of the listed role, Role.Zone.Dn == RoleReference.Zone.Dn.
                // Similarly we cannot check if Role.Zone.Name == RoleReference.Zone.Name, since Role.Zone.Name = Role.Zone.Dn. 
                // We have to differentiate between business cases during creation of roleList
                // In a case where Computer is not c2p,  we keep Role.Zone.Name = Role.Zone.Dn only if Role.Zone.Name is null or empty
                bool bIsNamesMatch = String.Equals(targetReference.ZoneName, targetReference.ZoneDn, StringComparison.OrdinalIgnoreCase);
                // This flag is true if any role in the list has a zone name equal to its zone DN.
                // It looks at the whole list, not only roles with the requested name.
                bool bIsNameNull = roleList.Any(r => (String.Equals(r.ZoneName, r.ZoneDn, StringComparison.OrdinalIgnoreCase)));
                // This condition is false if and only if one of the following is true
                // Either we have zone.name == zone.dn and targetreference.zonename is non null and zone dn
                // Or we have zone.name = zone.dn and targetreference.zonename is null or empty string
                // This condition is true if targetreference.zonename is non null or empty string and does match zone dn
                if (bIsNamesMatch != bIsNameNull)
                {
                    // All roles with the requested name and zone name, ignoring case, are
                    // collected. The Contains check drops repeats only as far as RoleReference
                    // equality recognises them.
                    List<Role> matchingRoles = roleList.FindAll(r => (String.Equals(r.Name, targetReference.RoleName, StringComparison.OrdinalIgnoreCase)
                                                                                && String.Equals(r.ZoneName, targetReference.ZoneName, StringComparison.OrdinalIgnoreCase)));
                    foreach (Role retRef in matchingRoles)
                    {
                        RoleReference roleRef = new RoleReference() { RoleName = retRef.Name, ZoneDn = retRef.ZoneDn };
                        if (!retRoleLst.Contains(roleRef))
                        {
                            retRoleLst.Add(roleRef);
                        }
                    }
                }
            }

            return retRoleLst;
        }
        #endregion


        #region GenerateRunAsRoleErrorMessage

        /// <summary>
        /// Builds the multi-line explanation shown when a run-as role cannot be used. Its lines
        /// are: the role is not assigned, the wrong application was given, an optional role-type
        /// line, the role is inactive, and a final line added only when auditing is currently
        /// unavailable.
        /// </summary>
        string GenerateRunAsRoleErrorMessage(string roleReference, string roleTypeMessage)
        {
            StringBuilder _error = new StringBuilder();
            _error.AppendLine(SafeFormat.Format(Properties.Resources.ReasonNotAssignedRole, roleReference));
            _error.AppendLine(Properties.Resources.ReasonWrongApplicationSpecified);
            if (!string.IsNullOrEmpty(roleTypeMessage))
            {
                _error.AppendLine(roleTypeMessage);
            }
            _error.AppendLine(Properties.Resources.ReasonInactiveRole);
            if (!ServerAudit.IsAuditingAvailable())
            {
                _error.AppendLine(Properties.Resources.ReasonAuditUnavailable);
            }
            return _error.ToString();
        }
        #endregion

        #region RunAsSession handling

        /// <summary>
        /// Keeps at most one run-as session per client process. A session already stored for the
        /// same process id is disposed and replaced while the lock is held.
        /// </summary>
        void AddRunAsSession(RunAsSession session, int processId)
        {
            lock (m_runAsSession)
            {
                RunAsSession oldSession = null;
                if (m_runAsSession.TryGetValue(processId, out oldSession))
                {
                    oldSession.Dispose();
                }
                m_runAsSession[processId] = session;
            }
        }

        /// <summary>
        /// Removes and disposes the session for a process id. It returns true only if a session was
        /// stored for that id.
        /// </summary>
        bool RemoveRunAsSession(int processsId)
        {
            RunAsSession session = null;
            lock (m_runAsSession)
            {
                if (m_runAsSession.TryGetValue(processsId, out session))
                {
                    m_runAsSession.Remove(processsId);
                }

            }
            // Delete the runAsSession outside the lock in case the destructor
            // needs to do something that requires the lock to be free.
            if (session != null)
                session.Dispose();

            return session != null;
        }

        /// <summary>
        /// Timer callback that disposes every session returned by Clean for being older than
        /// CleanRunAsSessionAge. Errors are logged so the callback never throws.
        /// </summary>
        private void CleanRunAsSession(Object state)
        {
            try
            {
                lock (m_runAsSession)
                {
                    List<RunAsSession> clean = m_runAsSession.Clean(AgentSettings.CleanRunAsSessionAge);
                    foreach (RunAsSession session in clean)
                    {
                        session.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Problem cleaning run as session: {0}", e);
            }
            finally
            {
                try
                {
                    // The timer is re-armed as a one-shot with an infinite period, inside finally.
                    // The next cleanup therefore starts CleanRunAsSessionInterval after this one
                    // ends, even if cleaning failed, and two runs never overlap.
                    m_cleanRunAsSessionTimer.Change(AgentSettings.CleanRunAsSessionInterval, Utilities.TimeSpanInfinite);
                }
                catch (Exception e)
                {
                    Log.Error("Unable to set clean run as session timer: {0}", e);
                }
            }
        }
        #endregion

        #region GetRolesForApplicationEx Handler

        /// <summary>
        /// Resolves the roles a user asked to run an application under and stores them as an
        /// Application run-as session for the calling process. A role that cannot be found is
        /// audited and reported through RoleNotFoundMessage rather than an exception. Invalid
        /// arguments, an unknown desktop and a computer not joined to a zone all throw.
        /// </summary>
        GetRolesForApplicationExReply GetRolesForApplicationEx(ClientContext clientContext, GetRolesForApplicationExRequest request)
        {
            if (string.IsNullOrEmpty(request.Application)) throw new ArgumentException("The application may not be null or empty", "request.Application");
            if (string.IsNullOrEmpty(request.DesktopName)) throw new ArgumentException("The desktop name may not be null or empty", "request.DesktopName");
            IEnumerable<string> networkRoleArguments = request.NetworkRoleArguments ?? Enumerable.Empty<string>();
            // At least one of the combined role argument, the local role argument or a network
            // role argument must be present; a null network list counts as empty.
            if (string.IsNullOrEmpty(request.RoleArgument) && string.IsNullOrEmpty(request.LocalRoleArgument) && !networkRoleArguments.Any())
            {
                throw new ArgumentException("The role may not be null or empty", "request.RoleArguments");
            }

            Desktop desktop = GetDesktop(clientContext.SessionId, request.DesktopName);
            if (desktop == null)
                throw new ArgumentException(SafeFormat.Format("Unknown desktop '{0}'", request.DesktopName), "request.DesktopName");

            // The user is taken from the caller's access token, not from anything in the request.
            SecurityIdentifier userSid = GetActualUser(clientContext.AccessToken);

            string application = request.Application;
            // The arguments are appended only to the audited application string, and only when
            // HideAnalyticsCmdArguments is off. The role lookup below still receives the
            // application and arguments separately.
            if(!AgentSettings.HideAnalyticsCmdArguments && !string.IsNullOrEmpty(request.Arguments))
            {
                application += " " + request.Arguments;
            }

            IRoleProvider roleProvider;
            try
            {
                roleProvider = GetRoleProvider();
            }
            catch (NotJoinedException)
            {
                // A computer that is not joined to a zone is audited as a run-as failure with no
                // roles, and the NotJoinedException is then rethrown to the caller.
                ServerAudit.SendRunAsRoleFailure(m_roleProvider, userSid, clientContext.SessionId, application, Properties.Resources.ErrorAttemptRunAsRoleNotJoinedToZone, null, Enumerable.Empty<RoleReference>(), desktop.DesktopGuid, desktop.Name, false, false, m_auditEventsDef);
                throw;
            }

            IEnumerable<RoleDefinition> localRoles;
            IEnumerable<RoleDefinition> networkRoles;
            // The provider splits the user's roles for this application into local and network
            // roles. Both are converted to Role lists so that FindRoles can match names and zones.
            roleProvider.GetApplicationRoles(userSid, request.Application, request.Arguments, ServerAudit.IsAuditingAvailable(), out localRoles, out networkRoles);
            List<Role> localroleLst = CreateRoleList(localRoles);
            List<Role> networkroleLst = CreateRoleList(networkRoles);
            List<RoleReference> localRoleReferences = new List<RoleReference>();
            List<RoleReference> networkRoleReferences = new List<RoleReference>();
            // A combined role argument is searched in both lists and fails only if neither list
            // has it. Example: a role found only in the network list gives an empty local list and
            // one network reference, and the request succeeds.
            if (!String.IsNullOrEmpty(request.RoleArgument))
            {
                RoleReference roleRef = new RoleReference(request.RoleArgument);
                // Find the role reference in both local & network role
                localRoleReferences = FindRoles(roleRef, localroleLst);
                networkRoleReferences = FindRoles(roleRef, networkroleLst);
                if (localRoleReferences.Count == 0 && networkRoleReferences.Count == 0)
                {
                    // The audit record uses the short form of the role while the reply message
                    // uses the full form; both use the same resource text.
                    ServerAudit.SendRunAsRoleFailure(m_roleProvider, userSid, clientContext.SessionId, application, 
                        SafeFormat.Format(Properties.Resources.ErrorRunAsRoleNotFound, SafeFormat.Format(GenerateRunAsRoleErrorMessage(roleRef.ToShortString(), string.Empty))), roleRef, new[] { roleRef }, desktop.DesktopGuid, desktop.Name, false, false, m_auditEventsDef);
                    return new GetRolesForApplicationExReply()
                    {
                        RoleNotFoundMessage = SafeFormat.Format(Properties.Resources.ErrorRunAsRoleNotFound, SafeFormat.Format(GenerateRunAsRoleErrorMessage(roleRef.ToString(), string.Empty)))
                    };
                }
            }
            else
            {
                // With separate arguments, the local role is checked first. Each network role is
                // then checked in request order, and the first one not found ends the request
                // before any session is stored.
                RoleReference localRoleRef = string.IsNullOrEmpty(request.LocalRoleArgument) ? null : new RoleReference(request.LocalRoleArgument);
                if(localRoleRef != null)
                {
                    localRoleReferences = FindRoles(localRoleRef, localroleLst);
                    if (localRoleReferences.Count == 0)
                    {
                        ServerAudit.SendRunAsRoleFailure(m_roleProvider, userSid, clientContext.SessionId, application, 
                            SafeFormat.Format(Properties.Resources.ErrorRunAsRoleNotFound, SafeFormat.Format(GenerateRunAsRoleErrorMessage(localRoleRef.ToShortString(), Properties.Resources.ReasonNotLocalRole))), localRoleRef, Enumerable.Empty<RoleReference>(), desktop.DesktopGuid, desktop.Name, false, false, m_auditEventsDef);
                        return new GetRolesForApplicationExReply()
                        {
                            RoleNotFoundMessage = SafeFormat.Format(Properties.Resources.ErrorRunAsRoleNotFound, SafeFormat.Format(GenerateRunAsRoleErrorMessage(localRoleRef.ToString(), Properties.Resources.ReasonNotLocalRole)))
                        };
                    }
                }

                if(request.NetworkRoleArguments != null)
                {
                    foreach (string roleArgument in request.NetworkRoleArguments)
                    {
                        RoleReference networkRoleRef = new RoleReference(roleArgument);
                        List<RoleReference> networkRoles2 = FindRoles(networkRoleRef,networkroleLst);
                        if (networkRoles2.Count == 0)
                        {
                            ServerAudit.SendRunAsRoleFailure(m_roleProvider, userSid, clientContext.SessionId, application, 
                                SafeFormat.Format(Properties.Resources.ErrorRunAsRoleNotFound, SafeFormat.Format(GenerateRunAsRoleErrorMessage(networkRoleRef.ToShortString(), Properties.Resources.ReasonNotNetworkRole))), localRoleRef, request.NetworkRoleArguments.Select(a => new RoleReference(a)), desktop.DesktopGuid, desktop.Name, false, false, m_auditEventsDef);
                            return new GetRolesForApplicationExReply()
                            {
                                RoleNotFoundMessage = SafeFormat.Format(Properties.Resources.ErrorRunAsRoleNotFound, SafeFormat.Format(GenerateRunAsRoleErrorMessage(networkRoleRef.ToString(), Properties.Resources.ReasonNotNetworkRole)))
                            };
                        }

                        networkRoleReferences.AddRange(networkRoles2);
                    }
                }
            }

            // The session keeps the caller's own token. Adding it replaces, and disposes, any
            // earlier run-as session of the same process.
            RunAsSession session = new RunAsSession()
            {
                UserToken = clientContext.AccessToken,
                SessionType = RunAsSession.Type.Application,
                LocalRoles = localRoleReferences,
                NetworkRoles = networkRoleReferences,
            };

            AddRunAsSession(session, clientContext.ProcessId);

            return new GetRolesForApplicationExReply(){
                RoleReferences = localRoleReferences, 
                NetworkRoleReferences = networkRoleReferences,
                IsLocalUser = session.IsLocalUser,
            };
        }
        #endregion


        #region StartPrivilegeElevation Handler

        /// <summary>
        /// Starts an elevation, either for the caller or for an alternate user whose encrypted
        /// credentials come in the request. It registers a run-as session for the calling process
        /// and returns the local and network roles available for the requested application or
        /// desktop. Errors are returned in the reply as an ErrorType and message rather than
        /// thrown.
        /// </summary>
        StartPrivilegeElevationReply StartPrivilegeElevation(ClientContext clientContext, StartPrivilegeElevationRequest request)
        {
            StartPrivilegeElevationReply reply = null;

            RunAsSession session = new RunAsSession();
            if (request.AlternateUser != null)
            {
                try
                {
                    // ExportParameters(true) includes the private key, which DecryptAuthPackage
                    // needs to open the credentials encrypted for this agent.
                    RSAParameters rsaParam = g_provider.ExportParameters(true);
                    using (AuthenticationPackage authPkg = AuthenticationPackage.DecryptAuthPackage(request.AlternateUser, rsaParam))
                    {
                        int status;
                        // Authenticate reports failure through a nonzero status. That status is
                        // passed back as text with the LogonFailed error type, and no session is
                        // registered.
                        using (WindowsIdentity clientIdentity = this.Authenticate(authPkg, null, (uint)clientContext.SessionId, clientContext.ThreadId, out status))
                        {
                            // If the status isn't 0 return the status to the client
                            if (status != 0)
                            {
                                return new StartPrivilegeElevationReply()
                                {
                                    ErrorType = StartPrivilegeElevationReply.ErrorTypeEnum.LogonFailed,
                                    ErrorMessage = status.ToString()
                                };
                            }

                            // Cache the user's token info
                            if (clientIdentity != null)
                            {
                                using (AccessToken token = new AccessToken(clientIdentity))
                                {
                                    session.UserToken = token;
                                    // The grace-period key is the caller's session id plus the SID
                                    // of the authenticated alternate user. If CheckAndAction
                                    // returns false, the timer for that key is started.
                                    var currentUserKey = new Tuple<int, SerializableSid>(clientContext.SessionId, new SerializableSid(this.GetActualUser(session.UserToken)));
                                    if (!this.m_gracePeriodHandlerWindowsAuthForRunAsRole.CheckAndAction(currentUserKey, NonStatefulStopwatch.Actions.RestartTimerIfRunning, NonStatefulStopwatch.Actions.StopTimer))
                                    {
                                        this.m_gracePeriodHandlerWindowsAuthForRunAsRole.Action(currentUserKey, NonStatefulStopwatch.Actions.StartTimer);
                                    }

                                    m_roleProvider.CacheTokenInfo(new AccessTokenInfo(token));

                                    // Persist the explicitly entered UPN for the MFA challenge
                                    if (AgentSettings.ForceToEnterExplicitUPN && authPkg.Username.Contains("@"))
                                    {
                                        WriteMfaLogonUserName(token.WindowsIdentity.User, authPkg.Username);
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Log.Error("Cannot alternate user credential. {0}", e);
                    return new StartPrivilegeElevationReply()
                    {
                        ErrorType = StartPrivilegeElevationReply.ErrorTypeEnum.WindowsAuthFailed,
                        ErrorMessage = Properties.Resources.ErrorRunAsRoleAlternateUserFail
                    };
                }
            }
            else
            {
                session.UserToken = clientContext.AccessToken;
            }

            try
            {
                // The session is registered before the roles are known. If the role lookup below
                // fails, the session stays stored for the process until it is replaced, removed or
                // cleaned up.
                AddRunAsSession(session, clientContext.ProcessId);

                // CurrentUserSid always comes from the caller's token, even when an alternate user
                // was authenticated. The application role lookup uses the user of
                // session.UserToken instead.
                session.CurrentUserSid = GetActualUser(clientContext.AccessToken);
                // The session type checked next is read after StoreValues(request) has run, so
                // that call has to come first.
                session.StoreValues(request);

                List<Role> localRoles;
                List<Role> networkRoles;
                if (session.SessionType == RunAsSession.Type.Application)
                {
                    // Determine user's roles and make them available to the client
                    GetRolesForApplication(request.Application, request.Arguments, session.UserToken.WindowsIdentity.User, out localRoles, out networkRoles);
                }
                else if (session.SessionType == RunAsSession.Type.Desktop)
                {
                    GetDesktopRoles(session.CurrentUserSid, out localRoles, out networkRoles);
                }
                else
                {
                    throw new NotSupportedException(SafeFormat.Format("Unsupported session type {0}", session.SessionType));
                }

                reply = new StartPrivilegeElevationReply()
                {
                    LocalRoles = localRoles,
                    NetworkRoles = networkRoles,
                    IsLocalUser = session.IsLocalUser,
                };

                // The resolved roles are also kept on the session as role references; a null role
                // list stays null.
                session.LocalRoles = reply.LocalRoles == null ? null : reply.LocalRoles.Select(r => r.ToRoleReference()).ToList();
                session.NetworkRoles = reply.NetworkRoles == null ? null : reply.NetworkRoles.Select(r => r.ToRoleReference()).ToList();
            }
            catch (Exception e)
            {
                // Every failure in this block is audited first. RoleNotFoundException maps to
                // RoleNotFound and any other exception to WindowsAuthFailed, with the exception
                // message returned to the client.
                SendElevatePrivilegeFailedAudit(session, clientContext.SessionId, e.Message);
                reply = new StartPrivilegeElevationReply
                {
                    ErrorType = e is RoleNotFoundException
                        ? StartPrivilegeElevationReply.ErrorTypeEnum.RoleNotFound
                        : StartPrivilegeElevationReply.ErrorTypeEnum.WindowsAuthFailed,
                    ErrorMessage = e.Message
                };
            }

            return reply;
        }
        #endregion
    }
}
