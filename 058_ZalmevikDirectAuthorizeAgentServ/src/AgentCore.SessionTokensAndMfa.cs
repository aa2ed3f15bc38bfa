/*
 * Builds the access tokens, MFA sessions and offline MFA challenges that the agent service returns
 * for client requests. GetSessionToken combines a requestor's token with extra groups to make a
 * new token tied to the client's session. It records logon info for that token, can map network
 * drives under it, and hands the token handle to the caller. MFA sessions sit in a shared map
 * keyed by fresh GUID strings and are disposed when they are removed. StartAuthentication finds a
 * session, checks that it belongs to the calling process and asks the cloud service for a
 * challenge; when that throws, it usually falls back to StartOfflineChallenge, which reads
 * per-user offline profiles through GetOfflineProfile.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.DirectoryServices;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.DirectAuthorize.Common;
using TokenElevationType = Zalmevik.Garratia.TokenElevationType;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Service;

public partial class AgentCore : IDisposable, IAgentState
{
    /// <summary>
    /// Returns through accessTokenPtrOut a token handle built from the target user's SID plus
    /// additionalGroups, bound to the client's session ID. The caller owns that handle, and the
    /// finally block frees every other handle opened here. When the token is not restricted and the
    /// Administrators group is among the extra groups, the token owner is set to that group.
    /// </summary>
    private void GetSessionToken(ClientContext clientContext, AccessToken requestorAccessToken, AccessTokenInfo accessTokenInfo, List<SidAndAttributes> additionalGroups, ElevatedAccount elevatedAccount, bool restricted, bool shouldAudit, out LogonInfo logonInfo, RoleReference roleReference, List<RoleReference> networkRoleReferences, bool mapNetworkDrives, out IntPtr accessTokenPtrOut)
    {
        if (accessTokenInfo == null)
        {
            throw new ArgumentNullException("accessTokenInfo");
        }

        // The verbose logs print the inputs before AddLocalAndLogonSidGroups changes
        // additionalGroups, so they show the groups exactly as the caller passed them.
        Log.Verbose("Basic access token info:\n{0}", accessTokenInfo.ToFormattedString());
        Log.Verbose("Additional groups = {0}", additionalGroups.ListToString());
        Log.Verbose("Elevated account = {0}", elevatedAccount);
        // The base logon ID is read from the requestor's own token, so the LogonInfo stored below
        // can link the new token back to the caller's original logon.
        var baseLogonId = GetActualLogonId(requestorAccessToken);
        // The list is passed by ref and may be replaced, so the Administrators scan below must run
        // after this call to see the final groups.
        AddLocalAndLogonSidGroups(clientContext, ref additionalGroups);

        var forceElevate = false;
        var administrators = new SerializableSid(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null));
        foreach (var group in additionalGroups.Where(g => g.Sid == administrators))
        {
            group.Attributes |= GroupAttributes.Owner;
            forceElevate = true;
        }

        var processInfo = new ProcessInfo
                          {
                              ThreadId = clientContext.ThreadId,
                              AccessTokenInfo = accessTokenInfo,
                              BaseLogonId = baseLogonId
                          };

        // The run-as process info must be registered before the token is requested, and the retry
        // path registers it again before its second request.
        SetRunAsProcessInfo(processInfo);

        // Get the identity of the user.
        var accessTokenPtr = IntPtr.Zero;
        try
        {
            accessTokenPtr = GetAccessTokenPtr((SecurityIdentifier) accessTokenInfo.PrimarySid, additionalGroups);
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            // Only ERROR_LOGON_TYPE_NOT_GRANTED gets a second attempt; any other Win32 error
            // propagates unchanged and no handle is left open.
            if (ex.NativeErrorCode != ERROR_LOGON_TYPE_NOT_GRANTED)
            {
                throw;
            }

            // Retry SetRunAsProcessInfo + GetAccessTokenPtr for Windows 10 with a different logon type.
            SetRunAsProcessInfo(processInfo);
            accessTokenPtr = GetAccessTokenPtr((SecurityIdentifier)accessTokenInfo.PrimarySid, additionalGroups, (ProcessCreator2.SecurityLogonType)WIN10_MAJOR_VERSION);
        }

        // linkedTokenPtr starts equal to accessTokenPtr so that the finally block can tell whether
        // a separate linked token handle was opened and needs freeing.
        var linkedTokenPtr = accessTokenPtr;
        // withSessionPtr stays zero until SetSession succeeds. accessTokenPtrOut is set to zero
        // before the try, so an early exception makes the two compare equal and the finally block
        // skips freeing it.
        var withSessionPtr = IntPtr.Zero;

        // Return value
        accessTokenPtrOut = IntPtr.Zero;

        try
        {
            // Force the token to be interactive if it was just elevated and we are not restricting the token.  This
            // simplifies running interactive commands as the elevated token is automatically setup for interactive
            // at the same time.
            if (!restricted)
            {
                using (var tokenIdentity = new WindowsIdentity(accessTokenPtr))
                using (var token = new AccessToken(tokenIdentity))
                {
                    // The linked token is swapped in only for an unrestricted, limited token; full
                    // or default tokens are used as they are.
                    if (token.TokenElevationType == TokenElevationType.TokenElevationTypeLimited)
                    {
                        // The access token is a limited one, so use its linked token instead
                        var dac2CompanionToken = AccessToken.GetLinkedToken(accessTokenPtr);
                        linkedTokenPtr = dac2CompanionToken;
                    }
                }
            }

            // The session ID comes from the client's own token, so the new token lands in the same
            // session as the requesting process.
            withSessionPtr = ProcessCreator2.SetSession(linkedTokenPtr, (uint)clientContext.AccessToken.SessionId);

            // For example, with Administrators in the groups and restricted false, SetOwner yields
            // the output token and withSessionPtr is freed in the finally block; otherwise
            // withSessionPtr itself is returned and is not freed.
            accessTokenPtrOut = forceElevate && !restricted ? ProcessCreator2.SetOwner(withSessionPtr, administrators) : withSessionPtr;
            ProcessCreator2.SetExtendedPermissions(accessTokenPtrOut, clientContext.AccessToken.LogonSid.Value);

            using (var dzIdentity = new WindowsIdentity(accessTokenPtrOut))
            using (var dzToken = new AccessToken(dzIdentity))
            {
                Log.Verbose("Using access token:\n{0}", dzToken.ToFormattedString());

                // The DzLogonId comes from the final token, while the base fields come from the
                // requestor's token, so the entry maps the new logon back to the original user.
                logonInfo = new LogonInfo
                            {
                                DzLogonId = dzToken.LogonId,
                                BaseLogonId = baseLogonId,
                                BaseUserSid = GetActualUser(requestorAccessToken),
                                BaseSamName = GetActualSamName(requestorAccessToken),
                                ElevatedAccount = elevatedAccount,
                                RoleReference = roleReference,
                                NetworkRoleReferences = networkRoleReferences,
                                ShouldAudit = shouldAudit
                            };

                // Add the logon info to the Dictionary
                StoreLogonInfo(logonInfo);

                // An elevated or limited token has a linked twin with its own logon ID. Storing
                // the same LogonInfo under that ID too lets a lookup through either logon find it.
                if (dzToken.TokenElevationType != TokenElevationType.TokenElevationTypeDefault)
                {
                    lock (m_logonInfo)
                    {
                        m_logonInfo[dzToken.LinkedTokenLogonId] = logonInfo;
                    }
                }

                // Map network drives if requested.
                if (mapNetworkDrives)
                {
                    //
                    // Call GetNetResources using user's privileges.
                    //
                    List<NETRESOURCE> allResources;
                    // Network resources are listed while impersonating the requesting user,
                    // because the new token may not see that user's connections.
                    using (clientContext.AccessToken.WindowsIdentity.Impersonate())
                    {
                        allResources = GetNetResources();
                    }
                    // With no resources found, no mapping is attempted and no impersonation of the
                    // new token takes place.
                    if(allResources.Any())
                    {
                        // Map Network Drive using the elevated token to have persistent effect of net use.
                        using (WindowsIdentity.Impersonate(accessTokenPtrOut))
                        {
                            ParallelMapNetworkDrive(allResources);
                        }
                    }
                }
            }
        } // end using - all tokens are closed.
        finally
        {
            // accessTokenPtr is always freed. The linked and session handles are freed only when
            // they are distinct objects and not the handle returned to the caller.
            FreeAccessToken(accessTokenPtr);
            if (linkedTokenPtr != accessTokenPtr)
                FreeAccessToken(linkedTokenPtr);
            if (withSessionPtr != accessTokenPtrOut)
                FreeAccessToken(withSessionPtr);
        }
    }

    /// <summary>
    /// Looks up the access token info for a network session. Entries in m_accessTokenInfo are
    /// removed as they are read, so a second request for the same ID falls through to the loopback
    /// map. Loopback entries are left in place, and an ID found in neither map throws.
    /// </summary>
    private GetNetworkSessionAccessTokenReply GetNetworkSessionAccessToken(ClientContext clientContext, GetNetworkSessionAccessTokenRequest request)
    {
        AccessTokenInfo accessTokenInfo = null;
        lock (m_accessTokenInfo)
        {
            if (m_accessTokenInfo.TryGetValue(request.NetworkSessionId, out accessTokenInfo))
                m_accessTokenInfo.Remove(request.NetworkSessionId);
        }
        if (accessTokenInfo == null)
        {
            LoopBackInfo loopBackInfo = null;
            lock (m_loopBackInfo)
            {
                if (!m_loopBackInfo.TryGetValue(request.NetworkSessionId, out loopBackInfo))
                    throw new Exception(SafeFormat.Format("Access token cannot be found for network session with ID {0}", request.NetworkSessionId));
            }
            accessTokenInfo = loopBackInfo.ClientAccessToken;
        }
        return new GetNetworkSessionAccessTokenReply { AccessTokenInfo = accessTokenInfo };
    }

    /// <summary>
    /// Turns a SAM name string into a SamName. Any exception thrown by the constructor is logged
    /// and turned into a null return, so callers must check for null.
    /// </summary>
    private static SamName CreateSamName(string samName)
    {
        try
        {
            return new SamName(samName);
        }
        catch (Exception ex)
        {
            Log.Error("Cannot create sam Name {0} : {1}", Utilities.NoneIfNullOrEmpty(samName), ex);
            return null;
        }
    }

    /// <summary>
    /// The incoming value of key is ignored; a new GUID string is always generated and written
    /// back. If the add fails, the new session is disposed and session is set to null, so the
    /// caller gets nothing to clean up.
    /// </summary>
    private bool TryCreateMfaSession(MfaUser user, int processId, ref string key, out MfaSession session)
    {
        key = Guid.NewGuid().ToString();
        session = new MfaSession(user, processId);
        var result = m_mfaSession.TryAdd(key, session);
        if (!result)
        {
            session.Dispose();
            session = null;
        }

        return result;
    }

    /// <summary>
    /// Removes a session and disposes it in one step. It returns false when the key is absent, so
    /// calling it twice is harmless.
    /// </summary>
    private bool TryRemoveMfaSession(string key)
    {
        MfaSession session = null;
        if (m_mfaSession.TryRemove(key, out session))
        {
            session.Dispose();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Profiles are keyed by the upper-cased SID string, so lookups ignore case. A missing entry,
    /// or an exception while reading one, yields a new profile holding only the SID. That new
    /// profile is not stored here; SaveOfflineProfile must be called to keep it.
    /// </summary>
    private OfflineProfile GetOfflineProfile(SecurityIdentifier sid)
    {
        OfflineProfile profile = null;
        string userId = sid.ToString().ToUpper();
        bool isOfflineProfileValid = false;
        try
        {
            if (m_mfaOfflineProfiles.TryGetValue(userId, out profile))
            {
                Log.Verbose("Use existing offline profile for user '{0}'", userId);
                isOfflineProfileValid = true;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Detected invalid offline profile for user '{0}' : {1}", userId, ex);
        }

        if (!isOfflineProfileValid)
        {
            Log.Verbose("Create new offline profile for user '{0}'", userId);
            profile = new OfflineProfile
            {
                Sid = new SerializableSid(sid)
            };
        }

        return profile;
    }

    /// <summary>
    /// Builds the key the same way GetOfflineProfile does (SID string upper-cased), so a profile
    /// saved here is found again by a later lookup.
    /// </summary>
    private void SaveOfflineProfile(OfflineProfile profile)
    {
        string userId = profile.Sid.ToString().ToUpper();
        Log.Verbose("Save offline profile for user '{0}'", userId);
        m_mfaOfflineProfiles.SetValueIfUnlocked(userId, profile);
    }

    /// <summary>
    /// Serves a StartAuthentication request for an MFA session. The session must exist and be owned
    /// by the calling process ID; otherwise a failure is audited and an error reply is returned.
    /// Exceptions on the cloud path are caught below and usually answered with an offline
    /// challenge.
    /// </summary>
    private AgentMessage StartAuthentication(ClientContext clientContext, StartAuthenticationRequest request)
    {
        AgentMessage agentMessage = null;
        MfaSession session = null;
        var sid = GetActualUser(clientContext.AccessToken);
        if (m_mfaSession.TryGetValue(request.SessionId, out session) && (session.ProcessId == clientContext.ProcessId))
        {
            // A dzdoexecute session, when the MFA source is not Offline, gets an immediate success
            // with no challenge.
            if ((session.Service.ServiceType == CloudHttpService.Type.dzdoexecute) && (AgentSettings.MfaSource != MfaSource.Offline))
            {
                var reply = new StartAuthenticationReply();
                reply.CallResponse = new CallResponse() { Success = true };
                return reply;
            }

            try
            {
                Log.Verbose("Start authenticating a new MFA request...");
                if (session.Service.ServiceType == CloudHttpService.Type.selfservicepasswordreset)
                {
                    agentMessage = StartAuthenticationForPasswordReset(clientContext, request, session);
                }
                else if (session.Service.ServiceType == CloudHttpService.Type.selfserviceunlock)
                {
                    agentMessage = StartAuthenticationForUnlock(clientContext, request, session);
                }
                else
                {
                    // Success is cleared before the challenge starts, so a session stays
                    // unapproved until a later response handler sets it.
                    session.Success = false;
                    Response response = null;
                    try
                    {
                        response = session.Service.StartChallenge(session.User, null);
                    }
                    catch (CloudHttpService.StartImpersonateFailureException)
                    {
                        // This exception is only thrown for MFA Login. Therefore we check ServiceType
                        // and UserName.
                        // For MFA login without an assigned user (linked session), the CIS still
                        // returns success. We should let Dzdo complete when CIS response is success
                        // but cannot start impersonation due to no current active session.
                        if ((session.Service.ServiceType == CloudHttpService.Type.mfalogin) && (session.User.Sid == null))
                        {
                            var callResponse = new CallResponse();
                            callResponse.Success = true;
                            var loginReply = new StartAuthenticationReply();
                            loginReply.CallResponse = callResponse;
                            agentMessage = loginReply;
                            return agentMessage;
                        }

                        // This throw, like the unhandled-type throw below, is caught by the outer
                        // catch and leads to the offline fallback.
                        throw new Exception (Properties.Resources.ErrorStartImpersonate);
                    }

                    IRoleProvider roleProvider;
                    lock (m_stateMutex)
                    {
                        // The role provider is read under m_stateMutex and then used outside the
                        // lock, so the status update does not hold the state lock.
                        roleProvider = m_roleProvider;
                    }
                    roleProvider.UpdateConnectorStatus(session.Service.ConnectorStatus);

                    agentMessage = new StartAuthenticationReply();
                    if (response is CallResponse)
                    {
                        HandleCallResponse((CallResponse)response, session, clientContext.SessionId, sid, string.Empty);
                        ((StartAuthenticationReply)agentMessage).CallResponse = (CallResponse)response;
                    }
                    else if (response is ChallengeResponse)
                    {
                        HandleChallengeResponse((ChallengeResponse)response, session, clientContext.SessionId, sid);
                        var startResponse = (StartAuthenticationReply)agentMessage;
                        startResponse.ChallengeResponse = (ChallengeResponse)response;

                        // MFA reordering enabled for In-Login offline authentication case
                        // In this case the session.User.Sid will not be null.
                        //   session.User.Sid won't be null in Login scenario because that is where we can get the Login UserName 
                        // Also ignore when we have received empty challenges list/mechanisms since MFA reordering is irrelevant there
                        if (session.User.Sid != null)
                        {
                            var profile = GetOfflineProfile(session.User.Sid);
                            var preferredChallengesList = session.Service.ServiceType == CloudHttpService.Type.mfalogin ? profile.PreferredChallengeInLogin : profile.PreferredChallengeInDzDo;
                            if (startResponse.ChallengeResponse.Result != null &&
                                startResponse.ChallengeResponse.Result.Challenges != null &&
                                preferredChallengesList != null)
                            {
                                int challengesCount = startResponse.ChallengeResponse.Result.Challenges.Count;
                                // Preferences are applied from the last challenge backwards:
                                // challenge index i-1 pairs with preference index
                                // challengesCount-i, and the loop stops when the preferences run
                                // out. For example, with 3 challenges and 2 preferences, challenge
                                // 2 gets preference 0 and challenge 1 gets preference 1, while
                                // challenge 0 is left unchanged.
                                for(int i = challengesCount; i > 0 && challengesCount < i + preferredChallengesList.Count; i--)
                                {
                                    SortChallengeMechanismList(startResponse.ChallengeResponse.Result.Challenges[i-1].Mechanisms, preferredChallengesList[challengesCount - i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Unhandled response type");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format(Properties.Resources.MfaFailException, ex));

                // When neither the identity platform nor a tenant URL is configured, the error is
                // raised instead of falling back to offline MFA.
                if (!AgentSettings.IdentityPlatformEnabled && string.IsNullOrWhiteSpace(AgentSettings.ConfiguredTenantUrl))
                {
                    throw new Exception(Properties.Resources.ErrorNoTenantForMFA);
                }

                // The audit message uses the inner exception's text when there is one, so it shows
                // the underlying cause rather than a wrapper.
                ServerAudit.SendMfaOffline(m_roleProvider, clientContext.SessionId, session.User.Sid, ex.InnerException != null ? ex.InnerException.Message : ex.Message);

                Response response = StartOfflineChallenge(session);

                agentMessage = new StartAuthenticationReply();
                if (response is CallResponse)
                {
                    HandleCallResponse((CallResponse)response, session, clientContext.SessionId, sid, string.Empty, true, true);
                    ((StartAuthenticationReply)agentMessage).CallResponse = (CallResponse)response;
                }
                else if (response is ChallengeResponse)
                {
                    HandleChallengeResponse((ChallengeResponse)response, session, clientContext.SessionId, sid);
                    var startResponse = (StartAuthenticationReply)agentMessage;
                    startResponse.ChallengeResponse = (ChallengeResponse)response;
                }
                else
                {
                    // This throw is inside the catch block, so it reaches the caller instead of
                    // being handled again.
                    throw new Exception("Unhandled response type");
                }
            }
        }
        else
        {
            // This branch also covers a session that exists but belongs to a different process ID.
            Log.Error("Mising MFA session object");
            var samName = GetActualSamName(clientContext.AccessToken);
            ServerAudit.SendMfaChallengeFailure(m_roleProvider, clientContext.SessionId, samName, sid, Properties.Resources.MfaFailLocalSessionExpires);
            agentMessage = new AgentErrorReply { ShortMessage = Properties.Resources.MfaFailLocalSessionExpires, Detail = Properties.Resources.MfaFailLocalSessionExpires };
        }

        return agentMessage;
    }

    // Move the specified challenge mechanism to first on the mechanisms list.
    // Leave the mechanisms array unchanged if preferred mechanism not found in list.
    private void SortChallengeMechanismList(List<ChallengeMechanism> mechanisms, string preferredMechanism)
    {
        // Names are compared exactly, and FindIndex returns the first match, so only that entry
        // moves. For example, with mechanisms [A, B, C] and preference "C", the list becomes [C,
        // A, B].
        var preferredIndex = mechanisms.FindIndex(x => x.Name == preferredMechanism);

        if (preferredIndex < 0)
            return;

        var preferredMechanismItem = mechanisms[preferredIndex];
        mechanisms.RemoveAt(preferredIndex);
        mechanisms.Insert(0, preferredMechanismItem);
    }

    /// <summary>
    /// Builds a local challenge for an MFA login or dzdoexecute session; any other service type
    /// throws NotSupportedException. When no offline mechanism applies, it returns a successful
    /// CallResponse, which lets authentication pass without a prompt.
    /// </summary>
    private Response StartOfflineChallenge(MfaSession session)
    {
        OfflineMfaState offlineMfaState;
        CloudHttpService.Type serviceType = session.Service.ServiceType;
        if (serviceType == CloudHttpService.Type.mfalogin)
            offlineMfaState = AgentSettings.OfflineMfaModeLogin;
        else if (serviceType == CloudHttpService.Type.dzdoexecute)
            offlineMfaState = AgentSettings.OfflineMfaModeDzdo;
        else
            throw new NotSupportedException("Unknown service type");

        bool passcodeIgnored = false;
        bool yubiKeyOtpIgnored = false;
        // In Disabled mode both mechanisms are skipped. Any state other than Disabled or Enabled
        // leaves both flags false, so both mechanisms are offered.
        if (offlineMfaState == OfflineMfaState.Disabled)
        {
            Log.Verbose("Offline Mfa is disabled.");
            passcodeIgnored = true;
            yubiKeyOtpIgnored = true;
        }
        else if (offlineMfaState == OfflineMfaState.Enabled)
        {
            // With no user SID there is no profile to check, so both the passcode and the YubiKey
            // mechanisms are offered.
            if (session.User.Sid == null)
            {
                passcodeIgnored = false;
                yubiKeyOtpIgnored = false;
            }
            else
            {
                SecurityIdentifier sid = session.User.Sid;
                OfflineProfile profile = GetOfflineProfile(sid);
                // Each mechanism is offered only if the user's profile holds the matching secret.
                // For example, a profile with a SharedToken but no YubiKeySecret gets only the
                // passcode mechanism.
                if (String.IsNullOrEmpty(profile.SharedToken))
                {
                    Log.Warning("Offline Mfa is ignored because no offline authentication profile setup for user '{0}'", sid);
                    passcodeIgnored = true;
                }
                if (String.IsNullOrEmpty(profile.YubiKeySecret))
                {
                    Log.Warning("YubiKey offline MFA is ignored because it is not configured for user '{0}'", sid);
                    yubiKeyOtpIgnored = true;
                }
            }
        }

        if (passcodeIgnored && yubiKeyOtpIgnored)
        {
            var callResponse = new CallResponse();
            callResponse.Success = true;
            return callResponse;
        }
        else
        {
            // The result is a single challenge step holding up to three mechanisms, in this order:
            // passcode, YubiKey slot 1, YubiKey slot 2.
            var mechs = new List<ChallengeMechanism>();
            
            if (!passcodeIgnored)
            {
                var passcodeMechanism = new ChallengeMechanism()
                {
                    MechanismId = "7D64B042-9B46-4C5C-B910-4D43CABF4D00",
                    Name = "OP",
                    FullName = "Offline Passcode",
                    AnswerType = "Text",
                    PromptSelectMech = "Offline Passcode",
                    PromptMechChosen = "Enter Offline Passcode"
                };
                mechs.Add(passcodeMechanism);
            }

            // Both YubiKey slots are offered together, because a single secret check controls the
            // pair.
            if (!yubiKeyOtpIgnored)
            {
                var slot1Mechanism = new ChallengeMechanism()
                {
                    MechanismId = "CE3F1177-D568-45A1-A3CC-E439B7E68218",
                    Name = "YTOTP1",
                    FullName = "YubiKey TOTP Slot 1",
                    AnswerType = "StartOob",
                    PromptSelectMech = "YubiKey TOTP Slot 1",
                    PromptMechChosen = "Querying YubiKey™ Slot 1... Please touch the key if it flashes."
                };
                var slot2Mechanism = new ChallengeMechanism()
                {
                    MechanismId = "CE3F12A2-836E-4131-BD71-87F19A58F526",
                    Name = "YTOTP2",
                    FullName = "YubiKey TOTP Slot 2",
                    AnswerType = "StartOob",
                    PromptSelectMech = "YubiKey TOTP Slot 2",
                    PromptMechChosen = "Querying YubiKey™ Slot 2... Please touch the key if it flashes."
                };
                mechs.Add(slot1Mechanism);
                mechs.Add(slot2Mechanism);
            }

            var challenges = new Challenges()
            {
                Mechanisms = mechs
            };

            var challengesList = new List<Challenges>();
            challengesList.Add(challenges);

            var result = new ChallengeResult()
            {
                Challenges = challengesList
            };

            var challengeResponse = new ChallengeResponse()
            {
                Result = result
            };

            // Each offline challenge gets a fresh GUID as its session ID, so no two offline
            // challenges share one.
            challengeResponse.Result.SessionId = Guid.NewGuid().ToString();
            challengeResponse.Result.Summary = "NewPackage";
            challengeResponse.Success = true;

            return challengeResponse;
        }
    }

    /// <summary>
    /// Passes the screensaver state to the lock-screen grace-period handler, keyed by the calling
    /// user's SID. The reply carries no data and is returned whether the screensaver was activated
    /// or deactivated.
    /// </summary>
    private AgentMessage UpdateScreensaverStatus(ClientContext clientContext, ScreenSaverActivationRequest request)
    {
        var sid = new SerializableSid(GetActualUser(clientContext.AccessToken));
        if (request.IsActivated)
        {
            m_gracePeriodHandlerForLockScreen.Action(sid, LockScreenStatefulStopwatch.Actions.Screensaveractivated);
        }
        else
        {
            m_gracePeriodHandlerForLockScreen.Action(sid, LockScreenStatefulStopwatch.Actions.Screensaverdeactivated);
        }
        return new ScreenSaverActivationReply();
    }
}
