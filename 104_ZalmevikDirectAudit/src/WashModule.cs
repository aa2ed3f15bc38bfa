using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Wash;

namespace Zalmevik.DirectAudit
{
    /// <summary>
    /// Audits logon sessions: at logon it decides from the audit lists whether the session is
    /// audited, logs the logon audit-trail event, shows the audit notice and starts the recorder
    /// (wash) in the session; it keeps each session's desktops with their audit flags and tells
    /// the recorder about them over its session pipe; at logoff it logs the logoff event.
    /// </summary>
    public class WashModule : WdadModuleBase
    {
        /// <summary>
        /// What the module knows of one audited logon session.
        /// </summary>
        public class WashSessionData
        {
            public int SessionId { get; set; }
            public Guid SessionGuid { get; set; }
            public SecurityIdentifier User { get; set; }
            public bool Audited { get; set; }
            /// <summary>Set when group policy lists decided the audit; null otherwise.</summary>
            public bool? AuditOverride { get; set; }
            public DesktopList DesktopList { get; set; }
            public Dictionary<Guid, DesktopInfo> Desktops { get; set; }
        }

        private readonly Broker m_broker;
        private readonly Dictionary<int, WashSessionData> m_sessions = new Dictionary<int, WashSessionData>();
        private readonly object m_lock = new object();
        private AuditedUserHelper m_auditedUserHelper;
        private bool m_videoAudit = true;
        private string m_pausedForDiskSpaceMessage = string.Empty;

        public WashModule(Broker broker)
        {
            Log.Verbose("Wash module is loading");
            m_broker = broker;
        }

        public override void OnStart()
        {
            m_auditedUserHelper = new AuditedUserHelper();
            try
            {
                // Sessions already logged on when the agent starts are audited as if they logged on now.
                foreach (int sessionId in TsAPI.ListSessions())
                {
                    StartSession(sessionId);
                }
            }
            catch (Exception e)
            {
                Log.Error("Unable to list the logon sessions: {0}", e.Message);
            }
        }

        public override void OnStop()
        {
            Log.Verbose("Wash module stopped");
            lock (m_lock)
            {
                m_sessions.Clear();
            }
            WashManager.StopAllOrphanedWashesIfAny();
        }

        public override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            switch (changeDescription.Reason)
            {
                case SessionChangeReason.SessionLogon:
                    StartSession(changeDescription.SessionId);
                    break;
                case SessionChangeReason.SessionLogoff:
                    EndSession(changeDescription.SessionId);
                    break;
            }
        }

