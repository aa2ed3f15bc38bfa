using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// The handlers of the requests the tools send through the agent client (038) that had none:
    /// zone, tenant and personalization notices, the run-as grace periods, the offline MFA facts,
    /// the second step of an MFA challenge, the waited run of an elevated program and the
    /// authorization center.
    /// </summary>
    public partial class AgentCore
    {
        private const string AUTH_CENTER_EXE = "Zalmevik.DirectAuthorize.Auth.Center.exe";

        // Whether the last online MFA answer of each user succeeded
        private readonly Dictionary<SecurityIdentifier, bool> m_lastOnlineMfaSuccess = new Dictionary<SecurityIdentifier, bool>();

        // The programs run for a client that waits for them: (client process, thread of the
        // reply) -> process id
        private readonly Dictionary<Tuple<int, int>, int> m_waitedRuns = new Dictionary<Tuple<int, int>, int>();

        /// <summary>
        /// The computer joined, changed or left its zone (dzleave, the join cmdlets, the control
        /// panel). The join settings, which the join or leave has already written, decide: with a
        /// zone the agent reloads it and drops what was cached of the old one; without one it
        /// stops serving a zone. Unknown only checks that the agent answers. A failure goes back
        /// as the reply's message.
        /// </summary>
        private NotifyZoneChangeReply NotifyZoneChange(ClientContext clientContext, NotifyZoneChangeRequest request)
        {
            var reply = new NotifyZoneChangeReply { ErrorMessage = string.Empty };
            if (request.ChangeType == ZoneChangeType.Unknown)
                return reply;
            try
            {
                IRoleProvider roleProvider;
                lock (m_stateMutex)
                {
                    roleProvider = m_roleProvider;
                }
                Log.Verbose("Zone change ({0}): checking the zone of the join settings", request.ChangeType);
                m_dzEnabledTargets.Clear();
                roleProvider.CleanCache(TimeSpan.Zero);
                if (CheckZone() != Utilities.TimeSpanInfinite)
                    reply.ErrorMessage = CurrentStateDescription;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to apply the zone change {0}: {1}", request.ChangeType, ex);
                reply.ErrorMessage = ex.Message;
            }
            return reply;
        }

        /// <summary>
        /// The computer enrolled in or left a tenant (045 CloudJoin).
        /// </summary>
        private NotifyTenantChangeReply NotifyTenantChange(ClientContext clientContext, NotifyTenantChangeRequest request)
        {
            return new NotifyTenantChangeReply { Result = RefreshForCloudChange("tenant change") };
        }

        /// <summary>
        /// The device was personalized for a user of the tenant at the host name.
        /// </summary>
        private NotifyPersonalizeChangeReply NotifyPersonalizeChange(ClientContext clientContext, NotifyPersonalizeChangeRequest request)
        {
            Log.Verbose("Device personalized with {0} (issuer certificate of {1} bytes)", request.Hostname.NoneIfNullOrEmpty(),
                request.IssuerCert == null ? 0 : request.IssuerCert.Length);
            return new NotifyPersonalizeChangeReply { Result = RefreshForCloudChange("personalization") };
        }

        /// <summary>
        /// The tenant personalization of the user ended (Disconnected: the user is logged off now).
        /// </summary>
        private NotifyUnpersonalizeChangeReply NotifyUnpersonalizeChange(ClientContext clientContext, NotifyUnpersonalizeChangeRequest request)
        {
            Log.Verbose("Personalization ended (disconnected={0})", request.Disconnected);
            return new NotifyUnpersonalizeChangeReply { Result = RefreshForCloudChange("unpersonalization") };
        }

        /// <summary>
        /// The device is no longer personal.
        /// </summary>
        private NotifyUnpersonalizeDeviceReply NotifyUnpersonalizeDevice(ClientContext clientContext, NotifyUnpersonalizeDeviceRequest request)
        {
            return new NotifyUnpersonalizeDeviceReply { Result = RefreshForCloudChange("device unpersonalization") };
        }

        /// <summary>
        /// After a tenant or personalization change the cloud-managed accounts and the connectors
        /// of the old tenant go, and the run-vaulted shell extension follows the new setting.
        /// </summary>
        private bool RefreshForCloudChange(string reason)
        {
            try
            {
                Log.Verbose("Refreshing cloud information after {0}", reason);
                ClearCloudManagedAccountCache();
                RefreshRunWithVaultedShellExtension();
                GetRoleProvider().CheckAndRefreshCloudInfo();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to refresh cloud information after {0}: {1}", reason, ex);
                return false;
            }
        }

        /// <summary>
        /// The longest run-as grace period still running in the caller's terminal session, for MFA
        /// and for Windows authentication.
        /// </summary>
        private RunAsRoleGracePeriodStatusReply RunAsRoleGracePeriodStatus(ClientContext clientContext, RunAsRoleGracePeriodStatusRequest request)
        {
            return new RunAsRoleGracePeriodStatusReply
            {
                MFAGracePeriodRemainingTime = m_gracePeriodHandlerMfaForRunAsRole.GetRemainingGracePeriod(key => key.Item1 == clientContext.SessionId),
                WindowsAuthGracePeriodRemainingTime = m_gracePeriodHandlerWindowsAuthForRunAsRole.GetRemainingGracePeriod(key => key.Item1 == clientContext.SessionId)
            };
        }

        /// <summary>
        /// Ends the run-as grace periods of the chosen kinds for every user of the caller's
        /// terminal session.
        /// </summary>
        private RunAsRoleSuspendGracePeriodReply RunAsRoleSuspendGracePeriod(ClientContext clientContext, RunAsRoleSuspendGracePeriodRequest request)
        {
            if (request.MFACategory)
                m_gracePeriodHandlerMfaForRunAsRole.Remove(key => key.Item1 == clientContext.SessionId);
            if (request.WindowsAuthCategory)
                m_gracePeriodHandlerWindowsAuthForRunAsRole.Remove(key => key.Item1 == clientContext.SessionId);
            return new RunAsRoleSuspendGracePeriodReply();
        }

        /// <summary>
        /// The caller's offline MFA facts: whether the last online MFA succeeded, the offline
        /// passcode and YubiKey secret the offline profile holds, and the offline mode.
        /// </summary>
        private GetMfaOfflineInfoReply GetMfaOfflineInfo(ClientContext clientContext, GetMfaOfflineInfoRequest request)
        {
            SecurityIdentifier sid = GetActualUser(clientContext.AccessToken);
            OfflineProfile profile = GetOfflineProfile(sid);
            bool lastOnlineMfaSuccess;
            lock (m_lastOnlineMfaSuccess)
            {
                m_lastOnlineMfaSuccess.TryGetValue(sid, out lastOnlineMfaSuccess);
            }
            return new GetMfaOfflineInfoReply
            {
                LastOnlineMfaSuccess = lastOnlineMfaSuccess,
                OfflineTokenExists = !string.IsNullOrEmpty(profile.SharedToken),
                OfflineTokenLastUpdate = profile.Data.LastUpdate,
                OfflineMfaMode = AgentSettings.OfflineMfaModeLogin,
                YubiKeySecretExists = !string.IsNullOrEmpty(profile.YubiKeySecret)
            };
        }

        /// <summary>
        /// The answer to a challenge of the MFA session StartAuthentication began, for the same
        /// client process. The cloud's final answer settles the session.
        /// </summary>
        private AgentMessage AdvanceAuthentication(ClientContext clientContext, AdvanceAuthenticationRequest request)
        {
            MfaSession session;
            if (!m_mfaSession.TryGetValue(request.SessionId, out session) || session.ProcessId != clientContext.ProcessId)
            {
                Log.Error("Missing MFA session object");
                ServerAudit.SendMfaChallengeFailure(m_roleProvider, clientContext.SessionId, GetActualSamName(clientContext.AccessToken),
                    GetActualUser(clientContext.AccessToken), Properties.Resources.MfaFailLocalSessionExpires);
                return new AgentErrorReply { ShortMessage = Properties.Resources.MfaFailLocalSessionExpires, Detail = Properties.Resources.MfaFailLocalSessionExpires };
            }

            Response response = session.Service.AdvanceAuthentication(request.MechanismName, request.AdvanceAuthentication);
            GetRoleProvider().UpdateConnectorStatus(session.Service.ConnectorStatus);

            var reply = new AdvanceAuthenticationReply();
            if (response is CallResponse)
            {
                var callResponse = (CallResponse)response;
                HandleCallResponse(callResponse, session, clientContext.SessionId, session.User.Sid, request.MechanismName);
                if (session.User.Sid != null)
                {
                    lock (m_lastOnlineMfaSuccess)
                    {
                        m_lastOnlineMfaSuccess[session.User.Sid] = callResponse.Success;
                    }
                }
                reply.CallResponse = callResponse;
            }
            else if (response is AuthenticationResponse)
            {
                var authenticationResponse = (AuthenticationResponse)response;
                if (!authenticationResponse.Success)
                    session.Success = false;
                reply.AuthenticationResponse = authenticationResponse;
            }
            else
            {
                throw new Exception("Unhandled response type");
            }
            return reply;
        }

        /// <summary>
        /// Keeps the program ElevatePrivilege ran for a client that waits for it (RunAsRole /wait).
        /// </summary>
        private void AddWaitedRun(ClientContext clientContext, int threadId, int processId)
        {
            lock (m_waitedRuns)
            {
                m_waitedRuns[Tuple.Create(clientContext.ProcessId, threadId)] = processId;
            }
        }

        /// <summary>
        /// The waiting client lets its program go on. The agent starts the program running
        /// (RunApplication), so this confirms that the program run for this client under that
        /// thread is still running.
        /// </summary>
        private ResumeApplicationReply ResumeApplication(ClientContext clientContext, ResumeApplicationRequest request)
        {
            int processId;
            bool known;
            lock (m_waitedRuns)
            {
                known = m_waitedRuns.TryGetValue(Tuple.Create(clientContext.ProcessId, request.ThreadId), out processId);
            }
            bool running = false;
            if (known)
            {
                try
                {
                    using (Process process = Process.GetProcessById(processId))
                    {
                        running = !process.HasExited;
                    }
                }
                catch (ArgumentException)
                {
                    Log.Verbose("Process {0} of thread {1} is gone", processId, request.ThreadId);
                }
            }
            return new ResumeApplicationReply { Success = running };
        }

        /// <summary>
        /// The waiting client saw its program end; the agent forgets the run.
        /// </summary>
        private EndRunApplicationReply EndRunApplication(ClientContext clientContext, EndRunApplicationRequest request)
        {
            lock (m_waitedRuns)
            {
                foreach (var key in m_waitedRuns.Where(run => run.Key.Item1 == clientContext.ProcessId && run.Value == request.ProcessId).Select(run => run.Key).ToList())
                    m_waitedRuns.Remove(key);
            }
            return new EndRunApplicationReply();
        }

        /// <summary>
        /// Starts the authorization center (041) as the caller, in the caller's session, on the
        /// desktop named.
        /// </summary>
        private RunAuthorizationCenterReply RunAuthorizationCenter(ClientContext clientContext, RunAuthorizationCenterRequest request)
        {
            string authCenterPath = Path.Combine(Environment.CurrentDirectory, AUTH_CENTER_EXE);
            IntPtr token = ProcessCreator2.SetSession(clientContext.AccessToken.WindowsIdentity.Token, (uint)clientContext.SessionId);
            try
            {
                int processId;
                IntPtr processHandle;
                ProcessCreator2.StartWithToken(token, authCenterPath, null, request.DesktopName, Path.GetDirectoryName(authCenterPath), null, 0,
                    false, false, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, null, null, out processId, out processHandle);
                CloseHandle(processHandle);
            }
            finally
            {
                FreeAccessToken(token);
            }
            return new RunAuthorizationCenterReply();
        }
    }
}
