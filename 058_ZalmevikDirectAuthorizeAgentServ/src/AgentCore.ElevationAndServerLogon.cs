/*
 * Handles the agent's side of privilege elevation and of server and remote logon auditing, as
 * request handlers that each turn a request into a reply. For elevation, a client first gets the
 * roles it may use and the public key with an IV, then sends an encrypted authentication package
 * to AuthenticatePrivilege. That call checks the password and MFA, then either elevates at once or
 * marks the run-as session and asks for a justification, which JustifyPrivilege later takes before
 * elevating. Both paths look up the pending run-as session by client process id, and elevation
 * removes it once done. Server-side handlers turn pending server requests and loopback records
 * into access tokens and stored logon info, and send audit events for logons and remote PowerShell
 * commands.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.AuditTrail.Common;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using DataProtector = Zalmevik.DirectAuthorize.Common.DataProtector;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;
using SamName = Zalmevik.Garratia.DirectoryServices.SamName;
using System.Net;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using Zalmevik.DirectAuthorize.Wrapper.Install.Common;


namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public partial class AgentCore
    {
        // Run-as sessions whose password and MFA checks have passed and which wait for justification.
        private readonly ConditionalWeakTable<RunAsSession, object> m_authenticatedRunAsSessions = new ConditionalWeakTable<RunAsSession, object>();
        /// <summary>
        /// Checks the credentials and MFA a pending run-as session requires, then elevates or asks
        /// for justification. On a failed check the reply carries the user, the authentication
        /// still required, the error code and fresh encryption data so the client can retry. Any
        /// other error becomes Result false with the message. Every exception path also sends an
        /// elevation-failure audit when a session was found.
        /// </summary>
        private AuthenticatePrivilegeReply AuthenticatePrivilege(ClientContext clientContext,
                                                                 AuthenticatePrivilegeRequest request)
        {
            RunAsSession runAsSession = null;
            AuthenticatePrivilegeReply reply = null;
            try
            {
                // The run-as session map is shared with other handlers and is keyed by the calling
                // client's process id, so a client can only authenticate the session it created
                // itself.
                lock (m_runAsSession)
                {
                    if (!m_runAsSession.TryGetValue(clientContext.ProcessId, out runAsSession))
                        throw new PrivilegedSessionExpiredException("Privileged session has expired.");
                }

                bool quietMfaFailure = true;
                int lastError = 0;
                // The same RSA key pair whose public parts GetEncryptProperty hands out; it
                // decrypts the package here and its public parts go back in failure replies.
                var keyPair = g_provider.ExportParameters(true);
                SamName actualSamName = GetActualSamName(runAsSession.UserToken);

                using (var authPackage = AuthenticationPackage.DecryptAuthPackage(request.KerberosAuthentication, keyPair))
                {
                    var authType = runAsSession.AuthType;
                    SecurityIdentifier actualUser = GetActualUser(runAsSession.UserToken);

                    // Checks that all bits of the Password flag are set. A session with AuthType
                    // None skips every check and goes straight to the justification and elevation
                    // step below.
                    if ((authType & AuthenticationType.Password) == AuthenticationType.Password)
                    {
                        if (!Authenticate(clientContext, authPackage, actualUser, out quietMfaFailure, out lastError))
                        {
                            string message = null;
                            // A nonzero Win32 error from the logon gives a system message, for
                            // example error 1326 gives the system's text for that code; zero falls
                            // back to the generic resource text.
                            if (lastError != 0)
                            {
                                message = new Win32Exception(lastError).Message;
                            }
                            else
                            {
                                message = Properties.Resources.ErrorAuthenticationFailed;
                            }

                            // When the MFA failure is not quiet, RequireAuth in the reply becomes
                            // None. The alternative-MFA consolidation below then no longer runs,
                            // because None cannot contain the PasswordMfa bits.
                            if (!quietMfaFailure)
                                authType = AuthenticationType.None;

                            if ((authType & AuthenticationType.PasswordMfa) == AuthenticationType.PasswordMfa
                                && AgentSettings.MfaSource != MfaSourceType.PasswordValidation)
                            {
                                // With an alternative MFA source the pending MFA result is
                                // consolidated here even though the password failed; the return
                                // value is not used.
                                m_dispatcher.ConsolidateAuthenticationResult(request.SessionId);
                            }
                            // Caught below and turned into a reply with RequireAuth, LastErrorCode
                            // and a new IV, so the client can prompt again and re-encrypt its
                            // package.
                            throw new AuthenticationFailureException(actualSamName, lastError, Convert.ToUInt16(authType),
                                                                     request.SessionId, new AuthenticationPackage.EncryptProperty()
                                                                     {
                                                                         PublicKeyExponent = keyPair.Exponent,
                                                                         PublicKeyModulus = keyPair.Modulus,
                                                                         IV = DataProtector.GetInitialVector()
                                                                     },
                                                                     message);
                        }
                    }

                    if ((authType & AuthenticationType.PasswordMfa) == AuthenticationType.PasswordMfa)
                    {

                        // With PasswordValidation the MFA outcome was already recorded in a local
                        // MFA session keyed by the request's session id. Otherwise the dispatcher
                        // holds it.
                        if (AgentSettings.MfaSource == MfaSourceType.PasswordValidation)
                        {
                            MfaSession session = null;
                            if (!String.IsNullOrEmpty(request.SessionId))
                                m_mfaSession.TryGetValue(request.SessionId, out session);
                            // The MFA session must also belong to the same client process. This
                            // early return skips the catch block, so it sends an MFA
                            // challenge-failure audit rather than the elevation-failure audit.
                            if (session == null || session.ProcessId != clientContext.ProcessId)
                            {
                                // couldn't find the MFA session; send an audit event to log this and return
                                ServerAudit.SendMfaChallengeFailure(m_roleProvider, clientContext.SessionId, actualSamName,
                                    actualUser, Properties.Resources.MfaFailLocalSessionExpires, null, null);
                                return new AuthenticatePrivilegeReply()
                                {
                                    Result = false,
                                    ShortMessage = Properties.Resources.MfaFailLocalSessionExpires,
                                    Detail = Properties.Resources.MfaFailLocalSessionExpires
                                };
                            }
                            // Do not use Configuration.Mfa.Success flag to determine, Mfa may be configed as None.
                            if (!session.Success)
                            {
                                string message = "MFA challenge unsuccessfully";
                                Log.Verbose(message);
                                throw new AuthenticationFailureException(actualSamName, 0, Convert.ToUInt16(authType), request.SessionId, new AuthenticationPackage.EncryptProperty()
                                {
                                    PublicKeyExponent = keyPair.Exponent,
                                    PublicKeyModulus = keyPair.Modulus,
                                    IV = DataProtector.GetInitialVector()
                                }, message);
                            }

                            Log.Verbose("Successful MFA", Array.Empty<object>());
                            // The MFA session is used once; a failed removal is only logged and
                            // does not stop the elevation.
                            if (!TryRemoveMfaSession(request.SessionId))
                                Log.Verbose("Failed to remove MFA session");
                        }
                        else
                        {
                            // False from the dispatcher means the alternative MFA challenge did
                            // not succeed, and it is reported like a password failure with error
                            // code 0.
                            if (!(m_dispatcher.ConsolidateAuthenticationResult(request.SessionId)))
                            {
                                string message = "Alternative MFA challenge unsuccessfully.";
                                throw new AuthenticationFailureException(actualSamName, 0, Convert.ToUInt16(authType), request.SessionId, new AuthenticationPackage.EncryptProperty()
                                {
                                    PublicKeyExponent = keyPair.Exponent,
                                    PublicKeyModulus = keyPair.Modulus,
                                    IV = DataProtector.GetInitialVector()
                                }, message);
                            }
                        }
                    }
                }

                // Only application and desktop sessions can need justification; SwitchDesktop
                // sessions always elevate here.
                switch (runAsSession.SessionType)
                {
                    case RunAsSession.Type.Application:
                    case RunAsSession.Type.Desktop:
                        if (IsRequiredToJustify(runAsSession.CurrentUserSid))
                        {
                            // GetValue adds the marker only if none exists, so repeated calls are
                            // harmless. The run-as session stays in the map because
                            // ElevatePrivilege is not called, and JustifyPrivilege finds it there
                            // by process id.
                            m_authenticatedRunAsSessions.GetValue(runAsSession, s => new object());
                            return new AuthenticatePrivilegeReply() { RequireJustify = true };
                        }
                        break;
                    default:
                        break;
                }

                int threadId = 0;
                int processId = 0;
                IntPtr processHandle = IntPtr.Zero;
                // On success the run-as session is removed inside ElevatePrivilege; only the
                // application case fills the thread, process and handle values, and the others
                // stay zero.
                ElevatePrivilege(clientContext, runAsSession, out threadId, out processId, out processHandle);
                reply = new AuthenticatePrivilegeReply() { ThreadId = threadId, ProcessId = processId, ProcessHandle = processHandle, Result = true };
            }
            catch (Exception e)
            {
                var ex = e as AuthenticationFailureException;
                SendElevatePrivilegeFailedAudit(runAsSession, clientContext.SessionId, e.Message);
                if (ex != null)
                {
                    // The int cast is needed because the exception stores the authentication type
                    // as the UInt16 it was built with.
                    reply = new AuthenticatePrivilegeReply() { User = ex.User, RequireAuth = (AuthenticationType)(int)ex.AuthType, LastErrorCode = ex.ErrorCode, SessionId = ex.SessionId, EncryptProperty = ex.EncryptProperty };
                }
                else
                {
                    reply = new AuthenticatePrivilegeReply() { Result = false, ShortMessage = e.Message };
                }
            }
            return reply;
        }

        /// <summary>
        /// Second step for sessions that need a justification: stores it, runs the configured
        /// validator with its ticket if one is set, and then elevates. Any error is logged, audited
        /// and returned as Result false with the message.
        /// </summary>
        private JustifyPrivilegeReply JustifyPrivilege(ClientContext clientContext, JustifyPrivilegeRequest request)
        {
            RunAsSession runAsSession = null;
            JustifyPrivilegeReply reply = null;
            try
            {
                lock (m_runAsSession)
                {
                    if (!m_runAsSession.TryGetValue(clientContext.ProcessId, out runAsSession))
                        throw new PrivilegedSessionExpiredException("Privileged session has expired.");
                }

                // A session that asked for password or MFA must have passed AuthenticatePrivilege.
                if (runAsSession.AuthType != AuthenticationType.None
                    && !m_authenticatedRunAsSessions.TryGetValue(runAsSession, out object authenticatedMarker))
                    throw new DirectAuthorizeException(Properties.Resources.ErrorAuthenticationFailed);

                // Stored on the session before validation and elevation, so it is present in
                // whatever ElevatePrivilege does with the session.
                runAsSession.Justification = request.Justification;

                var validatorPath = AgentSettings.ValidatorPath;
                // An empty or whitespace validator path turns validation off; otherwise a
                // validator failure throws and the catch below reports it.
                if (!string.IsNullOrWhiteSpace(validatorPath))
                    ValidateValidator(validatorPath, request.Justification.Ticket);

                int threadId = 0;
                int processId = 0;
                IntPtr processHandle = IntPtr.Zero;
                ElevatePrivilege(clientContext, runAsSession, out threadId, out processId, out processHandle);
                reply = new JustifyPrivilegeReply() { ThreadId = threadId, ProcessId = processId, ProcessHandle = processHandle, Result = true };
            }
            catch (Exception e)
            {
                Log.Error("Jusify Privilege Error {0}", e);
                SendElevatePrivilegeFailedAudit(runAsSession, clientContext.SessionId, e.Message);
                reply = new JustifyPrivilegeReply() { Result = false, ErrorMessage = e.Message };
            }
            return reply;
        }

        /// <summary>
        /// Runs the action for the session type. The session is removed from the map only after the
        /// action returns. If the action throws, or the type is unknown, the session stays so the
        /// client can retry or remove it.
        /// </summary>
        void ElevatePrivilege(ClientContext clientContext, RunAsSession runAsSession, out int threadId, out int processId, out IntPtr processHandle)
        {
            threadId = 0;
            processId = 0;
            processHandle = IntPtr.Zero;

            switch (runAsSession.SessionType)
            {
                case RunAsSession.Type.Application:
                    RunApplication(clientContext, runAsSession, out threadId, out processId, out processHandle);
                    break;
                case RunAsSession.Type.Desktop:
                    SetDesktopInfo(clientContext, runAsSession);
                    break;
                case RunAsSession.Type.SwitchDesktop:
                    SwitchDesktop(clientContext, runAsSession);
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Removing the entry means a second authenticate or justify call from the same process
            // reports the privileged session as expired.
            RemoveRunAsSession(clientContext.ProcessId);
        }

        /// <summary>
        /// Sends the failure audit that matches the session type. A null session, which means the
        /// process-id lookup failed, sends nothing.
        /// </summary>
        private void SendElevatePrivilegeFailedAudit(RunAsSession runAsSession, int sessionId, string reason)
        {
            if (runAsSession == null)
                return;

            var authType = runAsSession.AuthType;
            var requestedUser = GetActualUser(runAsSession.UserToken);
            switch (runAsSession.SessionType)
            {
                case RunAsSession.Type.Application:
                    Desktop useDesktop = GetDesktop(sessionId, runAsSession.DesktopName);
                    // Null network role lists are replaced by an empty sequence for both audits
                    // that take them. The password and MFA flags report what the session required,
                    // not what succeeded.
                    ServerAudit.SendRunAsRoleAlternateUserFailure(m_roleProvider, runAsSession.CurrentUserSid, sessionId,
                               runAsSession.CommandList, reason, requestedUser, runAsSession.SelectedLocalRole,
                               runAsSession.SelectedNetworkRoles ?? Enumerable.Empty<RoleReference>(),
                               useDesktop.DesktopGuid, runAsSession.DesktopName,
                               authType.HasFlag(AuthenticationType.Password), authType.HasFlag(AuthenticationType.Mfa), m_auditEventsDef);
                    break;
                case RunAsSession.Type.Desktop:
                    ServerAudit.SendCreateDesktopFailure(m_roleProvider, runAsSession.CurrentUserSid, sessionId,
                                runAsSession.SelectedLocalRole, reason, runAsSession.SelectedNetworkRoles ?? Enumerable.Empty<RoleReference>(),
                                authType.HasFlag(AuthenticationType.Password), authType.HasFlag(AuthenticationType.Mfa), m_auditEventsDef);
                    break;
                case RunAsSession.Type.SwitchDesktop:
                    ServerAudit.SendSwitchDesktopFailure(m_roleProvider, runAsSession.CurrentUserSid, sessionId,
                                runAsSession.DesktopName, reason, authType.HasFlag(AuthenticationType.Password), authType.HasFlag(AuthenticationType.Mfa),
                                m_auditEventsDef);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the local and network roles the caller may use for an application or a desktop.
        /// The caller's own token gives the user. Errors go into ErrorMessage rather than being
        /// thrown, so an empty role set arrives as an error text.
        /// </summary>
        private GetRolesReply GetRolesForPrivilegeElevation(ClientContext clientContext, GetRolesRequest request)
        {
            GetRolesReply reply = null;
            try
            {
                List<Zalmevik.DirectAuthorize.Agent.Common.Role> localRoles;
                List<Zalmevik.DirectAuthorize.Agent.Common.Role> networkRoles;
                if (request.Type == PrivilegeType.Application)
                {
                    GetRolesForApplication(request.Application, request.Arguments, 
                                           GetActualUser(clientContext.AccessToken), out localRoles, out networkRoles);
                }
                else if (request.Type == PrivilegeType.Desktop)
                {
                    GetDesktopRoles(GetActualUser(clientContext.AccessToken), out localRoles, out networkRoles);
                }
                else
                    throw new NotSupportedException();

                reply = new GetRolesReply()
                {
                    LocalRoles = localRoles,
                    NetworkRoles = networkRoles,
                    IsLocalUser = Account.IsSidLocalAccount(clientContext.AccessToken.WindowsIdentity.User)
                };
            }
            catch (Exception e)
            {
                reply = new GetRolesReply() { ErrorMessage = e.Message };
            }
            return reply;
        }

        /// <summary>
        /// Application request roles
        /// </summary>
        /// <param name="application">the target application</param>
        /// <param name="userSid">user SID</param>
        /// <param name="localRoles">returns local roles</param>
        /// <param name="networkRoles">returns network roles</param>
        private void GetRolesForApplication(string application, string arguments, SecurityIdentifier userSid,
                                            out List<Zalmevik.DirectAuthorize.Agent.Common.Role> localRoles,
                                            out List<Zalmevik.DirectAuthorize.Agent.Common.Role> networkRoles)
        {
            if (String.IsNullOrEmpty(application))
                throw new ArgumentException("The application may not be null or empty", "request.Application");

            IRoleProvider roleProvider;
            try
            {
                // A machine that has not joined a zone gets a specific run-as error message
                // instead of the raw exception.
                roleProvider = GetRoleProvider();
            }
            catch (NotJoinedException)
            {
                throw new DirectAuthorizeException(Properties.Resources.ErrorRunAsRoleNotJoinedToZone);
            }

            IEnumerable<RoleDefinition> localRoleDefintions;
            IEnumerable<RoleDefinition> networkRoleDefinitions;
            // Passing whether auditing is available lets the role provider decide which role
            // definitions are offered.
            roleProvider.GetApplicationRoles(userSid, application, arguments, ServerAudit.IsAuditingAvailable(),
                                             out localRoleDefintions, out networkRoleDefinitions);
            localRoles = CreateRoleList(localRoleDefintions);
            networkRoles = CreateRoleList(networkRoleDefinitions);
            // FirstOrDefault returns null for an empty list, so this throws when neither list has
            // a role; one non-empty list is enough.
            if (localRoles.FirstOrDefault() == null && networkRoles.FirstOrDefault() == null)
                throw new RoleNotFoundException(Properties.Resources.ErrorAttemptRunAsRoleNoRoles);
        }

        /// <summary>
        /// Same pattern as GetRolesForApplication, but for desktop roles, with a null-or-empty
        /// check on both lists before reporting that no roles were found.
        /// </summary>
        private void GetDesktopRoles(SecurityIdentifier userSid, out List<Zalmevik.DirectAuthorize.Agent.Common.Role> desktopRoles, out List<Zalmevik.DirectAuthorize.Agent.Common.Role> networkRoles)
        {
            IRoleProvider roleProvider;
            try
            {
                roleProvider = GetRoleProvider();
            }
            catch (NotJoinedException)
            {
                throw new DirectAuthorizeException(Properties.Resources.ErrorRunAsRoleNotJoinedToZone);
            }

            IEnumerable<RoleDefinition> localRoleDefintions;
            IEnumerable<RoleDefinition> networkRoleDefinitions;
            roleProvider.GetDesktopRoles(userSid, ServerAudit.IsAuditingAvailable(), out localRoleDefintions, out networkRoleDefinitions);
            desktopRoles = CreateRoleList(localRoleDefintions);
            networkRoles = CreateRoleList(networkRoleDefinitions);
            if ((desktopRoles == null || desktopRoles.Count == 0) && (networkRoles == null || networkRoles.Count == 0))
                throw new RoleNotFoundException(Properties.Resources.ErrorAttemptCreateDesktopNoRoles);
        }

        /// <summary>
        /// Gives the client the public half of the agent's RSA key and a new IV, which it uses to
        /// encrypt the authentication package that AuthenticatePrivilege decrypts.
        /// </summary>
        private GetEncryptPropertyReply GetEncryptProperty(ClientContext clientContext, GetEncryptPropertyRequest request)
        {
            var keyPair = g_provider.ExportParameters(true);
            var reply = new GetEncryptPropertyReply()
            {
                Property = new AuthenticationPackage.EncryptProperty()
                {
                    PublicKeyExponent = keyPair.Exponent,
                    PublicKeyModulus = keyPair.Modulus,
                    IV = DataProtector.GetInitialVector()
                }
            };
            return reply;
        }

        /// <summary>
        /// Lets a client drop its own pending run-as session, found by its process id. Exceptions
        /// are logged and reported as Success false rather than thrown.
        /// </summary>
        private RemoveRunAsSessionReply RemoveRunAsSession(ClientContext clientContext, RemoveRunAsSessionRequest request)
        {
            bool succeeded = false;
            try
            {
                succeeded = RemoveRunAsSession(clientContext.ProcessId);
            }
            catch (Exception e)
            {
                Log.Error("Cannot remove the RunAs session. {0}", e);
            }

            var reply = new RemoveRunAsSessionReply()
            {
                Success = succeeded
            };

            return reply;
        }

        private GetRunAsAccessTokenReply GetRunAsAccessToken(ClientContext clientContext, GetRunAsAccessTokenRequest request)
        {
            // The run-as process info is found by the thread id the client got back from
            // elevation.
            ProcessInfo processInfo = GetRunAsProcessInfo(request.ThreadId);
            Log.Verbose("Reply access token:\n{0}", processInfo.AccessTokenInfo == null ? "<none>" : processInfo.AccessTokenInfo.ToFormattedString());

            var reply = new GetRunAsAccessTokenReply()
            {
                MachineName = Environment.MachineName,
                AccessTokenInfo = processInfo.AccessTokenInfo,
                BaseLogonId = processInfo.BaseLogonId,
                Reauthentication = processInfo.Reauthentication
            };

            return reply;
        }

        /// <summary>
        /// Builds the access token for a network logon to this server. No pending request for the
        /// thread gives Found false and no token. A loopback logon reuses the client's saved token
        /// and logon info. A network logon filters the requested roles down to those the user holds
        /// and gets a token for one of them. The logon info is stored in each mode that finds a
        /// pending request.
        /// </summary>
        private GetServerAccessTokenReply GetServerAccessToken(ClientContext clientContext, GetServerAccessTokenRequest request)
        {
            if (request.ClientSid == null)
                throw new ArgumentNullException("request.ClientSid");
            if (request.ClientSid.Value == null)
                throw new ArgumentNullException("request.ClientSid.Value");

            IRoleProvider roleProvider = GetRoleProvider();
            PendingServerRequest pendingServerRequest = null;
            lock (m_pendingServerRequests)
            {
                // A pending server request, keyed by thread id, carries the requested role names
                // and the network session id that links it to loopback info.
                m_pendingServerRequests.TryGetValue(request.ThreadId, out pendingServerRequest);
            }

            AccessTokenInfo accessTokenInfo;
            bool loopMode;
            List<SidAndAttributes> additionalGroups = null;

            if (pendingServerRequest == null)
            {
                Log.Verbose("No roles have been set for thread {0}", request.ThreadId);
                loopMode = false;
                accessTokenInfo = null;
            }
            else
            {
                loopMode = true;
                LoopBackInfo loopBackInfo = null;
                lock (m_loopBackInfo)
                {
                    m_loopBackInfo.TryGetValue(pendingServerRequest.NetworkSessionId, out loopBackInfo);
                }

                if (loopBackInfo != null)
                {
                    Log.Verbose("Loop back mode", Array.Empty<object>());
                    var lastLogon = loopBackInfo.ClientLogonInfo;

                    accessTokenInfo = loopBackInfo.ClientAccessToken;

                    // Both logon ids take the new base logon id from this request, while user,
                    // account, roles and audit flag are copied from the client's earlier logon.
                    LogonInfo currentLogon = new LogonInfo()
                    {
                        DzLogonId = request.BaseLogonId,
                        BaseLogonId = request.BaseLogonId,
                        BaseUserSid = lastLogon.BaseUserSid,
                        BaseSamName = lastLogon.BaseSamName,
                        ElevatedAccount = lastLogon.ElevatedAccount,
                        RoleReference = lastLogon.RoleReference,
                        NetworkRoleReferences = lastLogon.NetworkRoleReferences,
                        ShouldAudit = lastLogon.ShouldAudit
                    };

                    StoreLogonInfo(currentLogon);
                }
                else
                {
                    Log.Verbose("Network mode", Array.Empty<object>());

                    // The role provider used in this handler comes from GetRoleProvider, which can
                    // throw; the audit call below uses the m_roleProvider field.
                    SamName user = roleProvider.LookupAccountSid(request.ClientSid.Value);
                    List<RoleReference> requestedRoles = new List<RoleReference>();
                    foreach (string requestedRoleName in pendingServerRequest.RequestedRoleNames)
                        requestedRoles.Add(new RoleReference(requestedRoleName));

                    // Get the subset list which user has
                    var filteredList = new List<RoleReference>(roleProvider.FilterUserRoles(request.ClientSid.Value, requestedRoles));
                    Log.Verbose("Filtered roles = {0}", filteredList.ListToString());
                    if (filteredList.Count == 0)
                    {
                        // The logon info is stored with an empty self account and no audit even
                        // though the call then throws. The token map below is not updated in this
                        // case.
                        LogonInfo currentLogon = new LogonInfo()
                        {
                            DzLogonId = request.BaseLogonId,
                            BaseLogonId = request.BaseLogonId,
                            BaseUserSid = request.ClientSid.Value,
                            BaseSamName = user,
                            ElevatedAccount = new ElevatedSelfAccount()
                            {
                                AdditionalGroupList = new List<SerializableSid>()
                            },
                            RoleReference = null,
                            NetworkRoleReferences = requestedRoles,
                            ShouldAudit = false
                        };

                        StoreLogonInfo(currentLogon);

                        throw new Exception("User is not assigned to any requested roles");
                    }

                    // The provider picks one of the filtered roles and returns its token, the
                    // extra groups to add and the elevated account.
                    roleProvider.GetServiceAccessTokenInfo(request.ClientSid.Value, filteredList, out RoleReference selectedRole,
                                                           out accessTokenInfo, out additionalGroups, out ElevatedAccount elevatedAccount, out bool shouldAudit);
                    LogonInfo logon = new LogonInfo()
                    {
                        DzLogonId = request.BaseLogonId,
                        BaseLogonId = request.BaseLogonId,
                        BaseUserSid = request.ClientSid.Value,
                        BaseSamName = user,
                        ElevatedAccount = elevatedAccount,
                        RoleReference = selectedRole,
                        NetworkRoleReferences = requestedRoles,
                        ShouldAudit = shouldAudit
                    };

                    StoreLogonInfo(logon);
                    ServerAudit.SendNetworkAccess(m_roleProvider, request.ClientSid.Value, selectedRole,
                                                  elevatedAccount, pendingServerRequest.ClientLogonGuid, false,
                                                  m_auditEventsDef);
                }

                // save the session information in case the client requests the logoff event
                lock (m_accessTokenInfo)
                {
                    // Overwrites any earlier entry for the same network session; in loopback mode
                    // the saved value is the client's token.
                    m_accessTokenInfo[pendingServerRequest.NetworkSessionId] = accessTokenInfo;
                }
            }

            var reply = new GetServerAccessTokenReply()
            {
                Found = loopMode,
                AccessTokenInfo = accessTokenInfo,
                AdditionalGroups = additionalGroups ?? new List<SidAndAttributes>()
            };

            return reply;
        }

        /// <summary>
        /// Reports the base and zone logon ids of the client side of a loopback logon. Luid.Empty
        /// and Found false are returned when the thread has no pending request or the session has
        /// no loopback info.
        /// </summary>
        private GetLoopBackClientLogonInfoReply GetLoopBackClientLogonInfo(ClientContext clientContext, GetLoopBackClientLogonInfoRequest request)
        {
            bool found = false;
            var baseLogonId = Luid.Empty;
            var dzLogonId = Luid.Empty;
            PendingServerRequest pendingServerRequest = null;
            lock (m_pendingServerRequests)
            {
                m_pendingServerRequests.TryGetValue(request.ThreadId, out pendingServerRequest);
            }

            if (pendingServerRequest != null)
            {
                LoopBackInfo loopBackInfo = null;
                lock (m_loopBackInfo)
                {
                    m_loopBackInfo.TryGetValue(pendingServerRequest.NetworkSessionId, out loopBackInfo);
                }

                if (loopBackInfo != null)
                {
                    found = true;
                    baseLogonId = loopBackInfo.ClientLogonInfo.BaseLogonId;
                    dzLogonId = loopBackInfo.ClientLogonInfo.DzLogonId;
                }
            }

            var reply = new GetLoopBackClientLogonInfoReply()
            {
                Found = found,
                BaseLogonId = baseLogonId,
                DzLogonId = dzLogonId
            };

            return reply;
        }

        /// <summary>
        /// Audits a failed logon by user name, adding whether MFA would have been required for that
        /// user.
        /// </summary>
        private AddLogonFailureAuditTrailReply AddLogonFailureAuditTrail(ClientContext clientContext, AddLogonFailureAuditTrailRequest request)
        {
            if (String.IsNullOrEmpty(request.UserName))
                throw new ArgumentException("User name may not be null or empty", "request.UserName");

            SecurityIdentifier logonUserSid;

            bool isAlwaysShowMFAChallenges = AgentSettings.IsAlwaysShowMFAChallengesBeforeFailure;
            // Starts from the global setting; only when it is on is the per-user value read from
            // the cache, so with it off the audit always says MFA was not required.
            bool isMfaRequired = isAlwaysShowMFAChallenges;

            try
            {
                logonUserSid = m_roleProvider.LookupAccountName(request.UserName);
                if (isAlwaysShowMFAChallenges)
                {
                    // Try to read user Mfa settings from introspection cache
                    isMfaRequired = m_roleProvider.IsMfaRequiredForLogonFromCache(logonUserSid);
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to find SID for user {0}: {1}", request.UserName, e);
                // A failure in either lookup lands here, so even a resolved SID is replaced by the
                // null SID if the MFA cache lookup throws, while the MFA flag keeps its last
                // value.
                logonUserSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
            }

            var logonType = request.LogonType;
            if (logonType.HasFlag(LogonType.Console))
            {
                try
                {
                    if (TSSessionInfo.IsRemote(clientContext.SessionId))
                    {
                        // remote session overrides console session flag
                        logonType = (logonType & (~LogonType.Console)) | LogonType.RemoteInteractive;
                    }
                }
                catch (TerminalServicesNotAvailable e)
                {
                    // When terminal services are not yet available the session cannot be checked,
                    // so the console flag is kept.
                    Log.Information("Terminal services is not available yet. {0}. Set logon type of session {1} to console.", e.Message, clientContext.SessionId);
                }
            }

            Log.Verbose("User name={0}, User SID={1}, LogonType={2}, Reason={3}, MfaRequired={4}", request.UserName, logonUserSid, logonType, request.Reason, isMfaRequired);

            ServerAudit.SendLogonFailure(m_roleProvider, logonUserSid, request.UserName, logonType, request.Reason, isMfaRequired, m_auditEventsDef, null);

            return new AddLogonFailureAuditTrailReply();
        }

        /// <summary>
        /// Audits logon results sent by a client. PowerShell remote logons are audited on both
        /// success and failure; other types only on failure, with the MFA-required flag false. An
        /// unnamed or unresolved user is audited with the null SID.
        /// </summary>
        private LogonAuditTrailReply LogonAuditTrail(ClientContext clientContext, LogonAuditTrailRequest request)
        {
            SecurityIdentifier logonUserSid;
            if (!String.IsNullOrEmpty(request.UserName))
            {
                try
                {
                    logonUserSid = m_roleProvider.LookupAccountName(request.UserName);
                }
                catch (Exception e)
                {
                    Log.Verbose("Unable to find SID for user {0}: {1}", request.UserName, e);
                    logonUserSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
                }
            }
            else
            {
                logonUserSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
            }

            Log.Verbose("User SID={0}", logonUserSid);

            if (request.LogonType == LogonType.PowerShellRemote)
            {
                if (request.IsSuccess)
                {
                    ServerAudit.SendPsRemoteLogonSuccess(m_roleProvider, logonUserSid, request.UserName, request.Role);
                }
                else
                {
                    ServerAudit.SendPsRemoteLogonFailure(m_roleProvider, logonUserSid, request.UserName, request.Reason);
                }
            }
            else if (!request.IsSuccess)
            {
                ServerAudit.SendLogonFailure(m_roleProvider, logonUserSid, request.UserName, request.LogonType, request.Reason, false, m_auditEventsDef, null);
            }

            return new LogonAuditTrailReply();
        }

        /// <summary>
        /// Reverses the escaping done to PowerShell command text: CRLF markers first, then HTML
        /// entities, then the _x005F escapes. Each _x005F is removed, and when another follows it
        /// directly, that one is kept and skipped. For example "a_x005F_x005Fb" becomes "a_x005Fb",
        /// and "a_x005F_b" becomes "a_b".
        /// </summary>
        private string DecodePsString(string str)
        {
            str = str.Replace(@"_x000D__x000A_", "\r\n");
            str = System.Net.WebUtility.HtmlDecode(str);

            // a sequence of _x005F_ may means cannot be decoded as string, they will encode again to each _x005F_
            int encodeLength = @"_x005F".Length;
            int nextIndex = 0;
            while (true)
            {
                nextIndex = str.IndexOf(@"_x005F", nextIndex);
                if (nextIndex > -1)
                {
                    str = str.Remove(nextIndex, encodeLength);
                    // The bound check keeps Substring within the string when the removed escape
                    // was at or near the end.
                    if (nextIndex + encodeLength <= str.Length)
                    {
                        if (str.Substring(nextIndex, encodeLength) == @"_x005F")
                        {
                            nextIndex += encodeLength;
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Audits a PowerShell command run over remote sessions. The user is sent as the null SID
        /// when its name cannot be resolved, and the audit is still sent.
        /// </summary>
        private PsRemoteCommandExecutionReply PsRemoteCommandExecution(ClientContext clientContext, PsRemoteCommandExecutionRequest request)
        {
            SecurityIdentifier logonUserSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
            
            try
            {
                logonUserSid = m_roleProvider.LookupAccountName(request.UserName);
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to find SID for user '{0}': {1}", request.UserName, e);
            }

            var command = request.Command;

            // decode the string as per what was done to the command on the DZMC end before the command was sent over here
            command = DecodePsString(command);

            // truncate to prevent really long string
            if (command.Length > 14000)
            {
                Log.Warning("PS command length {0} exceeds max limit, truncate it to length {1}", command.Length, 14000);
                command = SafeFormat.Format("{0}{1}", command.Substring(0, 14000 - "...".Length), "...");
            }

            Log.Verbose("Auditing PS remote command execution: UserSid = '{0}', UserName = '{1}', AuthMech = '{2}', HttpUrl = '{3}', Command = '{4}', IsScript = '{5}'",
                logonUserSid.ToString(), request.UserName, request.AuthMech, request.HttpUrl, command, request.IsScript);

            ServerAudit.SendPsRemoteCommandExecution(m_roleProvider, logonUserSid, request.UserName,
                                                     request.AuthMech, request.HttpUrl, command, request.IsScript);
            return new PsRemoteCommandExecutionReply();
        }

        /// <summary>
        /// Checks whether the target service principal is enabled for this product and whether it
        /// is this same machine. Every call creates a new network session id, which this method
        /// returns but does not store.
        /// </summary>
        private IsTargetDzEnabledReply IsTargetDzEnabled(ClientContext clientContext, IsTargetDzEnabledRequest request)
        {
            if (String.IsNullOrEmpty(request.ServicePrincipalName))
                throw new ArgumentException("Service prinicipal name may not be null or empty", "request.ServicePrincipalName");

            Guid networkSessionId = Guid.NewGuid();
            bool loopBack = false;
            bool isDzEnabled = IsDzEnabled(request.ServicePrincipalName, request.DzLogonId, out loopBack);

            IsTargetDzEnabledReply reply = new IsTargetDzEnabledReply
            {
                IsTargetDzEnabled = isDzEnabled,
                NetworkSessionId = networkSessionId,
                IsLoopBack = loopBack
            };
            return reply;
        }

        /// <summary>
        /// Returns the explicit user principal name that the role provider holds for the SID.
        /// </summary>
        private string GetOriginalUserName(SecurityIdentifier sid)
        {
            return m_roleProvider.GetExplicitUpn(sid);
        }
    }
}
