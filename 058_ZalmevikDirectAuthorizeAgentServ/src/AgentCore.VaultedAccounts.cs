/*
 * Handles client requests to run programs with elevated rights or under an alternate account taken
 * from a vault. ElevatePrivilege finds the RunAsSession stored under the client process id, checks
 * roles, rights, authentication and justification, and then starts the process. The
 * alternate-account flow has three steps, each keyed by the client process id. GetVaultedAccounts
 * lists the accounts and caches a RunWithVaultedAccountSession. RunWithVaultedAccount(request)
 * fills that session in and checks authentication. AuthenticateRunWithVaultedAccount verifies the
 * returned credentials and resumes the run. The shared state is the run-as and vaulted session
 * dictionaries, a per-session dictionary of CloudManagedAccount objects keyed by user SID, and a
 * grace-period handler keyed by session id and user SID. Each dictionary is locked on itself
 * whenever it is read or changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using DataProtector = Zalmevik.DirectAuthorize.Common.DataProtector;
using TokenElevationType = Zalmevik.Garratia.TokenElevationType;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Processes request based on role
    /// </summary>
    public partial class AgentCore : IDisposable, IAgentState
    {
        #region Public Callable Methods

        /// <summary>
        /// Handles the ElevatePrivilegeRequest from the client
        /// </summary>
        /// <param name="clientContext">Information about the connected client</param>
        /// <param name="request">The request</param>
        /// <returns></returns>
        ElevatePrivilegeReply ElevatePrivilege(ClientContext clientContext, ElevatePrivilegeRequest request)
        {
            // Declared outside the try so the outer catch can pass it to the failure audit. It is
            // still null there when the lookup below fails.
            RunAsSession session = null;
            ElevatePrivilegeReply reply;
            try
            {
                // m_runAsSession is shared by concurrent client requests, so the lookup runs under
                // its lock. Only the lookup is locked; the session object is used after the lock
                // is released.
                lock (m_runAsSession)
                {
                    if (!m_runAsSession.TryGetValue(clientContext.ProcessId, out session))
                    {
                        // Finding no entry for the client process id is reported as an expired
                        // session. The outer catch turns this into a failure reply and audits with
                        // a null session.
                        throw new PrivilegedSessionExpiredException("Privileged session has expired.");
                    }
                }

                // check the role selection
                if (!session.AllowedLocalRole(request.RoleReference) || !session.AllowedNetworklRoles(request.NetworkRoleReferences))
                {
                    // Both the local role reference and every network role reference must be
                    // allowed for the session. Otherwise the request fails through the outer
                    // catch.
                    throw new DirectAuthorizeException("Selected Roles does not allow for this user");
                }

                // The actual user comes from the client's access token and is stored before
                // StoreValues, so justification checks and audits all use the same SID.
                session.CurrentUserSid = GetActualUser(clientContext.AccessToken);
                // Request values must be copied into the session before the switch, because the
                // authentication lambdas below read session.Application, Arguments, roles and
                // DesktopName.
                session.StoreValues(request);

                // This inner try catches only AuthenticationFailureException, which becomes a
                // prompt to reauthenticate. Every other exception falls through to the outer catch
                // as a failure.
                try
                {
                    // evaluate authentication
                    switch (session.SessionType)
                    {
                        // For application runs, rights are checked first; CheckAuthentication then
                        // asks the role provider whether this application, argument set, network
                        // role set and best right need authentication.
                        case RunAsSession.Type.Application:
                            // only verify rights when execute the application
                            VerifyApplicationRight(session);

                            // check required authentication, it throws if any authentication is required
                            CheckAuthentication(clientContext,
                                                session,
                                                r => r.IsAuthenticationRequiredForApplication(session.Application,
                                                                                              session.Arguments,
                                                                                              session.SelectedNetworkRoles,
                                                                                              session.BestRight));
                            // Justification is checked only after authentication has passed. The
                            // reply then carries just RequireJustify, Result stays false, and no
                            // process is started yet.
                            if (IsRequiredToJustify(session.CurrentUserSid))
                            {
                                return new ElevatePrivilegeReply
                                {
                                    RequireJustify = true
                                };
                            }

                            break;

                        // Desktop runs check desktop rights and base the authentication decision
                        // on the selected local role and network roles rather than on an
                        // application.
                        case RunAsSession.Type.Desktop:
                            VerifyDesktopRight(session);

                            // check required authentication, it throws if any authentication is required
                            CheckAuthentication(clientContext,
                                                session,
                                                r => r.IsAuthenticationRequiredForDesktop(session.SelectedLocalRole,
                                                                                          session.SelectedNetworkRoles));
                            if (IsRequiredToJustify(session.CurrentUserSid))
                            {
                                return new ElevatePrivilegeReply
                                {
                                    RequireJustify = true
                                };
                            }

                            break;

                        // SwitchDesktop has no rights check and no justification step. Whether
                        // authentication is needed depends only on the AuthRequired flag of the
                        // named desktop in the client's session.
                        case RunAsSession.Type.SwitchDesktop:
                            // get the session first, window station name to lookup the desktop object
                            // check required authentication
                            CheckAuthentication(clientContext,
                                                session,
                                                r =>
                                                {
                                                    // This lookup runs inside the lambda, so it happens
                                                    // only when CheckAuthentication evaluates it. The
                                                    // desktop is found by the client's session id and
                                                    // the session's DesktopName.
                                                    var currentSession = GetSession(clientContext.SessionId);
                                                    var desktop = currentSession.GetDesktop(session.DesktopName);
                                                    return desktop.AuthRequired;
                                                });
                            break;

                        // Any other session type ends up in the outer catch, so the client gets a
                        // failure reply and a failure audit is sent.
                        default:
                            throw new NotImplementedException();
                    }

                    // These values are filled by the overload below, which starts the process
                    // using the session's stored values.
                    int threadId;
                    int processId;
                    IntPtr processHandle;

                    // When the session asks to wait for exit, the started thread and process ids
                    // are registered against the client so completion can be tracked.
                    ElevatePrivilege(clientContext, session, out threadId, out processId, out processHandle);
                    if (session.WaitForExit)
                        AddWaitedRun(clientContext, threadId, processId);

                    // This is reached only after the authentication checks passed and no
                    // justification was needed.
                    reply = new ElevatePrivilegeReply
                    {
                        ThreadId = threadId,
                        ProcessId = processId,
                        ProcessHandle = processHandle,
                        Result = true
                    };
                }
                catch (AuthenticationFailureException ex)
                {
                    // The reply carries what the client needs to reauthenticate: the required
                    // type, session id, encryption parameters and user. Result stays false. The
                    // RunAsSession stays cached for the retry.
                    reply = new ElevatePrivilegeReply
                    {
                        RequireAuth = (AuthenticationType)ex.AuthType,
                        SessionId = ex.SessionId,
                        EncryptProperty = ex.EncryptProperty,
                        User = ex.User
                    };
                    // don't send server audit yet
                    // as user has to reauthenticate before running the command
                }
            }
            catch (Exception e)
            {
                // A failure audit is sent for every non-authentication failure, including role
                // rejections and an unknown session type. The session argument may be null.
                SendElevatePrivilegeFailedAudit(session, clientContext.SessionId, e.Message);
                reply = new ElevatePrivilegeReply
                {
                    ErrorMessage = e.Message,
                    Result = false
                };
            }
            // Every path reaches here with a reply set. The only exits that skip it are the early
            // justification returns.
            return reply;
        }

        /// <summary>
        /// Refresh the runvaulted shell extension base on setting and current registry status
        /// </summary>
        private void RefreshRunWithVaultedShellExtension()
        {
            // The feature is on only when both settings are true. For example,
            // IdentityPlatformEnabled true with EnableRunWithAlternateAccount false gives false.
            var isEnabled = AgentSettings.IdentityPlatformEnabled && AgentSettings.EnableRunWithAlternateAccount;
            Log.Verbose("Refresh runvaulted shell extension, Enable the feature: {0}, Current State: {1}", isEnabled, m_runVaultedShellExtReg);
            try
            {
                // The registry is written only when the desired state differs from the cached
                // flag. For example, cached false and desired true means the registry is written
                // once; calling again with true does nothing.
                if (isEnabled != m_runVaultedShellExtReg)
                {
                    // The cached flag is set before the registry call, so the error log in the
                    // catch reports the state that was being applied.
                    m_runVaultedShellExtReg = isEnabled;
                    ManageHooks.ChangeRunVaultedRegistry(m_runVaultedShellExtReg);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to change runvaluted shell extension: {0}. {1}", m_runVaultedShellExtReg, ex);
            }
        }

        // The caller owns the new session token.
        private IntPtr GetSessionToken(ClientContext clientContext,
                                       string username,
                                       string domain,
                                       SecureString password)
        {
            // Returns a logon token for the given account, moved into the client's terminal
            // session and opened to the client's logon SID. The caller must free it.
            Log.Verbose("Get session token for user: {0}, domain: {1}", username, domain);
            // Three separate handles let the finally block free the logon token and any linked
            // token, while the session token alone is returned.
            var token = IntPtr.Zero;
            var usableToken = IntPtr.Zero;
            var sessionToken = IntPtr.Zero;

            try
            {
                // Groups built from the client context are passed to the logon, so the new token
                // carries the client's local and logon SIDs.
                var groupSids = new List<SidAndAttributes>();
                AddLocalAndLogonSidGroups(clientContext, ref groupSids);

                // An interactive logon is tried first; a remote interactive logon is the only
                // fallback.
                ProcessCreator2.SecurityLogonType logonType = ProcessCreator2.SecurityLogonType.Interactive;

                // doing repeating if we start with local logon type and got the special error
                bool repeating;
                // The loop runs at most twice. If the first pass is Interactive and fails with
                // ERROR_LOGON_TYPE_NOT_GRANTED, the second pass uses RemoteInteractive. A failure
                // on that second pass throws, because the retry condition requires Interactive.
                do
                {
                    try
                    {
                        // The SecureString is converted to a plain string here, because that is
                        // what LsaLogon takes.
                        token = ProcessCreator2.LsaLogon(domain,
                                                         username,
                                                         password.ConvertToString(),
                                                         groupSids,
                                                         logonType);
                        repeating = false;
                    }
                    catch (Win32Exception ex)
                    {
                        Log.Verbose("LsaLogon failed: {0}, native error code: {1}", ex.Message, ex.NativeErrorCode);
                        // Windows Server 2012 does not support local logon with the Identity platform account, 
                        // if get special error code and it is running interactive type then fall back to remote type.
                        if (logonType == ProcessCreator2.SecurityLogonType.Interactive &&
                            ex.NativeErrorCode == ERROR_LOGON_TYPE_NOT_GRANTED)
                        {
                            Log.Verbose("Failed to do local logon, try remote logon");
                            logonType = ProcessCreator2.SecurityLogonType.RemoteInteractive;
                            repeating = true;
                        }
                        else
                        {
                            // Errors other than the logon-type fallback are rethrown with a
                            // readable message. A bad username or password maps to the
                            // invalid-credentials resource; any other code uses the system message
                            // for that native code.
                            throw new ZalmevikException(
                                ex.NativeErrorCode == ERROR_BAD_USERNAME_PASSWORD
                                    ? Properties.Resources.ErrorInvalidCredentials
                                    : new Win32Exception(ex.NativeErrorCode).Message);
                        }
                    }
                } while (repeating);
                
                // usableToken starts as the logon token and changes only when a linked token is
                // fetched below.
                usableToken = token;
                using (var identity = new WindowsIdentity(usableToken))
                using (var accessToken = new AccessToken(identity))
                {
                    // For UAC, we will make the process as an elevated process to avoid the prompt
                    if (accessToken.TokenElevationType == TokenElevationType.Limited)
                    {
                        // With UAC, a limited token has a linked full token. That linked token is
                        // used so the started process runs elevated without a prompt, and it is
                        // freed separately in finally because it differs from token.
                        usableToken = AccessToken.GetLinkedToken(token);
                    }
                }

                // replace the session id for the session token
                sessionToken = ProcessCreator2.SetSession(usableToken, (uint)clientContext.AccessToken.SessionId);
                
                // add the client user to access the session token
                ProcessCreator2.SetExtendedPermissions(sessionToken, clientContext.AccessToken.LogonSid.Value);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown unchanged, so callers see the original
                // exception. The finally block still frees the intermediate handles.
                Log.Error("Error in getting session token. {0}", ex);
                throw;
            }
            finally
            {
                // Only the intermediate tokens are freed here; sessionToken is returned to the
                // caller. The usableToken != token test prevents freeing the same handle twice
                // when no linked token was taken.
                if (token != IntPtr.Zero)
                {
                    FreeAccessToken(token);
                }

                if (usableToken != IntPtr.Zero && usableToken != token)
                {
                    FreeAccessToken(usableToken);
                }
            }
            // On success this is the handle produced by SetSession. Ownership passes to the
            // caller.
            return sessionToken;
        }

        /// <summary>
        /// Clear all the cached accounts from the list of CloudManagedAccount
        /// </summary>
        private void ClearCloudManagedAccountCache()
        {
            // Failures are logged as warnings and not rethrown, so clearing the cache never breaks
            // the caller.
            try
            {
                Log.Verbose("Clear the cloud managed account cache");
                // The outer dictionary stays locked for the whole nested walk, so no session entry
                // can be added or removed meanwhile.
                lock (m_cloudManagedAccountSessions)
                {
                    foreach (var cloudManageAccounts in m_cloudManagedAccountSessions.Values)
                    {
                        foreach (var cloudManageAccount in cloudManageAccounts.Values)
                        {
                            // Only the cached account data is cleared; the CloudManagedAccount
                            // objects stay registered and are reused later.
                            cloudManageAccount.ClearCachedAccounts();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Failed to clear cloud managed accounts cache. {0}", e);
            }
        }

        /// <summary>
        /// Remove the CloudManagedAccount base on given sessionId
        /// </summary>
        /// <param name="sessionId"></param>
        private void RemoveCloudManagedAccount(int sessionId)
        {
            try
            {
                Log.Verbose("Remove cloud managed account session id {0}", sessionId);
                // The entry is taken out of the shared dictionary under the lock, and then every
                // account in it is disposed.
                lock (m_cloudManagedAccountSessions)
                {
                    Dictionary<string, CloudManagedAccount> cloudManageAccounts;
                    // An unknown session id leaves the dictionary unchanged and is not treated as
                    // an error.
                    if (m_cloudManagedAccountSessions.TryGetValue(sessionId, out cloudManageAccounts))
                    {
                        m_cloudManagedAccountSessions.Remove(sessionId);
                        foreach (var cloudManagedAccount in cloudManageAccounts.Values)
                        {
                            cloudManagedAccount.Dispose();
                        }

                        // The inner dictionary is cleared after disposal, so any reference still
                        // held elsewhere sees no accounts.
                        cloudManageAccounts.Clear();
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are logged at verbose level only and swallowed, so removing a session
                // never throws.
                Log.Verbose("Failed to remove cloud managed account session id {0}. {1}", sessionId, ex);
            }
        }

        /// <summary>
        /// Get the CloudManage account of the given session and user,
        /// it will be created with the identity if it doesn't exist.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="userSid"></param>
        /// <param name="identity"></param>
        /// <returns></returns>
        private CloudManagedAccount GetCloudManagedAccount(int sessionId, SecurityIdentifier userSid, WindowsIdentity identity)
        {
            // Get-or-create keyed first by session id and then by user SID string. The first call
            // for session 3 and SID S adds a new inner dictionary for 3 and a new account for S.
            // Later calls with 3 and S return that same instance, and their identity argument is
            // ignored.
            CloudManagedAccount cloudManagedAccount = null;
            Dictionary<string, CloudManagedAccount> cloudManageAccounts;
            var userSidValue = userSid.Value;

            Log.Verbose("Get cloud managed account session id {0} (sid:{1})", sessionId, userSidValue);
            lock (m_cloudManagedAccountSessions)
            {
                // When the session already has an inner dictionary, the account for this SID is
                // looked up there. It may still be missing.
                if (m_cloudManagedAccountSessions.TryGetValue(sessionId, out cloudManageAccounts))
                {
                    cloudManageAccounts.TryGetValue(userSidValue, out cloudManagedAccount);                    
                }
                else
                {
                    // A first request from a session creates and registers that session's
                    // dictionary before the account is created.
                    cloudManageAccounts = new Dictionary<string, CloudManagedAccount>();
                    m_cloudManagedAccountSessions.Add(sessionId, cloudManageAccounts);
                }
                
                // have to create a new cloud managed account if nothing is found in the list of cloud managed accounts
                // because identity provider's session identity will not determine which account is using to log on the session
                if (cloudManagedAccount == null)
                {
                    // The account is built from the identity passed on this first call and is
                    // cached for later calls from the same session and SID.
                    cloudManagedAccount = new CloudManagedAccount(identity);
                    cloudManageAccounts.Add(userSidValue, cloudManagedAccount);
                }
            }
            // The returned instance is shared by later requests from the same session and user.
            return cloudManagedAccount;
        }

        /// <summary>
        /// Get cached RunWithVaultedAccountSession base on the given process id
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        private RunWithVaultedAccountSession GetRunWithVaultedAccountSession(int processId)
        {
            // Sessions are keyed by client process id. This is how the later steps find the data
            // that GetVaultedAccounts stored.
            RunWithVaultedAccountSession session;
            lock (m_runWithVautledAccountSession)
            {
                if (!m_runWithVautledAccountSession.TryGetValue(processId, out session))
                {
                    // A process id that has no cached session makes the current step fail, because
                    // the earlier step was never run or its session was already removed.
                    throw new ZalmevikException("Missing session data");
                }
            }
            return session;
        }

        /// <summary>
        /// Cached RunWithVaultedAccountSession base on given process id.
        /// If the session is exits in the cache then it will be disposed and replace with new one.
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="session"></param>
        private void AddRunWithVaultedAccountSession(int processId, RunWithVaultedAccountSession session)
        {
            // At most one session is kept per client process id. Any previous session is disposed
            // before it is replaced.
            lock (m_runWithVautledAccountSession)
            {
                RunWithVaultedAccountSession oldSession = null;

                if (m_runWithVautledAccountSession.TryGetValue(processId, out oldSession))
                {
                    oldSession.Dispose();
                }

                // The indexer assignment both adds and replaces, so no duplicate-key exception can
                // occur here.
                m_runWithVautledAccountSession[processId] = session;
            }
        }

        /// <summary>
        /// Remove the cached RunWithVaultedAccountSession base on given process id
        /// Dispose if there's an exits RunWithVaultedAccountSession
        /// </summary>
        /// <param name="processsId"></param>
        /// <returns></returns>
        private bool RemoveRunWithVaultedAccountSession(int processsId)
        {
            // The entry is removed under the lock, but Dispose runs after the lock is released, so
            // disposal does not hold up other callers.
            RunWithVaultedAccountSession session = null;
            lock (m_runWithVautledAccountSession)
            {
                if (m_runWithVautledAccountSession.TryGetValue(processsId, out session))
                {
                    m_runWithVautledAccountSession.Remove(processsId);
                }
            }

            if (session != null)
            {
                session.Dispose();
            }

            // Returns true only when an entry existed and was removed and disposed.
            return session != null;
        }

        /// <summary>
        /// Decides whether the vaulted-account run needs Windows reauthentication and stores the
        /// result in session.AuthType. It throws AuthenticationFailureException when authentication
        /// is still required, so the caller sends a prompt instead of running.
        /// </summary>
        private void CheckAuthentication(ClientContext clientContext, RunWithVaultedAccountSession session)
        {
            // check reauthetication if it is required to use the alternate account
            var authenticationType = AgentSettings.ReauthRunWithAlternateAccount ?
                                         AuthenticationType.WindowsAuth :
                                         AuthenticationType.None;
            // check grace period for windows authentication
            if (authenticationType.HasFlag(AuthenticationType.WindowsAuth))
            {
                // The grace period is tracked per pair of terminal session id and actual user SID.
                // The same user in another session therefore has its own timer.
                var key = new Tuple<int, SerializableSid>(clientContext.SessionId, new SerializableSid(session.ActualUserSid));
                // When the grace-period handler returns true for this key, the grace period counts
                // as active and reauthentication is skipped.
                if (m_gracePeriodHandlerWindowsAuthForRunWithVaultedAcc.CheckAndAction(key, NonStatefulStopwatch.Actions.RestartTimerIfRunning, NonStatefulStopwatch.Actions.StopTimer))
                {
                    // Clears only the WindowsAuth bit. For example, WindowsAuth & ~WindowsAuth
                    // gives None, so the check below no longer throws.
                    authenticationType = authenticationType & ~AuthenticationType.WindowsAuth;

                    // In the policy the grace period is still in effect. Generate skipped reauthentication audit event
                    ServerAudit.SendWindowsAuthenticationSkipped(m_roleProvider, clientContext.SessionId, session.ActualUserSid, Properties.Resources.WindowsAuthSkipGracePeriodSession);
                }
            }
            
            // Stored on the session so AuthenticateRunWithVaultedAccount, the grace-timer start
            // and the audits all see the decided type.
            session.AuthType = authenticationType;
            if (session.AuthType.HasFlag(AuthenticationType.WindowsAuth))
            {
                // The exception carries the client user's SAM name, error code 0, the required
                // type and the key parameters and a new IV. The client uses these to encrypt its
                // credentials for AuthenticateRunWithVaultedAccount.
                var user = GetActualSamName(session.UserToken);
                var publicKey = g_provider.ExportParameters(true);
                throw new AuthenticationFailureException(user, 0, (ushort)session.AuthType, string.Empty, new AuthenticationPackage.EncryptProperty
                {
                    PublicKeyExponent = publicKey.Exponent,
                    PublicKeyModulus = publicKey.Modulus,
                    IV = DataProtector.GetInitialVector()
                });
            }
        }

        /// <summary>
        /// Runs the stored command under the selected vaulted account. It checks out the password,
        /// builds a token, starts the process and always checks the password back in. It removes
        /// the session only on success. Failures become a reply with an audit, not an exception.
        /// </summary>
        private RunWithVaultedAccountReply RunWithVaultedAccount(ClientContext clientContext,
                                                                 RunWithVaultedAccountSession session)
        {
            // Feature switches are checked first. These early failures return without an audit and
            // leave the cached session in place.
            if (!AgentSettings.IdentityPlatformEnabled)
            {
                return new RunWithVaultedAccountReply
                {
                    Success = false,
                    ErrorMessage = Properties.Resources.ErrorIdentityPlatformNotEnabled
                };
            }

            if (!AgentSettings.EnableRunWithAlternateAccount)
            {
                return new RunWithVaultedAccountReply
                {
                    Success = false,
                    ErrorMessage = Properties.Resources.ErrorRunWithAlternateAccountNotEnabled
                };
            }

            // The cloud account is looked up by client session id and actual user SID, and is
            // created from the user's identity if missing.
            var cloudManagedAccount = GetCloudManagedAccount(clientContext.SessionId,
                                                             session.ActualUserSid,
                                                             session.UserToken.WindowsIdentity);
            // cache tenant for use in audit.
            session.Tenant = cloudManagedAccount.Tenant;

            // The account name is captured once for the log messages and the success audit.
            var selectedAccount = session.SelectedAccount;
            var accountForLog = selectedAccount.Name;

            // The outer try catches every failure, including checkout errors and the wrapped
            // exception rethrown from the inner catch. It turns each into a failure audit and
            // reply.
            try
            {
                string checkoutId = null;
                // checkoutId identifies this checkout. The inner finally returns it with
                // CheckinPassword once the checkout has succeeded.
                var password = cloudManagedAccount.CheckoutPassword(selectedAccount.ID, out checkoutId);
                var token = IntPtr.Zero;
                try
                {
                    // GetSessionToken hands ownership of the returned handle to this method; the
                    // inner finally frees it.
                    token = GetSessionToken(clientContext,
                                                selectedAccount.UserName,
                                                selectedAccount.DomainName,
                                                password);
                    var commandLine = string.Empty;
                    var arguments = string.Empty;
                    // Resolves the command line and arguments used to launch the application from
                    // the stored application and arguments.
                    ApplicationHelper.GetAssociateCommand(session.Application, session.Arguments, out commandLine, out arguments);

                    // Because user already use the alternate account to logon the host,
                    // it shouldn't fail due to insufficient privileges,
                    // Have to generate the event when there's exception because it run under client account.
                    int processId;
                    // The process is started on the session's desktop and working directory, with
                    // the client process id passed through.
                    IntPtr hProcess;
                    // The process is started with the token of the vaulted account and placed on
                    // the caller's desktop. The token is freed in the finally block below.
                    var result = ProcessCreator2.StartWithToken(token,
                                                        commandLine,
                                                        arguments,
                                                        session.DesktopName,
                                                        session.StartIn,
                                                        null,
                                                        clientContext.ProcessId,
                                                        false,
                                                        false,
                                                        IntPtr.Zero,
                                                        IntPtr.Zero,
                                                        IntPtr.Zero,
                                                        IsConnected,
                                                        null,
                                                        out processId,
                                                        out hProcess);
                    // Format placeholders are swapped in order: {0} is the result and {1} is the
                    // account name.
                    Log.Verbose("Started process with vaulted account {1}, process id: {0}", result, accountForLog);

                    // time stamp grace period for windows auth
                    if (session.AuthType.HasFlag(AuthenticationType.WindowsAuth))
                    {
                        // The grace timer starts only when Windows reauthentication was required
                        // for this run, and only after the process started. A later request from
                        // the same session and user within the period can then skip
                        // reauthentication.
                        var key = new Tuple<int, SerializableSid>(clientContext.SessionId, new SerializableSid(session.ActualUserSid));
                        m_gracePeriodHandlerWindowsAuthForRunWithVaultedAcc.Action(key, NonStatefulStopwatch.Actions.StartTimer);
                    }
                }
                catch (Exception e)
                {
                    // capture the exception then throws to check-in checkout id
                    throw new ZalmevikException(SafeFormat.Format(Properties.Resources.ErrorRunWithAlternateAccount,
                                                                  e.Message));
                }
                finally
                {
                    // always check-in the checkout id
                    cloudManagedAccount.CheckinPassword(checkoutId);

                    // The token is freed after check-in, on both success and failure.
                    if (token != IntPtr.Zero)
                    {
                        FreeAccessToken(token);
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the session stays cached, so the client can still retry or remove it
                // explicitly.
                Log.Error("Failed to run application with vaulted account. {0}", e);
                // The failure audit uses the session's SID, command, account name and tenant.
                SendRunWithVaultedAccountFailure(session, clientContext.SessionId, e.Message);

                return new RunWithVaultedAccountReply
                {
                    Success = false,
                    ErrorMessage = e.Message
                };
            }

            // almost done, remove the session
            RemoveRunWithVaultedAccountSession(clientContext.ProcessId);
            // The success audit records whether Windows reauthentication was part of this run.
            ServerAudit.SendRunWithVaultedAccountSuccess(m_roleProvider,
                                               session.ActualUserSid,
                                               clientContext.SessionId,
                                               session.Command,
                                               accountForLog,
                                               session.Tenant,
                                               session.AuthType.HasFlag(AuthenticationType.WindowsAuth));

            // Only this path reports success; every failure returns earlier with Success false.
            return new RunWithVaultedAccountReply
            {
                Success = true
            };
        }

        /// <summary>
        /// First step of the vaulted-account flow. It validates the settings, lists the accounts
        /// available to the caller and caches a new session under the client process id for the
        /// next steps.
        /// </summary>
        private GetVaultedAccountsReply GetVaultedAccounts(ClientContext clientContext,
                                                           GetVaultedAccountsRequest request)
        {
            if (!AgentSettings.IdentityPlatformEnabled)
            {
                return new GetVaultedAccountsReply
                {
                    Success = false,
                    ErrorMessage = Properties.Resources.ErrorIdentityPlatformNotEnabled
                };
            }

            // The actual user SID decides which cached cloud account is used and is recorded in
            // every audit below.
            var actualUser = GetActualUser(clientContext.AccessToken);
            // Builds the command text for audits. For example, Application "app.exe" with
            // Arguments "a.txt" gives "app.exe a.txt"; empty arguments give just "app.exe".
            var command = !string.IsNullOrEmpty(request.Arguments) ? SafeFormat.Format("{0} {1}", request.Application, request.Arguments) : request.Application;
            // Unlike the identity-platform check above, a disabled alternate-account feature is
            // audited, with an empty account and tenant.
            if (!AgentSettings.EnableRunWithAlternateAccount)
            {
                ServerAudit.SendRunWithVaultedAccountFailure(m_roleProvider,
                                                   actualUser,
                                                   clientContext.SessionId,
                                                   command,
                                                   string.Empty,
                                                   string.Empty,
                                                   Properties.Resources.ErrorRunWithAlternateAccountNotEnabled,
                                                   false);
                return new GetVaultedAccountsReply
                {
                    Success = false,
                    ErrorMessage = Properties.Resources.ErrorRunWithAlternateAccountNotEnabled
                };
            }

            // This lookup is outside the try, so an exception thrown while creating the account
            // leaves this method instead of becoming a failure reply.
            var cloudManagedAccount = GetCloudManagedAccount(clientContext.SessionId, actualUser, clientContext.AccessToken.WindowsIdentity);
            try
            {

                // An empty list is a failure; no session is cached, so the later steps cannot find
                // one for this process.
                var accounts = cloudManagedAccount.GetDashAAccounts();
                if (accounts.Count == 0)
                {
                    ServerAudit.SendRunWithVaultedAccountFailure(m_roleProvider,
                                                       actualUser,
                                                       clientContext.SessionId,
                                                       command,
                                                       string.Empty,
                                                       cloudManagedAccount.Tenant,
                                                       Properties.Resources.ErrorNoAlternateAccounts,
                                                       false);
                    return new GetVaultedAccountsReply
                    {
                        Success = false,
                        ErrorMessage = Properties.Resources.ErrorNoAlternateAccounts
                    };
                }

                // A fresh session holds the tenant and request values. Adding it under the client
                // process id disposes and replaces any earlier session from the same process.
                var session = new RunWithVaultedAccountSession ();
                session.Tenant = cloudManagedAccount.Tenant;
                session.StoreValues(request);
                AddRunWithVaultedAccountSession(clientContext.ProcessId, session);

                return new GetVaultedAccountsReply
                {
                    Success = true,
                    Accounts = accounts
                };
            }
            catch (Exception e)
            {
                // Errors from listing accounts or caching the session are audited with the tenant
                // and returned as a failure reply.
                Log.Error("Failed to get vaulted accounts. {0}", e);
                ServerAudit.SendRunWithVaultedAccountFailure(m_roleProvider,
                                                   actualUser,
                                                   clientContext.SessionId,
                                                   command,
                                                   string.Empty,
                                                   cloudManagedAccount.Tenant,
                                                   e.Message,
                                                   false);
                return new GetVaultedAccountsReply
                {
                    Success = false,
                    ErrorMessage = e.Message
                };
            }
        }

        /// <summary>
        /// Second step, after the client has chosen an account. It completes the cached session
        /// with the caller's token and choice, then checks authentication and either runs or asks
        /// for reauthentication.
        /// </summary>
        private RunWithVaultedAccountReply RunWithVaultedAccount(ClientContext clientContext,
                                                                 RunWithVaultedAccountRequest request)
        {
            RunWithVaultedAccountSession session = null;
            try
            {
                // Fails with an exception when GetVaultedAccounts did not cache a session for this
                // process. The session is then still null, so no failure audit is sent.
                session = GetRunWithVaultedAccountSession(clientContext.ProcessId);
                // The caller's token is kept on the session. CheckAuthentication and a later
                // reauthentication use it to name the user.
                session.UserToken = clientContext.AccessToken;
                session.ActualUserSid = GetActualUser(clientContext.AccessToken);
                // Copies this request's values, such as the selected account, onto the session
                // before the authentication decision.
                session.StoreValues(request);

                // check required authentication, it throws if any authentication is required
                CheckAuthentication(clientContext, session);
                // Runs immediately when no authentication is needed. RunWithVaultedAccount reports
                // its own failures in its reply.
                return RunWithVaultedAccount(clientContext, session);
            }
            catch (AuthenticationFailureException ex)
            {
                // The session stays cached with its AuthType set, so
                // AuthenticateRunWithVaultedAccount can resume from it. Success stays false in
                // this reply.
                return new RunWithVaultedAccountReply
                {
                    AuthType = (AuthenticationType)ex.AuthType,
                    EncryptProperty = ex.EncryptProperty,
                    User = ex.User
                };
            }
            catch (Exception e)
            {
                // Covers a missing session and any other error before the run. The audit is
                // skipped when the session was not found.
                Log.Error("Failed to run application with vaulted account. {0}", e);
                SendRunWithVaultedAccountFailure(session, clientContext.SessionId, e.Message);
                return new RunWithVaultedAccountReply
                {
                    Success = false,
                    ErrorMessage = e.Message
                };                
            }
        }
        
        /// <summary>
        /// Third step. It checks the encrypted credentials the client sent back after a
        /// reauthentication prompt, then resumes the run from the cached session.
        /// </summary>
        private AuthenticateRunWithVaultedAccountReply AuthenticateRunWithVaultedAccount(ClientContext clientContext, AuthenticateRunWithVaultedAccountRequest request)
        {
            RunWithVaultedAccountSession session = null;
            AuthenticateRunWithVaultedAccountReply reply;
            try
            {
                session = GetRunWithVaultedAccountSession(clientContext.ProcessId);
                // The same exported key parameters decrypt the incoming package and are sent back
                // again if another attempt is needed.
                var publicKey = g_provider.ExportParameters(true);

                // Decrypt Kerberos Authentication Package with Agent's private key
                using (var package = AuthenticationPackage.DecryptAuthPackage(request.KerberosAuthentication, publicKey))
                {
                    var requiredAuthType = session.AuthType;
                    var stillPass = true;
                    var lastError = 0;
                    // Credentials are checked only when the stored AuthType includes WindowsAuth;
                    // otherwise the run continues directly. The bitwise test is equivalent to
                    // HasFlag.
                    if (((int) requiredAuthType & (int) AuthenticationType.WindowsAuth) == (int) AuthenticationType.WindowsAuth 
                        && !Authenticate(clientContext, package, session.ActualUserSid, out stillPass, out lastError))
                    {
                        // Uses the system message for a nonzero lastError, for example a logon
                        // failure code. When no code was returned it uses the generic
                        // authentication-failed resource.
                        var msg = lastError != 0
                                      ? new Win32Exception(lastError).Message
                                      : Properties.Resources.ErrorAuthenticationFailed;

                        // When Authenticate reports stillPass false, the exception carries None as
                        // the auth type, so the reply no longer asks for Windows authentication.
                        if (!stillPass)
                        {
                            requiredAuthType = AuthenticationType.None;
                        }

                        var user = GetActualSamName(session.UserToken);
                        // lastError becomes the reply's LastErrorCode, and msg becomes the
                        // exception message used in the audit.
                        throw new AuthenticationFailureException(user, lastError, Convert.ToUInt16(requiredAuthType), 
                                                                 string.Empty, 
                                                                 new AuthenticationPackage.EncryptProperty
                                                                     {
                                                                         PublicKeyExponent = publicKey.Exponent,
                                                                         PublicKeyModulus = publicKey.Modulus,
                                                                         IV = DataProtector.GetInitialVector()
                                                                     }, msg);
                    }
                }

                // The resumed run uses the session's stored AuthType. When WindowsAuth was
                // included, a successful run starts the grace timer.
                var runWithVaultedAccountReply = RunWithVaultedAccount(clientContext, session);
                if (runWithVaultedAccountReply.Success)
                {
                    reply = new AuthenticateRunWithVaultedAccountReply
                    {
                        Success = true
                    };
                }
                else
                {
                    // A failed run is turned into an exception so it gets the catch below and its
                    // reply shape.
                    throw new ZalmevikException(runWithVaultedAccountReply.ErrorMessage);
                }
            }
            catch (Exception e)
            {
                // For authentication failures the audit message is wrapped in the reauthentication
                // resource; other failures are audited with the raw message.
                var errorMsg = e.Message;
                var authException = e as AuthenticationFailureException;
                // Authentication failures produce a reply with the user, the auth type, the error
                // code and the encryption parameters, so the client can try again. Success stays
                // false and ErrorMessage is not set.
                if (authException != null)
                {
                    errorMsg = SafeFormat.Format(Properties.Resources.ErrorReauthentication, e.Message);
                    reply = new AuthenticateRunWithVaultedAccountReply
                    {
                        User = authException.User,
                        AuthType = (AuthenticationType) authException.AuthType,
                        LastErrorCode = authException.ErrorCode,
                        EncryptProperty = authException.EncryptProperty
                    };
                }
                else
                {
                    reply = new AuthenticateRunWithVaultedAccountReply
                    {
                        Success = false,
                        ErrorMessage = e.Message
                    };
                }

                // Sent for both kinds of failure. Nothing is sent when the session lookup itself
                // failed, because session is still null.
                SendRunWithVaultedAccountFailure(session, clientContext.SessionId, errorMsg);
            }
            return reply;            
        }

        /// <summary>
        /// Remove the RunWithVaultedAccountSession from service cache base on the process id
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private RemoveRunWithVaultedAccountSessionReply RemoveRunWithVaultedAccountSession(
            ClientContext clientContext,
            RemoveRunWithVaultedAccountSessionRequest request)
        {
            // Success stays false when there was no session for this process or when removing it
            // threw.
            var success = false;
            try
            {
                // Sessions are keyed by the connected client's process id, so a client can only
                // remove its own pending session.
                success = RemoveRunWithVaultedAccountSession(clientContext.ProcessId);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the client always receives a reply.
                Log.Error("Cannot remove the RunAs session. {0}", e);
            }

            // The request body is not read; the client context alone decides which session to
            // remove.
            var reply = new RemoveRunWithVaultedAccountSessionReply
                {
                    Success = success
                }; 
            return reply;
        }

        private void SendRunWithVaultedAccountFailure(RunWithVaultedAccountSession session, int sessionId, string errorMessage)
        {
            // Without a session there is no user or command to report, so no audit is sent. A
            // missing SelectedAccount is reported as an empty account name.
            if (session != null)
            {
                ServerAudit.SendRunWithVaultedAccountFailure(m_roleProvider,
                                                   session.ActualUserSid,
                                                   sessionId,
                                                   session.Command,
                                                   session.SelectedAccount != null ? session.SelectedAccount.Name : string.Empty,
                                                   session.Tenant,
                                                   errorMessage, 
                                                   session.AuthType.HasFlag(AuthenticationType.WindowsAuth));
            }            
        }

        /// <summary>
        /// Get run with vaulted account current grace period status
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private GetRunWithVaultedAccGracePeriodStatusReply GetRunWithVaultedAccountGracePeriodStatus(ClientContext clientContext, GetRunWithVaultedAccGracePeriodStatusRequest request)
        {
            // Reports the remaining grace time for keys whose session id matches the caller's,
            // whatever the user SID.
            var reply = new GetRunWithVaultedAccGracePeriodStatusReply
            {
                WindowsAuthGracePeriodRemainingTime = m_gracePeriodHandlerWindowsAuthForRunWithVaultedAcc.GetRemainingGracePeriod(key => key.Item1 == clientContext.SessionId)
            };
            return reply;
        }

        /// <summary>
        /// Clear run with vaulted account grace period cache
        /// </summary>
        /// <param name="clientContext"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private ClearRunWithVaultedAccGracePeriodCacheReply ClearRunWithVaultedAccountGracePeriodCache(ClientContext clientContext, ClearRunWithVaultedAccGracePeriodCacheRequest request)
        {
            // Removes every grace-period entry for the caller's session id, for all user SIDs, so
            // the next vaulted run in this session requires reauthentication again.
            m_gracePeriodHandlerWindowsAuthForRunWithVaultedAcc.Remove(key => key.Item1 == clientContext.SessionId);
            return new ClearRunWithVaultedAccGracePeriodCacheReply();
        }
        #endregion
    }
}
