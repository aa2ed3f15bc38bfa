/*
 * Handles SSH terminal requests from the cloud: connecting, answering continuation (MFA) prompts,
 * and forwarding keystroke data, heartbeats, resizes and closes to the SshConnectionInstance
 * registered under a connection id. SshConnect builds the instance, registers it with Service, and
 * starts auditing once no continuation prompt remains. If a prompt is still pending,
 * SshSendContinuationResponse finishes the audit logon after the prompt is answered. The data,
 * heartbeat, close and resize handlers are reachable both as RPC methods and as static callbacks,
 * which are registered once on the SignalR hub under a lock and a flag. Shutdown sets a
 * process-wide flag and then closes every SSH session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using System.Security.Cryptography;
using Zalmevik.Server.Interface;
using Microsoft.AspNet.SignalR.Client;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Common;

using log4net;
using System.Linq;

namespace Zalmevik.Server.SSH
{
    public class SshRpcService : Cloud.Core.ProxyLib.CloudOnlyRpcController, ISshCloudToProxy
    {
        private const string InvalidCredentials = "Invalid credentials";
        private const string PermissionDenied = "Permission denied";
        private static readonly ILog s_logger = LogManager.GetLogger("SshRpcService");
        /// <summary>
        /// Set only after the handlers are attached; it stays false when the hub lookup returns
        /// null, so a later call tries again.
        /// </summary>
        private static bool s_callbacksInitialized = false;
        private static object s_lockObject = new object();
        private static object s_isShuttingDownLockObject = new object();
        /// <summary>
        /// Read and written only through IsShuttingDown, which uses its own lock, separate from the
        /// callback registration lock.
        /// </summary>
        private static bool s_isShuttingDown = false;

        internal static bool IsShuttingDown
        {
            get { lock (s_isShuttingDownLockObject) { return s_isShuttingDown; } }
            set { lock (s_isShuttingDownLockObject) { s_isShuttingDown = value; } }
        }

        private static void InitIncomingCallbacks()
        {
            // The lock plus the flag make registration happen once; without them, concurrent or
            // repeated calls would attach each hub handler more than once.
            lock (s_lockObject)
            {
                if (s_callbacksInitialized)
                {
                    return;
                }

                var hub = Cloud.Core.ProxySignalR.HubManager.GetHubProxyIncoming("SshTermHub");
                if (hub != null)
                {
                    // Each hub message is routed to the same static handler that the matching RPC
                    // method uses.
                    hub.On<string, byte[], int>("DataToUnix", (connId, data, seq) => DataToUnix(connId, data, seq));
                    hub.On<string>("HeartBeat", (connId) => DoSshHeartBeat(connId));
                    hub.On<string>("SshClose", (connId) => DoSshClose(connId));
                    hub.On<string, int, int>("SshResize", (connId, h, w) => DoSshResize(connId, h, w));
                    s_callbacksInitialized = true;
                }
            }
        }

        /// <summary>
        /// This is the first registration attempt; SshConnect calls InitIncomingCallbacks again in
        /// case the hub was not yet available.
        /// </summary>
        static SshRpcService() { InitIncomingCallbacks(); }

        /// <summary>
        /// Builds and registers a connection for connId from the jump description, opening an audit
        /// session when auditing is on, and returns its session details. Any failure is audited as
        /// a logon failure and rethrown.
        /// </summary>
        public SessionDetails SshConnect(JumpSessionDescription desc, string connId)
        {
            s_logger.DebugFormat("SSHConnection request is received. connId: {0}, Host: {1}, User {2}", connId, desc.HostName, desc.UserName);

            InitIncomingCallbacks();

            string akUsername = null;
            string script = string.Empty;
            Dictionary<string, object> vars = new Dictionary<string, object>();
            bool mfaEnabled = false;
            bool daSignatureEnabled = false;

            if (desc.ProtocolOptions != null)
            {
                // The V2 script wins; the older AutoExecScript key is read only when V2 is absent
                // or empty.
                script = desc.ProtocolOptions.Get<string>("AutoExecScriptV2", string.Empty);
                if (string.IsNullOrEmpty(script))
                {
                    script = desc.ProtocolOptions.Get<string>("AutoExecScript");
                }
                
                vars["JintIncludeScripts"] = desc.ProtocolOptions.Get("JintIncludeScripts");
                vars["JintParameters"] = desc.ProtocolOptions.Get("JintParameters");
                vars["Username"] = desc.ProtocolOptions.Get("Username");
                // A Username protocol option overrides desc.UserName as the target account name
                // recorded in the audit; desc.UserName is used when the option is null or empty.
                akUsername = desc.ProtocolOptions.Get("Username");
                vars["Password"] = desc.ProtocolOptions.Get("Password");
                vars["Action"] = desc.ProtocolOptions.Get("Action");
                vars["Mode"] = desc.ProtocolOptions.Get("Mode");

                mfaEnabled = desc.ProtocolOptions.Get<bool>("EnableMfa", false);
                daSignatureEnabled = desc.ProtocolOptions.Get<bool>("DaSignatureEnabled", false);
            }
            else
            {
                // Gives later code a non-null, empty options entity when the caller sent none.
                desc.ProtocolOptions = new DataEntity();
            }

            if (string.IsNullOrEmpty(akUsername))
            {
                akUsername = desc.UserName;
            }

            // One GUID serves as the session id, the audit session key and the last field of the
            // signed data.
            Guid sessionGuid = Guid.NewGuid();
            string sessionId = sessionGuid.ToString();
            s_logger.DebugFormat("New SSH => ConnId: {0} to {1} given session id: {2}", connId, desc.Host, sessionId);

            RpcContext ctx = RpcHostEndpointRegistrar.RpcContext;
            string userName = ctx.CallInfo.WindowsIdentityName;
            ISshAuditSession session = null;
            Audit.AuditSessionInfo sessionInfo = null;

            bool isAudit = false;
            if (AuditorManager.Auditor != null && AuditorManager.Auditor.IsAuditing)
            {
                isAudit = true;
                sessionInfo = new Audit.AuditSessionInfo()
                {
                    SessionGuid = sessionGuid,
                    TargetHostname = desc.Host,
                    TargetUserName = akUsername,
                    Width = desc.Width,
                    Height = desc.Height,
                    UserName = userName,
                    UserSid = ctx.CallInfo.SID,
                    DisplayName = ctx.CallInfo.UserDisplayName,
                    ClientHostname = ctx.CallInfo.HostName,
                    ClientIp = ctx.CallInfo.FromIP,
                };

                session = AuditorManager.Auditor.CreateSshSession(sessionInfo);
            }

            // Signing is done only for audited sessions, so DaSignatureEnabled has no effect
            // without an active auditor.
            daSignatureEnabled &= isAudit;

            try
            {
                SshConnectionInstance ci = new SshConnectionInstance(
                    connId, 
                    desc, 
                    sessionId, 
                    session, 
                    userName,
                    script,
                    vars,
                    mfaEnabled,
                    // Generate the variables dictionary asynchronously, in case we need to make expensive calls.
                    slave =>
                    {
                        Dictionary<string, string> daVars = new Dictionary<string, string>();
                        if (daSignatureEnabled)
                        {
                            // The fields are joined with colons in this order: user, slave local
                            // port, host, current Unix seconds and session GUID, for example
                            // user:2222:host:<seconds>:<guid>.
                            string data = string.Format("{0}:{1}:{2}:{3}:{4}", desc.UserName, slave.LocalPort, desc.Host,
                                DateTimeOffset.UtcNow.ToUnixTimeSeconds(), sessionGuid);
                            // data is replaced with whatever the cloud's SignData returns for it.
                            Cloud.Core.ProxyLib.ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
                            {
                                data = channel.SignData(data);
                            });
                            // When signing is off, the returned dictionary is empty.
                            daVars.Add("zalmevik_cip_da_data", data);
                        }
                        return daVars;
                    });
                
                // Registers the instance under connId, the same key that the data, heartbeat,
                // resize and close handlers use to find it.
                Service.TryAddSession(connId, ci);

                Interface.SessionDetails details = ci.GetSessionDetails();
                // A non-empty ContinuationPrompt means the server is still waiting on a challenge
                // such as MFA. In that case, starting the audit recording and logging success are
                // left to SshSendContinuationResponse.
                if (isAudit && string.IsNullOrEmpty(details.ContinuationPrompt))
                {
                    session.Start(null);
                    AuditorManager.Auditor?.AuditTrailLogonSuccess(sessionInfo);
                }

                // Blanked on the success path, after the instance has been created.
                desc.Password = "";
                
                s_logger.DebugFormat("SSHConnection request is processed. connId: {0}, Host: {1}, User {2}", connId, desc.HostName, desc.UserName);
                return details;
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("SSHConnection request failed. connId: {0}, Host: {1}, User {2}", connId, desc.HostName, desc.UserName);
                if (isAudit)
                {
                    AuditorManager.Auditor?.AuditTrailLogonFailure(sessionInfo, GetExceptionMessage(e));
                }

                // Rethrows the original exception after auditing, so the caller still sees the
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Passes the user's answer to a pending challenge and reports the outcome in MfaState and
        /// MfaMessage rather than throwing, because failures of the response itself are caught.
        /// </summary>
        public SessionDetails SshSendContinuationResponse(string connId, string response)
        {
            SshConnectionInstance ci = SessionManager.GetSession<SshConnectionInstance>(connId);

            SessionStartState mfaState;
            string mfaMessage = null;
            try
            {
                // AuthenticationException maps to invalid credentials and
                // UnauthorizedAccessException to permission denied; any other exception maps to
                // unknown failure with the exception's own message.
                ci.SendContinuationResponse(response);
                mfaState = SessionStartState.MfaSuccess;
            }
            catch (AuthenticationException)
            {
                mfaState = SessionStartState.MfaAuthenticationFailure;
                mfaMessage = InvalidCredentials;
            }
            catch (UnauthorizedAccessException)
            {
                mfaState = SessionStartState.MfaPermissionDenied;
                mfaMessage = PermissionDenied;
            }
            catch (Exception e)
            {
                mfaState = SessionStartState.MfaUnknownFailure;
                mfaMessage = e.Message;
            }

            // Read after the response, so ContinuationPrompt reflects any further challenge the
            // server issued.
            SessionDetails details = ci.GetSessionDetails();
            details.MfaState = mfaState;
            details.MfaMessage = mfaMessage;

            // We do NOT support re-authentication for second and subsequent MFA challenges, so if authentication
            // failed we can just leave things as is and not audit the logon attempt
            if (AuditorManager.Auditor != null && AuditorManager.Auditor.IsAuditing
                && string.IsNullOrEmpty(details.ContinuationPrompt))
            {
                Audit.ISshAuditSession sshSession = ci.SshAuditSession;
                if (sshSession != null && sshSession.AuditSessionInfo != null)
                {
                    // The audit recording is started only on success; failures are logged to the
                    // audit trail with the mapped message.
                    if (mfaState == SessionStartState.MfaSuccess)
                    {
                        sshSession.Start(null);
                        AuditorManager.Auditor.AuditTrailLogonSuccess(sshSession.AuditSessionInfo);
                    }
                    else
                    {
                        AuditorManager.Auditor.AuditTrailLogonFailure(sshSession.AuditSessionInfo, mfaMessage);
                    }
                }
                else
                {
                    s_logger.DebugFormat("Unexpecting missing audit session info");
                }
            }
            s_logger.DebugFormat("continuation prompt: '{0}'", details.ContinuationPrompt ?? "<none>");
            return details;
        }

        /// <summary>
        /// Each tuple is (connId, seq, data). A failure for one session is logged at debug level
        /// and does not stop delivery of the rest.
        /// </summary>
        private static void RealDataToUnix(IEnumerable<Tuple<string, int, byte[]>> bits)
        {
            foreach (var bit in bits)
            {
                try
                {
                    // The argument order is swapped: data goes first and the sequence number
                    // second.
                    SessionManager.GetSession<SshConnectionInstance>(bit.Item1).IncomingClientData(bit.Item3, bit.Item2);
                }
                catch (Exception e)
                {
                    s_logger.DebugFormat("Problem sending data to unix for {0}: {1}", bit.Item1, e);
                }
            }
        }

        // messages from the cloud  
        // these all have to static because the Cloud proxy only knows about the message names

        public static void DataToUnix(string connId, byte[] data, int seq)
        {
            s_logger.DebugFormat("Got seq {0} for {1} ({2} bytes)", seq, connId, data.Length);
            // Wraps the single chunk so that the same per-item error handling applies.
            RealDataToUnix(new[] { Tuple.Create(connId, seq, data) });
        }

        /// <summary>
        /// RPC entry that takes the same path as the hub's DataToUnix message.
        /// </summary>
        [RpcCallBehavior(AllowAnonymous = false, FireAndForget = true)]
        public void SshDataToUnix2(string connId, byte[] data, int seq)
        {
            DataToUnix(connId, data, seq);
        }

        public bool SshSessionKeepAlive(string connId)
        {
            // Returns true for any connId without looking the session up.
            return true;
        }

        public static bool DoSshHeartBeat(string connId)
        {
            // Returns false when no session exists for connId or when it is not an
            // SshConnectionInstance.
            object obj = SessionManager.TryGetSessionObject(connId);
            if (obj is SshConnectionInstance)
            {
                (obj as SshConnectionInstance).HeartBeat();
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SshHeartBeat(string connId)
        {
            return DoSshHeartBeat(connId);
        }

        public static void DoSshClose(string connId)
        {
            // Unknown ids are ignored; a found session is closed with reason Normal and then
            // removed from the service.
            SshConnectionInstance instance = SessionManager.TryGetSession<SshConnectionInstance>(connId);
            if (instance != null)
            {
                instance.Close(SSHConnectionCloseReason.Normal);
                Service.TryRemoveSession(connId);
                s_logger.DebugFormat("SSHConnection is closed. connId: {0}", connId);
            }
        }
        public void SshClose(string connId)
        {
            DoSshClose(connId);
        }

        public static void DoSshResize(string connId, int newHeight, int newWidth)
        {
            // Height comes before width, matching the argument order of the hub message.
            SessionManager.GetSession<SshConnectionInstance>(connId).Resize(newHeight, newWidth);
        }

        public void SshResize(string connId, int newHeight, int newWidth)
        {
            DoSshResize(connId, newHeight, newWidth);
        }

        /// <summary>
        /// Closes with reason Terminated and announces the close; unlike DoSshClose, it does not
        /// remove the session from Service.
        /// </summary>
        public static void Terminate(string connectionID)
        {
            var session = SessionManager.TryGetSessionObject(connectionID) as ISshSession;
            if (session != null)
            {
                session.Close(SSHConnectionCloseReason.Terminated);
                session.AnnounceClose();
            }
        }


        public static void Shutdown()
        {
            // The flag is set before any session is closed, so code that checks IsShuttingDown
            // during the closes already sees it.
            IsShuttingDown = true;
            SessionManager.ForEachSession<ISshSession>((connId, instance) =>
            {
                instance.Close(SSHConnectionCloseReason.ProxyServerShutdown);
                instance.AnnounceClose();
            });
        }
        #region audit

        /// <summary>
        /// Uses the same exception-to-message mapping as SshSendContinuationResponse, so audit
        /// failure messages match the MFA messages.
        /// </summary>
        private static string GetExceptionMessage(Exception ex)
        {
            string message;
            if (ex is AuthenticationException)
            {
                message = InvalidCredentials;
            }
            else if (ex is UnauthorizedAccessException)
            {
                message = PermissionDenied;
            }
            else
            {
                message = ex.Message;
            }

            return message;
        }

        #endregion

        public void WatchSession(string sessID)
        {
#pragma warning disable 618
            // this is ok as internal Proxy only
            s_logger.DebugFormat("WatchSession - sessID = {0}", sessID);
            // Throws a plain Exception if the id is unknown or belongs to something other than an
            // SshJumperChannel.
            var objSession = SessionManager.TryGetSessionObject(sessID);
            if (objSession == null)
                throw new Exception("session not found");
            var jumperSession = objSession as SshJumperChannel;
            if (jumperSession == null)
                throw new Exception("wrong session type");
            jumperSession.Watch(true);
#pragma warning restore 618
        }
    }
}