        private void StartSession(int sessionId)
        {
            WashSessionData session;
            using (WindowsIdentity identity = TsAPI.GetWindowsIdentity((uint)sessionId))
            {
                bool isOverrideAudit;
                bool audited = m_auditedUserHelper.UserIsAudited(identity, out isOverrideAudit);
                session = new WashSessionData
                {
                    SessionId = sessionId,
                    SessionGuid = Guid.NewGuid(),
                    User = identity.User,
                    Audited = audited,
                    AuditOverride = isOverrideAudit ? audited : null,
                    DesktopList = new DesktopList(),
                    Desktops = new Dictionary<Guid, DesktopInfo>(),
                };
            }
            lock (m_lock)
            {
                m_sessions[sessionId] = session;
            }
            Log.Information("Session {0} ({1}) is {2}audited", sessionId, session.SessionGuid, session.Audited ? "" : "not ");
            if (!session.Audited)
            {
                return;
            }

            AuditTrailEventLogger.GetAuditTrailEventLogger().LogLogonEvent(sessionId);
            UpdateDesktops(session, Helper.GetDesktopInfo(sessionId, session.AuditOverride));
            if (!Wdad.DZWinInstalled())
            {
                Wdad.SendAuditNotificationToDefaultDesktop(sessionId);
            }
            if (string.IsNullOrEmpty(m_pausedForDiskSpaceMessage))
            {
                string wash = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), WashManager.WASH_PROCESS_NAME + ".exe");
                ProcessCreator2.Start(ProcessCreator2.ProcessType.CreateInSession, (uint)sessionId, wash);
            }
        }

        private void EndSession(int sessionId)
        {
            WashSessionData session;
            lock (m_lock)
            {
                if (!m_sessions.TryGetValue(sessionId, out session))
                {
                    return;
                }
                m_sessions.Remove(sessionId);
            }
            if (session.Audited && !Wdad.DZWinInstalled())
            {
                AuditTrailEventLogger.GetAuditTrailEventLogger().LogLogoffEvent(sessionId, session.User);
            }
        }

        /// <summary>
        /// The audited sessions, by session id (a copy).
        /// </summary>
        public Dictionary<int, WashSessionData> GetSessionDetails()
        {
            lock (m_lock)
            {
                return new Dictionary<int, WashSessionData>(m_sessions);
            }
        }

        public override bool? GetSessionAuditOverride(int sessionId)
        {
            WashSessionData session = GetSession(sessionId);
            return session == null ? null : session.AuditOverride;
        }

        public override string PausedForDiskSpaceMessage
        {
            get { return m_pausedForDiskSpaceMessage; }
        }

        /// <summary>
        /// A desktop list update (per session) or a desktop switch from the DirectAuthorize agent:
        /// the desktops get their audit flag and are sent to the session's recorder.
        /// </summary>
        public override WashSessionMessageData OnDesktopInfoChange(WashSessionMessageData desktopListUpdateRequest)
        {
            if (desktopListUpdateRequest is DesktopListUpdateRequestData)
            {
                bool passed = true;
                foreach (KeyValuePair<int, Dictionary<Guid, DesktopInfo>> sessionDesktops in ((DesktopListUpdateRequestData)desktopListUpdateRequest).DesktopListData)
                {
                    WashSessionData session = GetSession(sessionDesktops.Key);
                    if (session == null)
                    {
                        Log.Verbose("Desktops of session {0} ignored: the session is not audited", sessionDesktops.Key);
                        continue;
                    }
                    passed &= UpdateDesktops(session, sessionDesktops.Value);
                }
                return new DesktopListUpdateReplyData
                {
                    Passed = passed,
                    ErrorCode = passed ? DesktopListUpdateReplyData.errorCode.deskTopInfoAccepted : DesktopListUpdateReplyData.errorCode.deskTopInfoRejected,
                };
            }

            if (desktopListUpdateRequest is DeskTopChangeRequestData)
            {
                DesktopInfo desktop = ((DeskTopChangeRequestData)desktopListUpdateRequest).DesktopInfoData;
                WashSessionData session = GetSession(desktop.SessionId);
                if (session == null)
                {
                    return new WashSessionErrorReplyData { ShortMessage = SafeFormat.Format("Session {0} is not audited", desktop.SessionId), Detail = desktop.Name };
                }
                DesktopInfo known;
                lock (m_lock)
                {
                    session.Desktops.TryGetValue(desktop.Guid, out known);
                }
                desktop.Audit = known != null ? known.Audit : GetDesktopAudit(session, desktop);
                if (!WashSessionPipeClient.SendDesktopSwitchInfo(desktop.SessionId, desktop, AgentSettings.WashPipeTimeout))
                {
                    return new WashSessionErrorReplyData { ShortMessage = SafeFormat.Format("Unable to tell the recorder of session {0} about desktop '{1}'", desktop.SessionId, desktop.Name), Detail = desktop.Guid.ToString() };
                }
                return new DeskTopChangeReplyData();
            }

            return new WashSessionErrorReplyData { ShortMessage = "Unknown wash request", Detail = desktopListUpdateRequest == null ? "<null>" : desktopListUpdateRequest.GetType().Name };
        }

        private bool UpdateDesktops(WashSessionData session, Dictionary<Guid, DesktopInfo> desktops)
        {
            foreach (DesktopInfo desktop in desktops.Values)
            {
                desktop.SessionId = session.SessionId;
                desktop.Audit = GetDesktopAudit(session, desktop);
            }
            Dictionary<Guid, DesktopInfo> newDesktops = null;
            lock (m_lock)
            {
                session.DesktopList.UpdateDesktopList(desktops, ref newDesktops);
                session.Desktops = desktops;
            }
            return WashSessionPipeClient.SendDesktopInfo(session.SessionId, desktops, AgentSettings.WashPipeTimeout);
        }

        /// <summary>
        /// Group policy's decision for the session wins; otherwise the desktop is audited when the
        /// session or the desktop is always audited, or auditing was asked for now.
        /// </summary>
        private static bool GetDesktopAudit(WashSessionData session, DesktopInfo desktop)
        {
            if (session.AuditOverride.HasValue)
            {
                return session.AuditOverride.Value;
            }
            return desktop.SessionAlwaysAuditStatus || desktop.DeskTopAlwaysAuditStatus || desktop.DeskTopAuditNowStatus;
        }

        public override void VideoAuditChange(bool videoAudit)
        {
            m_videoAudit = videoAudit;
            foreach (int sessionId in GetSessionDetails().Keys)
            {
                WashSessionPipeClient.SendVideoAuditInfo(sessionId, m_videoAudit, AgentSettings.WashPipeTimeout);
            }
        }

        public override void UpdateAuditedUsers(object sender, AuditNoAuditListUpdatedEventArgs e)
        {
            m_auditedUserHelper = e.AuditedUserHelper;
        }

        public override void DiskSpaceCheckUpdate(object sender, DiskSpaceCheckUpdateEventArgs e)
        {
            m_pausedForDiskSpaceMessage = e.Pause ? e.Message : string.Empty;
        }

        private WashSessionData GetSession(int sessionId)
        {
            lock (m_lock)
            {
                WashSessionData session;
                return m_sessions.TryGetValue(sessionId, out session) ? session : null;
            }
        }
    }
}
