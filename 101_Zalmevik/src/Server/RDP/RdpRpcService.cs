/*
 * Handles the proxy side of RDP sessions that the cloud asks for. RdpConnect builds a context
 * DataEntity from the jump description and the caller's RPC identity. When auditing is on, it adds
 * an audit session as a surface listener, then registers an RdpConnectionInstance under the
 * connection id with a new RdpShuffler as its sender. Client data and close notices arrive either
 * as RPC calls (RdpData, RdpClose) or as SignalR "RdpHub" callbacks registered once under a static
 * lock. Both routes reach the same static handlers, which look the session up in SessionManager.
 * Terminate, Shutdown and ClientRdpClose end sessions and remove them from Service.
 */
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.ProxySignalR;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Common;
using Zalmevik.Server.Common.RDP;
using Zalmevik.Server.Interface;
using log4net;
using Microsoft.AspNet.SignalR.Client;
using FreeRDP;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Server.RDP
{
    public class RdpRpcService : CloudOnlyRpcController, IRdpCloudToProxy, IRdpRemoteAppCloudToProxy
    {
        /// <summary>
        /// Static logger for the static handlers, which cannot use the instance Logger.
        /// </summary>
        private static ILog s_logger = LogManager.GetLogger("RdpRpcService");
        /// <summary>
        /// Set only after a hub proxy was obtained, so registration is retried while the hub is
        /// unavailable.
        /// </summary>
        private static bool s_callbacksInitialized = false;
        static object s_lockObject = new object();

        /// <summary>
        /// Registers the SignalR callbacks once; if GetHubProxyIncoming returns null, the flag
        /// stays false and a later call (each RdpConnect calls this) tries again. The lock keeps
        /// concurrent callers from registering the handlers twice.
        /// </summary>
        private static void InitIncomingCallbacks()
        {
            lock (s_lockObject)
            {
                if (!s_callbacksInitialized)
                {
                    var hubProxy = HubManager.GetHubProxyIncoming("RdpHub");
                    if (hubProxy != null)
                    {
                        // SignalR supplies the packets as IList, so this reaches the IList
                        // overload, which converts them to an array.
                        hubProxy.On<string, IList<DataEntity>, long>("RdpDataForServer", (connId, data, seq) => { RdpDataToServer(connId, data, seq); });
                        hubProxy.On<string>("RdpClose", (connId) => { ClientRdpClose(connId); });
                        s_callbacksInitialized = true;
                    }
                }
            }
        }

        /// <summary>
        /// Tries registration as soon as the type is first used; RdpConnect repeats the attempt in
        /// case the hub was not ready then.
        /// </summary>
        static RdpRpcService()
        {
            InitIncomingCallbacks();
        }

        public SessionDetails RdpConnect(JumpSessionDescription desc, string connId)
        {
            InitIncomingCallbacks();

            // One new Guid per connect serves as the returned SessionGuid, the ConnectionGuid
            // context field and, when auditing, the audit id.
            var sessionGuid = Guid.NewGuid();
            Logger.DebugFormat("New RDP => ConnId: {0} to {1} given session id: {2}", connId, desc.Host, sessionGuid.ToString());

            var info = RpcHostEndpointRegistrar.RpcContext;
            // Identity has the form "<proxy guid>|<hub connection id>", tying the session to this
            // proxy and its current hub connection.
            var sessionIdentity = string.Format("{0}|{1}", Settings.ProxyGuid.ToString(), HubManager.ConnectionId());

            // RdpShuffler.Start later reads ConnectionId and JumpSessionDescriptor from this
            // context, and its close handling reads CallerEmail.
            var context = new DataEntity();
            context.Set(RdpConnectionInstance.RdpContextFields.JumpSessionDescriptor, desc);
            context.Set(RdpConnectionInstance.RdpContextFields.CallerEmail, info.CallInfo.WindowsIdentityName);
            context.Set(RdpConnectionInstance.RdpContextFields.CallerSID, info.CallInfo.SID);
            context.Set(RdpConnectionInstance.RdpContextFields.CallerDisplayName, info.CallInfo.UserDisplayName);
            context.Set(RdpConnectionInstance.RdpContextFields.CallerHostName, info.CallInfo.HostName);
            context.Set(RdpConnectionInstance.RdpContextFields.CallerIP, info.CallInfo.FromIP);
            context.Set(RdpConnectionInstance.RdpContextFields.ConnectionId, connId);
            context.Set(RdpConnectionInstance.RdpContextFields.ConnectionGuid, sessionGuid.ToString());
            context.Set(RdpConnectionInstance.RdpContextFields.SessionIdentity, sessionIdentity);

            var sessionDetails = new SessionDetails
            {
                ProxyVersion = RdpConnectionInstance.GetRdpProxyVersion(),
                SessionGuid = sessionGuid.ToString()
            };

            IRdpSurfaceListener[] rdpSurfaceListeners = null;
            AuditSessionInfo auditInfo = null;

            // Target account: ProtocolOptions "Username" wins; if ProtocolOptions is null or the
            // value is null or empty, desc.UserName is used.
            var targetUserName = "";
            if (desc.ProtocolOptions != null)
                targetUserName = desc.ProtocolOptions.Get<string>("Username");
            if (String.IsNullOrEmpty(targetUserName))
                targetUserName = desc.UserName;

            // Auditing needs an auditor that is auditing, plus the setting, which counts as true
            // when absent.
            if (AuditorManager.Auditor != null
                && AuditorManager.Auditor.IsAuditing
                && Settings.GetBool("CPS.DesktopApp.AuditInfoEnabled", true))
            {
                auditInfo = new AuditSessionInfo()
                {
                    SessionGuid = sessionGuid,
                    TargetHostname = desc.Host,
                    TargetUserName = targetUserName,
                    Width = desc.Width,
                    Height = desc.Height,
                    UserName = context.Get<string>(RdpConnectionInstance.RdpContextFields.CallerEmail),
                    UserSid = context.Get<string>(RdpConnectionInstance.RdpContextFields.CallerSID),
                    DisplayName = context.Get<string>(RdpConnectionInstance.RdpContextFields.CallerDisplayName),
                    ClientHostname = context.Get<string>(RdpConnectionInstance.RdpContextFields.CallerHostName),
                    ClientIp = context.Get<string>(RdpConnectionInstance.RdpContextFields.CallerIP),
                };

                IRdpAuditSession auditSession = AuditorManager.Auditor.CreateRdpSession(auditInfo);
                // The audit session is the only surface listener; with auditing off the listener
                // array stays null.
                rdpSurfaceListeners = new IRdpSurfaceListener[1];
                rdpSurfaceListeners[0] = auditSession;

                sessionDetails.AuditId = auditInfo.SessionGuid.ToString();
                sessionDetails.AuditState = AuditState.Available;
            }
            else
            {
                sessionDetails.AuditState = AuditState.Disabled;
            }

            sessionDetails.SessionIdentity = sessionIdentity;

            Logger.DebugFormat("Session identity: {0}", sessionDetails.SessionIdentity);

            // Logon success is audited only after the session is built and added; if either
            // throws, a failure with the exception message is audited and the exception is
            // rethrown, so no SessionDetails is returned.
            try
            {
                var session = new RdpConnectionInstance(context, new RdpShuffler(), rdpSurfaceListeners);
                Service.TryAddSession(connId, session);

                if ( auditInfo != null )
                {
                    AuditorManager.Auditor?.AuditTrailLogonSuccess(auditInfo);
                }
            }
            catch (Exception e)
            {
                if (auditInfo != null)
                {
                    AuditorManager.Auditor?.AuditTrailLogonFailure(auditInfo, e.Message);
                }
                throw;
            }
            return sessionDetails;
        }

        /// <summary>
        /// Fire-and-forget RPC entry for client input; forwards to the shared static handler.
        /// </summary>
        [RpcCallBehavior(AllowAnonymous = false, FireAndForget = true)]
        public void RdpData(string connId, DataEntity[] dataPackets, long sequenceNumber)
        {
            RdpDataToServer(connId, dataPackets, sequenceNumber);
        }

        /// <summary>
        /// Shared by the RPC and SignalR paths; the packets and sequence number go to the session
        /// unchanged.
        /// </summary>
        public static void RdpDataToServer(string connectionId, DataEntity[] dataPackets, long sequenceNumber)
        {
            s_logger.DebugFormat("RDP data to server => ConnId: {0} Packet count: {1}", connectionId, dataPackets.Length);
            var session = SessionManager.GetSession<RdpConnectionInstance>(connectionId);
            session.IncomingClientPackets(dataPackets, sequenceNumber);
        }

        /// <summary>
        /// SignalR overload; copies the list into an array for the array overload.
        /// </summary>
        public static void RdpDataToServer(string connectionId, IList<DataEntity> dataPackets, long sequenceNumber)
        {
            RdpDataToServer(connectionId, dataPackets.ToArray(), sequenceNumber);
        }

        // Client sent close notification to us, cleanup now
        public void RdpClose(string connId)
        {
            ClientRdpClose(connId);
        }

        /// <summary>
        /// Throws if no session object exists under the id or if it is not an RdpJumperConnection;
        /// otherwise turns watching on.
        /// </summary>
        public void WatchSession(string sessionId)
        {
            object o = SessionManager.TryGetSessionObject(sessionId);
            if (o == null)
                throw new Exception("session not found");
            RdpJumperConnection session = o as RdpJumperConnection;
            if (session == null)
                throw new Exception("wrong session type");
            session.Watch(true);
        }


        /// <summary>
        /// Reports a missing session as false rather than throwing, and refreshes the session's
        /// keep-alive only when it exists.
        /// </summary>
        public bool SessionKeepAlive(string connId)
        {
            s_logger.DebugFormat("RDP keep alive => ConnId: {0}", connId);

            var session = SessionManager.TryGetSession<RdpConnectionInstance>(connId);
            if (session == null)
            {
                s_logger.DebugFormat("Session does not exist, returning false");
                return false;
            }

            session.KeepAlive();

            return true;
        }

        /// <summary>
        /// Unknown ids and objects that are not IRdpSession are ignored; otherwise the session is
        /// closed with ServerInitiatedDisconnect as the reason text, then removed.
        /// </summary>
        public static void Terminate(string connectionID)
        {
            var session = SessionManager.TryGetSessionObject(connectionID) as IRdpSession;
            if (session != null)
            {
                session.Close(RdpError.ServerInitiatedDisconnect.ToString());
                Service.TryRemoveSession(connectionID);
            }
        }

        /// <summary>
        /// Disconnects and removes every registered IRdpSession.
        /// </summary>
        public static void Shutdown()
        {
            SessionManager.ForEachSession<IRdpSession>((connId, instance) =>
            {
                instance.Disconnect();
                Service.TryRemoveSession(connId);
            });
        }

        /// <summary>
        /// Client-initiated close: looks up the RdpConnectionInstance, disconnects it and removes
        /// it from Service.
        /// </summary>
        public static void ClientRdpClose(string connectionId)
        {
            s_logger.DebugFormat("RDP close => ConnId: {0}", connectionId);
            var session = SessionManager.GetSession<RdpConnectionInstance>(connectionId);

            session.Disconnect();
            Service.TryRemoveSession(connectionId);
        }
    }
}
