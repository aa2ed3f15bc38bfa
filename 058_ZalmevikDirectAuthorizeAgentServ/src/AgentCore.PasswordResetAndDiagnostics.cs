/*
 * Serves the agent's self-service account requests (forgot password and account unlock), proxy
 * credential storage and diagnostic snapshots. CreateAccountOperation fills in a missing SID from
 * the user name. It reports local accounts through an audit event and the reply, and for domain
 * accounts opens an MFA session whose CloudHttpService matches the operation.
 * StartAuthenticationForPasswordReset and StartAuthenticationForUnlock later depend on that
 * session.Service being set. Shared agent state is read under locks: m_stateMutex for state and
 * role provider, and m_logonInfo, m_sessions and m_recentLogons for their own collections. Each
 * diagnostics reply is built from those copies.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Security.Principal;
using System.Text;
using CallResponse = Zalmevik.DirectAuthorize.Agent.Common.RestResponses.CallResponse;
using RemoveProxyCredentialsReply = Zalmevik.DirectAuthorize.Agent.Common.RemoveProxyCredentialsReply;
using RemoveProxyCredentialsRequest = Zalmevik.DirectAuthorize.Agent.Common.RemoveProxyCredentialsRequest;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    using Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;
    using StartAuthenticationReply = Zalmevik.DirectAuthorize.Agent.Common.StartAuthenticationReply;
    using StartAuthenticationRequest = Zalmevik.DirectAuthorize.Agent.Common.StartAuthenticationRequest;
    using KeyType = Zalmevik.DirectAuthorize.Common.DPAPICrypt.KeyType;

    public partial class AgentCore : IDisposable, IAgentState
    {
        /// <summary>
        /// Holds m_stateMutex while waiting up to AgentSettings.InitializationTimeout for the state
        /// to leave Stopped, then reads state and role provider together. Succeed is true only when
        /// the wait did not time out and the state is not Rescue. In the other two cases State and
        /// RoleProvider are still filled in for the caller.
        /// </summary>
        private CheckStatus CheckAgentStatus()
        {
            CheckStatus status = new CheckStatus
            {
                Succeed = false
            };

            bool timeout = false;

            lock (m_stateMutex)
            {
                // WaitForCondition gets the same object that is locked here, and a true result is
                // treated as a timeout below.
                timeout = Utilities.WaitForCondition(m_stateMutex, () => m_currentState != AgentState.Stopped,
                    AgentSettings.InitializationTimeout);

                // State and role provider are copied inside one locked section, so the pair the
                // caller gets belongs to one moment.
                status.State = m_currentState;
                status.RoleProvider = m_roleProvider;
            }

            // A timeout may leave State as Stopped, and that state goes into the log message. A
            // Rescue state without a timeout logs a warning instead; both leave Succeed false.
            if (timeout)
            {
                Log.Verbose("Agent initializing timed out, falling back to rescue mode because the agent is in {0} state",
                    status.State);
            }
            else if (status.State == AgentState.Rescue)
            {
                Log.Warning("Rescue mode for MFA login.");
            }
            else
                status.Succeed = true;

            return status;
        }

        private string GetUpnName(IUserName user)
        {
            if (user.OriginalUserName.Contains('@')
                && user.OriginalUserName.Split('@').Last().Contains('.'))
            {
                return user.OriginalUserName;
            }
            else
            {
                try
                {
                    // Only a backslash-qualified UserName is resolved through SamName and the SID
                    // overload. Any exception there is logged and the plain UserName is returned.
                    if (user.UserName.Contains('\\'))
                    {
                        SamName samName = new SamName(user.UserName);
                        return GetUpnName(samName, (SecurityIdentifier) user.UserSid);
                    }
                }
                catch (Exception ex)
                {
                    Log.Verbose("Unable to get the samName for {0}: {1}", user.UserSid, ex);
                }

                return user.UserName;
            }
        }

        /// <summary>
        /// Validates the request and resolves a missing SID. Local accounts are audited as failures
        /// and flagged in the reply, while domain accounts get an MFA session bound to a
        /// password-reset or unlock cloud service. The reply carries the new session id, which is
        /// null for local accounts.
        /// </summary>
        private AgentMessage CreateAccountOperation(ClientContext clientContext, AccountOperationRequest request)
        {
            Log.Verbose("CreateAccountOperation: {0}", request);

            // An empty UserName is rejected before any lookup or audit happens.
            if (String.IsNullOrEmpty(request.UserName))
                throw new ArgumentException("UserName in request may not null or empty", "request.UserName");

            //If SID is not set, try to get SID based on UserName
            if (request.UserSid == null || request.UserSid.Value == null)
            {
                const string localComputer = "";
                // The SID lookup starts from OriginalUserName, not UserName. The request's UserSid
                // and UserName are then overwritten with the resolved values, so every later step
                // uses them.
                SamName samName = new SamName(request.OriginalUserName);

                string upnName = samName.ToUpn(null);
                var sidName = Account.LookupAccountName(localComputer, upnName);

                request.UserSid = new SerializableSid(sidName);
                request.UserName = upnName;
                Log.Verbose("SID is not available, resolve {0} to Upn {1} and SID {2}", request.UserName, upnName, sidName);
            }


            String sessionId = null;
            // Starts as a domain account. The local-account branch below sends a reset or unlock
            // failure audit matching the operation, then clears this flag.
            bool forDomainAccount = true;

            // check if it is local account
            if (Account.IsSidLocalAccount(request.UserSid.Value))
            {
                if (request.Operation == AccountOperationRequest.OperationType.ForgotPassword)
                {
                    ServerAudit.SendPasswordResetFailureEvent(m_roleProvider, (SecurityIdentifier)request.UserSid, clientContext.SessionId,
                        request.UserName, "User is a local user");
                    Log.Verbose("No Forgot password is allowed for local user {0}", request.UserName);
                }
                else
                {
                    ServerAudit.SendAccountUnlockFailureEvent(m_roleProvider, (SecurityIdentifier)request.UserSid, clientContext.SessionId,
                        request.UserName, "User is a local user");
                    Log.Verbose("No account unlock is allowed for local user {0}", request.UserName);
                }
                // Local accounts do not throw. The reply goes back with IsLocalAccount true and no
                // session id, and no MFA session is created.
                forDomainAccount = false;
            }

            // The check runs even for local accounts. Its RoleProvider is used below for connector
            // status whether or not Succeed is true; here the result only adds a log line in
            // zoneless mode.
            CheckStatus status = CheckAgentStatus();

            if (status.Succeed)
            {
                if (status.State == AgentState.ZonelessMfa)
                {
                    Log.Verbose("Zoneless mode for forgot password");
                }
            }

            if (forDomainAccount)
            {
                MfaSession session = null;
                // The UPN is passed as a lambda, so the choice between GetOriginalUserName and
                // GetUpnName follows ForceToEnterExplicitUPN and runs only when the MfaUser asks
                // for it.
                MfaUser user = new MfaUser(request.UserSid.Value, CreateSamName(request.UserName),
                    () => AgentSettings.ForceToEnterExplicitUPN
                        ? GetOriginalUserName(request.UserSid.Value)
                        : GetUpnName(request));


                // TryCreateMfaSession fills sessionId by ref. If it fails, the whole request ends
                // with an exception and no reply is built.
                if (TryCreateMfaSession(user, clientContext.ProcessId, ref sessionId, out session))
                {
                    // The default type is password reset. Unlock switches the type and leaves
                    // entityObj null, so analytics data is only built for password reset.
                    CloudHttpService.Type type = CloudHttpService.Type.selfservicepasswordreset;
                    AnalyticsData entityObj = null;
                    if (request.Operation == AccountOperationRequest.OperationType.Unlock)
                        type = CloudHttpService.Type.selfserviceunlock;
                    else
                    {
                        //for password reset, the session analytics data is collected
                        bool isRemote = false;
                    
                        try 
                        {
                            // If the remote-session query throws, isRemote stays false and the
                            // source host falls back to the local host entity name.
                            isRemote = TSSessionInfo.IsRemote(clientContext.SessionId);
                        }
                        catch (Exception ex) 
                        {
                            Log.Verbose("Failed to get the remote information: {0}", ex);
                        }

                        var sourceHostAddress = GetRDPSourceHost(clientContext.SessionId);
                        // Joins domain and machine name with a backslash, for example CORP and
                        // WS01 give "CORP\WS01". It is used as entity_name, and as source_host
                        // when the session is not remote.
                        string hostentityname = AgentSettings.Domain + "\\" + System.Environment.MachineName;
                        entityObj = new AnalyticsData()
                        {
                            type_id = "DirectAuthorize - Windows",
                            session_id = ServerAudit.GetDASessionID(clientContext.SessionId),
                            entity_type = "selfservicepasswordreset",
                            entity_name = hostentityname,
                            source_host = isRemote ?  sourceHostAddress: hostentityname,
                            device_type = AgentSettings.DeviceType(),
                        };
                    }

                    // The start-authentication handlers call through this service, so a session
                    // created here must have it assigned before they run.
                    session.Service = new CloudHttpService(type, status.RoleProvider.GetConnectorStatus(), entityObj, false);
                }
                else
                {
                    throw new Exception("Failed to create MFA session.");
                }
            }

            AgentMessage msg = new AccountOperationReply()
            {
                SessionId = sessionId,
                IsLocalAccount = (!forDomainAccount)
            };

            return msg;
        }


        /// <summary>
        /// Resets session.Success first, so every failure path leaves it false. Success is set only
        /// when the cloud returns at least one challenge. The reply puts the result in a different
        /// field per outcome: AuthenticationResponse on a normal return, ChallengeResponse when a
        /// StartAuthenticationException is caught, and all fields null for any other exception.
        /// </summary>
        private AgentMessage StartAuthenticationForPasswordReset(ClientContext clientContext,
            StartAuthenticationRequest request, MfaSession session)
        {
            try
            {
                session.Success = false;
                //get authentication response to start authenication
                var res =
                     session.Service.StartAuthenticationForPasswordReset(session.User, null);

                IRoleProvider roleProvider;
                // The role provider is read under m_stateMutex so the one in use is taken from a
                // locked read.
                lock (m_stateMutex)
                {
                    roleProvider = m_roleProvider;
                }

                // Pushes the connector status the service just observed into the role provider, so
                // later GetConnectorStatus calls and diagnostics reflect it.
                roleProvider.UpdateConnectorStatus(session.Service.ConnectorStatus);

                if (res.Result.Challenges != null && res.Result.Challenges.Count() > 0)
                {
                    session.Success = true;
                }
                else
                {
                    // With no challenges, a Summary of "ForgotPasswordLock" maps to the
                    // maximum-attempts reason and any other summary maps to the not-initialized
                    // reason. That message is returned to the client and also sent as the failure
                    // audit reason.
                    res.Message = (res.Result.Summary == "ForgotPasswordLock")
                        ? Properties.Resources.ReasonPasswordResetMaximumAttempt
                        : Properties.Resources.ReasonPasswordResetNotInit;

                    // Failure audit
                    ServerAudit.SendPasswordResetFailureEvent(m_roleProvider, session.User.Sid, clientContext.SessionId,
                        session.User.Upn, res.Message);
                }
                return new StartAuthenticationReply
                {
                    AuthenticationResponse = res,
                    CallResponse = null,
                    ChallengeResponse = null
                };
            }
            catch (CloudHttpService.StartAuthenticationException ex)
            {
                // This exception carries its own start response, which is returned in
                // ChallengeResponse with AuthenticationResponse null, after auditing the exception
                // message.
                Log.Warning("Start Authentication has error: {0}", ex);
                ServerAudit.SendPasswordResetFailureEvent(m_roleProvider, session.User.Sid, clientContext.SessionId,
                    session.User.Upn, ex.Message);
                return new StartAuthenticationReply
                {
                    AuthenticationResponse = null,
                    CallResponse = null,
                    ChallengeResponse = ex.StartAuthenticationResponse
                };
            }
            catch (Exception e)
            {
                // Any other failure is audited with the generic no-challenge reason and returns a
                // reply whose fields are all null.
                Log.Error("Failed start authentication for password reset, {0}", e);
                ServerAudit.SendPasswordResetFailureEvent(m_roleProvider, session.User.Sid, clientContext.SessionId,
                    session.User.Upn, Properties.Resources.ReasonNoChallenge);

                return new StartAuthenticationReply
                {
                    AuthenticationResponse = null,
                    CallResponse = null,
                    ChallengeResponse = null
                };
            }
        }

        /// <summary>
        /// Unlike password reset, success here does not depend on the content of the response. Any
        /// normal return from the service sets Success and returns the response in
        /// ChallengeResponse. Any exception leaves Success false, audits an unlock failure and
        /// returns null fields.
        /// </summary>
        private AgentMessage StartAuthenticationForUnlock(ClientContext clientContext,
            StartAuthenticationRequest request, MfaSession session)
        {
            try
            {
                session.Success = false;
                //get authentication response to start authenication
                var res =
                    session.Service.StartAuthenticationForUnlock(session.User, null);

                IRoleProvider roleProvider;
                lock (m_stateMutex)
                {
                    roleProvider = m_roleProvider;
                }

                roleProvider.UpdateConnectorStatus(session.Service.ConnectorStatus);
                session.Success = true;

                return new StartAuthenticationReply
                {
                    AuthenticationResponse = null,
                    CallResponse = null,
                    ChallengeResponse = res
                };
            }
            catch (Exception e)
            {
                Log.Error("Failed start authentication for user unlock, {0}", e);
                ServerAudit.SendAccountUnlockFailureEvent(m_roleProvider, session.User.Sid, clientContext.SessionId,
                    session.User.Upn, Properties.Resources.ReasonNoChallenge);

                return new StartAuthenticationReply
                {
                    AuthenticationResponse = null,
                    CallResponse = null,
                    ChallengeResponse = null
                };
            }
        }

        private SaveProxyCredentialsReply SaveProxyCredentials(ClientContext clientContext, SaveProxyCredentialsRequest request)
        {
            // A null or empty user name is treated as a request to delete the stored credential
            // for that proxy URL rather than to save one.
            if(!String.IsNullOrEmpty(request.UserName))
                CloudConfig.WriteProxyCredential(request.ProxyUrl, request.UserName, request.EncryptedPassword);
            else
                CloudConfig.RemoveProxyCredential(request.ProxyUrl);

            return new SaveProxyCredentialsReply();
        }

        /// <summary>
        /// Looks up the stored credential by proxy URL and disposes it after use. When none exists,
        /// the reply keeps its default empty fields.
        /// </summary>
        private LoadProxyCredentialsReply LoadProxyCredentials(ClientContext clientContext, LoadProxyCredentialsRequest request)
        {
            var reply = new LoadProxyCredentialsReply();
            using (Credential credential = CredentialManager.ReadCredential(request.ProxyUrl))
            {
                if (credential != null)
                {
                    reply.UserName = credential.UserName;
                    // The password is only returned when asked for, and only as DPAPI output made
                    // with KeyType.Users, with DPAPICrypt.Entropy passed for both entropy
                    // arguments.
                    if(request.WithPassword)
                        reply.EncryptedPassword = DPAPICrypt.Encrypt(KeyType.Users,
                            credential.Password, DPAPICrypt.Entropy, DPAPICrypt.Entropy);
                }
            }

            return reply;
        }

        /// <summary>
        /// Removes the credential for the URL and returns an empty reply.
        /// </summary>
        private RemoveProxyCredentialsReply RemoveProxyCredentials(ClientContext clientContext, RemoveProxyCredentialsRequest request)
        {
            CloudConfig.RemoveProxyCredential(request.ProxyUrl);
            return new RemoveProxyCredentialsReply();
        }

        /// <summary>
        /// Builds a snapshot of logon infos, sessions with their desktops, binding cache, MFA,
        /// alternative MFA text, PowerShell sessions and local account management. Each shared
        /// collection is copied under its own lock before the copy is processed.
        /// </summary>
        private GetDiagnosticsReply GetDiagnostics(ClientContext clientContext, GetDiagnosticsRequest request)
        {
            List<LogonInfoDiagnostics> logonInfoList = new List<LogonInfoDiagnostics>();
            List<LogonInfo> logoninfos;
            lock (m_logonInfo)
            {
                // Copies the values and releases the lock, so the grouping and mapping below run
                // without holding m_logonInfo.
                logoninfos = new List<LogonInfo>(m_logonInfo.Values);
            }

            // group the loginfo by DZLOGONID
            logoninfos = logoninfos.GroupBy(info => info.DzLogonId)
                .Select(group => group.First()).ToList();

            // After grouping, only the first entry per DzLogonId remains. For example, three logon
            // infos with two sharing a DzLogonId yield two diagnostics entries.
            foreach (var logonInfo in logoninfos)
            {
                logonInfoList.Add(new LogonInfoDiagnostics()
                {
                    DzLogonId = logonInfo.DzLogonId,
                    LogonGuid = logonInfo.LogonGuid,
                    BaseLogonId = logonInfo.BaseLogonId,
                    BaseSamName = logonInfo.BaseSamName,
                    ElevatedAccount = CreateSerializableElevatedAccount(logonInfo.ElevatedAccount),
                    RoleReference = logonInfo.RoleReference,
                    NetworkRoleReferences = logonInfo.NetworkRoleReferences,
                    ShouldAudit = logonInfo.ShouldAudit,
                });
            }

            List<SessionDiagnostics> sessionList = new List<SessionDiagnostics>();
            DateTime now;

            lock (m_sessions)
            {
                // The timestamp is taken while m_sessions is locked, so CurrentUtcTime matches the
                // session snapshot reported with it.
                now = DateTime.UtcNow;

                foreach (var session in m_sessions.Values)
                {
                    var desktopList = new List<DesktopDiagnostics>();
                    foreach (var desktop in session.Desktops)
                    {
                        // A desktop without LogonInfo reports null role references and Luid.Empty
                        // as its logon id.
                        desktopList.Add(new DesktopDiagnostics()
                        {
                            DesktopName = desktop.Name,
                            DesktopGuid = desktop.DesktopGuid,
                            RoleReference = desktop.LogonInfo == null ? null : desktop.LogonInfo.RoleReference,
                            NetworkRoleReferences = desktop.LogonInfo == null ? null : desktop.LogonInfo.NetworkRoleReferences,
                            DzLogonId = desktop.LogonInfo == null ? Luid.Empty : desktop.LogonInfo.DzLogonId,
                            AlwaysAudit = desktop.AlwaysAudit,
                            AuditNow = desktop.AuditNow,
                            WithUAC = desktop.UseRestrictedToken,
                            MapNetworkDrive = desktop.MapNetworkDrive
                        });
                    }

                    sessionList.Add(new SessionDiagnostics()
                    {
                        SessionId = session.SessionId,
                        SamName = session.SamName,
                        LogonType = session.LogonType,
                        AlwaysAudit = session.AlwaysAudit,
                        DesktopList = desktopList
                    });
                }
            }

            BindingDiagnostics bindingDiagnostics = BindingCache.GetDiagnostics();
            MfaDiagnostics mfaDiagnostics = GetMfaDiagnostics();

            // A tenant counts as present when either the current tenant or the last accessed
            // tenant is known.
            bool hasMfaTenant = mfaDiagnostics != null &&
                                (mfaDiagnostics.Tenant != null || mfaDiagnostics.LastAccessTenant != null);

            // The RADIUS diagnostic text comes first in the string, followed by a line naming the
            // elevation MFA source.
            var alternativeMfaSource = new RadiusAuthentication();
            StringBuilder sb = new StringBuilder();
            sb.Append(alternativeMfaSource.GetDiagnoticsCli());

            sb.AppendLine("The Authentication source for privilege elevation multi-factor authentication:");
            // MfaSource 1 is reported as RADIUS whatever the tenant state. Otherwise a known
            // tenant gives Zalmevik MFA, and anything else gives None.
            sb.AppendFormat("   {0}",
                AgentSettings.MfaSource == 1
                    ? "RADIUS authentication"
                    : hasMfaTenant
                        ? "Zalmevik Multi-factor authentication"
                        : "None");
            sb.AppendLine();

            LocalAccountManagementDiagnostics localAccountManagementDiagnostics = GetLocalAccountManagementDiagnostics();
            var reply = new GetDiagnosticsReply
            {
                BasicDiagnostics = new BasicDiagnostics()
                {
                    Version = m_suiteVersion,
                    Computer = m_machine,
                    JoinedDomain = m_domain,
                    ZoneCanonicalName = CurrentZoneCanonicalName,
                    AuditEnabled = ServerAudit.IsAuditingConfigured(),
                    AuditAvailable = ServerAudit.IsAuditingAvailable(),
                    AgentState = m_currentState,
                    CurrentUtcTime = now,
                    RefreshDeviation = AgentSettings.CurrentRefreshDeviation
                },

                LogonInfoList = logonInfoList,
                SessionList = sessionList,
                BindingDiagnostics = bindingDiagnostics,
                MfaDiagnostics = mfaDiagnostics,
                PsSessionList = m_psSessionManager.GetDiagnostics().ToList(),
                AltMfaDiagnostics = sb.ToString(),
                LocalAccountManagementDiagnostics = localAccountManagementDiagnostics
            };

            return reply;
        }

        /// <summary>
        /// With no connector status, or an empty list, this returns an MfaDiagnostics with every
        /// field left at its default. The caller then sees no tenant.
        /// </summary>
        private MfaDiagnostics GetMfaDiagnostics()
        {
            IRoleProvider roleProvider;
            lock (m_stateMutex)
            {
                roleProvider = m_roleProvider;
            }

            MfaDiagnostics mfa = new MfaDiagnostics();
            List<ConnectorStatus> connStatus = roleProvider.GetConnectorStatus();
            if (connStatus != null && connStatus.Count > 0)
            {
                // Tenant is set only when every connector reports the same tenant. For example,
                // two connectors on one tenant set it, while two different tenants leave it null,
                // which also leaves CertExists at its default.
                var tenants = connStatus.Select((s)=>s.Connector.Tenant).Distinct().ToList();

                // Currently there is only one tenant url
                if (tenants.Count == 1)
                    mfa.Tenant = tenants.First();

                // An empty setting gives null, and a non-empty value must parse as an absolute URI
                // or the Uri constructor throws.
                mfa.LastAccessTenant = !String.IsNullOrEmpty(AgentSettings.LastAccessTenantUrl)
                            ? new Uri(AgentSettings.LastAccessTenantUrl)
                            : null;
                mfa.TenantOverride = AgentSettings.TenantUrlOveride;
                mfa.ProxyOverride = AgentSettings.WebProxyUrlOveride;
                mfa.ConnectorOverride = AgentSettings.ConnectorUrlOveride;
                mfa.ZonelessMfaEnabled = AgentSettings.ZonelessMfaEnabled;
                mfa.ZonelessTenant = AgentSettings.ZonelessTenantUrl;
                mfa.ZonelessTenantId = AgentSettings.ZonelessTenantId;
                mfa.ZonelessProxy = AgentSettings.WebProxyUrl;

                if (mfa.Tenant != null)
                {
                    // CertExists is the inverse of CloudJoinNeeded for the tenant's DNS-safe host
                    // name.
                    mfa.CertExists = !CloudConfig.CloudJoinNeeded(mfa.Tenant.DnsSafeHost);
                }

                // A failure to read the site name is only logged, and Site keeps its default.
                try
                {
                    string siteName = SystemInfo.GetSiteName();
                    mfa.Site = siteName;
                }
                catch (Exception ex)
                {
                    Log.Verbose("Cannot get the local site name. Reason: {0}", ex);
                }

                List<ConnectorDiagnostics> connectors = new List<ConnectorDiagnostics>();
                // One entry is added per connector status in list order, so connectors sharing a
                // tenant each appear.
                foreach (var status in connStatus)
                {
                    connectors.Add(new ConnectorDiagnostics()
                    {
                        Available = status.Available,
                        LastUpdate = status.LastUpdate,
                        Tenant = status.Connector.Tenant,
                        IsIwaEnabled = status.Connector.IsIwaEnabled,
                        IwaHostName = status.Connector.IwaHostName,
                        Port = status.Connector.Port,
                        SecurePort = status.Connector.SecurePort,
                        IsHttpsEnabled = status.Connector.IsHttpsEnabled,
                        WebProxy = status.Connector.WebProxy,
                        IsProxyEnable = status.Connector.IsProxyEnable,
                        Site = status.Connector.Site
                    });
                }

                mfa.Connectors = connectors;
            }

            return mfa;
        }

        /// <summary>
        /// Reports the local account management settings and, only in Tenant or Cache state, the
        /// zone-managed local users and groups read from the role provider.
        /// </summary>
        private LocalAccountManagementDiagnostics GetLocalAccountManagementDiagnostics()
        {
            IRoleProvider roleProvider;
            AgentState agentState;
            List<ZoneLocalUser> zoneLocalUsers = null;
            List<ZoneLocalGroup> zoneLocalGroups = null;
            LocalAccountManagementDiagnostics diagnostics = new LocalAccountManagementDiagnostics();

            bool enabled = AgentSettings.EnableLocalAccountManage;
            // When management is disabled, Enforced is false, the command is null and the interval
            // is zero, whatever their own settings say.
            bool enforced = enabled ? AgentSettings.EnforceLocalAccountManage : false;
            string notificationCli = enabled ? AgentSettings.LocalAccountNotificationCli : null;
            // The interval is truncated to whole minutes. For example, 90 seconds gives
            // TotalMinutes 1.5, which the cast turns into 1.
            int syncInterval = enabled ? (int)AgentSettings.LocalAccountSyncInterval.TotalMinutes : 0;

            lock (m_stateMutex)
            {
                roleProvider = m_roleProvider;
                agentState = m_currentState;
            }

            if (agentState == AgentState.Tenant || agentState == AgentState.Cache)
            {
                roleProvider.GetZoneManagedLocalAccounts(out zoneLocalUsers, out zoneLocalGroups);
            }
            else
            {
                // In any other state Enabled is reported false and the user and group lists stay
                // null. The enforced, command and interval values computed above are still
                // returned.
                enabled = false;
            }

            diagnostics.Enabled = enabled;
            diagnostics.Enforced = enforced;
            diagnostics.NotificationCommand = notificationCli;
            diagnostics.SyncInterval = syncInterval;
            diagnostics.LocalUsers = zoneLocalUsers;
            diagnostics.LocalGroups = zoneLocalGroups;
            return diagnostics;
        }

        private GetOfflineMfaDiagnosticsReply GetOfflineMfaDiagnostics(ClientContext clientContext,
            GetOfflineMfaDiagnosticsRequest request)
        {
            // Starts optimistic with empty lists, so a user with no offline profile still gets
            // Result true with no entries.
            GetOfflineMfaDiagnosticsReply reply = new GetOfflineMfaDiagnosticsReply()
            {
                Result = true,
                Data = new OfflineMfaDiagnostics()
                {
                    Entries = new List<OfflineMfaDiagnostics.EntryData>(),
                    Users = new List<string>()
                }
            };

            try
            {
                // A null User lists every SID key in m_mfaOfflineProfiles; otherwise only the
                // requested user's SID string is looked up.
                if (request.User == null)
                {
                    foreach (var sidString in m_mfaOfflineProfiles.Keys)
                    {
                        foreach (var item in EnumOfflineMfaDiagnostics(sidString, reply.Data.Users))
                        {
                            reply.Data.Entries.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (var item in EnumOfflineMfaDiagnostics(request.User.ToString(), reply.Data.Users))
                    {
                        reply.Data.Entries.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception discards everything collected so far: Data becomes null and Result
                // false.
                reply.Result = false;
                reply.Data = null;

                Log.Error("Cannot get the offline passcode diagnostics information. Reason {0}", e);
            }

            return reply;
        }

        /// <summary>
        /// This is a lazy iterator, so its body, including the update of the shared user list, runs
        /// only while the caller enumerates it. It yields at most one entry, and none for an
        /// unknown SID.
        /// </summary>
        private IEnumerable<OfflineMfaDiagnostics.EntryData> EnumOfflineMfaDiagnostics(string sidString, List<string> user)
        {
            if (m_mfaOfflineProfiles.TryGetValue(sidString, out var profile))
            {
                // User names are added once each and empty names are skipped, so a name shared by
                // several SIDs appears once in Users.
                if (!String.IsNullOrEmpty(profile.Data.UserName) && !user.Contains(profile.Data.UserName))
                {
                    user.Add(profile.Data.UserName);
                }

                yield return new OfflineMfaDiagnostics.EntryData
                {
                    Key = sidString,
                    SerializedData = profile.SerializedData,
                    ExpirationTime = profile.ExpirationTime
                };
            }
        }

        /// <summary>
        /// Fetches every cache list from the role provider in one call and copies them into the
        /// reply unchanged. It adds the recent logons read under the m_recentLogons lock.
        /// </summary>
        private DumpCacheReply DumpCache(ClientContext clientContext, DumpCacheRequest request)
        {
            IRoleProvider roleProvider = GetRoleProvider();
            roleProvider.DumpCache(
               out List<CacheEntryInfo<SamName>> Sids,
                out List<CacheEntryInfo<SerializableSid>> Names,
                out List<CacheEntryInfo<Assignee>> Assignees,
                out List<RoleAssignmentList> LocalRoleAssignmentsList,
                out List<CacheEntryInfo<RoleAssignmentList>> RoleAssignmentsList,
                out List<CacheEntryInfo<RoleDefinition>> RoleDefinitions,
                out List<CacheEntryInfo<Right>> Rights,
                out List<CacheEntryInfo<AccessTokenInfo>> AccessTokenInfoList,
                out List<Zone> ZoneHierarchy,
                out List<CacheEntryInfo<SamName>> SidsNonExpiring,
                out List<CacheEntryInfo<SerializableSid>> NamesNonExpiring,
                out List<CacheEntryInfo<AccessTokenInfo>> AccessTokenInfoListNonExpiring
                );
            List<RecentLogonInfo> recentLogons;
            // m_recentLogons itself serves as the lock, so the recent logon list is read under
            // that lock.
            lock (m_recentLogons)
            {
                recentLogons = m_recentLogons.GetRecentLogons();
            }
            var reply = new DumpCacheReply
            {
                Sids = Sids,
                Names = Names,
                Assignees = Assignees,
                LocalRoleAssignmentsList = LocalRoleAssignmentsList,
                RoleAssignmentsList = RoleAssignmentsList,
                RoleDefinitions = RoleDefinitions,
                Rights = Rights,
                AccessTokenInfoList = AccessTokenInfoList,
                ZoneHierarchy = ZoneHierarchy,
                RecentLogonInfoList = recentLogons,
                SidsNonExpiring = SidsNonExpiring,
                NamesNonExpiring = NamesNonExpiring,
                AccessTokenInfoListNonExpiring = AccessTokenInfoListNonExpiring,
            };

            return reply;
        }
    }
}
