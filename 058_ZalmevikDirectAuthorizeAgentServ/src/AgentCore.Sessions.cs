using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// The agent's tables of Windows sessions, DirectAuthorize logons and pending run-as
    /// processes, and its connected/disconnected state.
    /// </summary>
    public partial class AgentCore
    {
        #region Windows sessions

        private bool IsSessionInitialized(int sessionId)
        {
            lock (m_sessions)
            {
                return m_sessions.ContainsKey(sessionId);
            }
        }

        private bool TryGetSession(int sessionId, out Session session)
        {
            lock (m_sessions)
            {
                return m_sessions.TryGetValue(sessionId, out session);
            }
        }

        /// <summary>
        /// The session; an exception when the agent does not know it
        /// </summary>
        private Session GetSession(int sessionId)
        {
            Session session;
            if (!TryGetSession(sessionId, out session))
                throw new Exception(SafeFormat.Format("Session {0} is not initialized", sessionId));
            return session;
        }

        private void StoreSession(Session session)
        {
            Session old;
            lock (m_sessions)
            {
                m_sessions.TryGetValue(session.SessionId, out old);
                m_sessions[session.SessionId] = session;
            }
            if (old != null && old != session)
                old.Dispose();
        }

        private void RemoveSession(int sessionId)
        {
            Session session;
            lock (m_sessions)
            {
                if (!m_sessions.TryGetValue(sessionId, out session))
                    return;
                m_sessions.Remove(sessionId);
            }
            session.Dispose();
        }

        private Desktop GetDesktop(int sessionId, string desktopName)
        {
            return GetSession(sessionId).GetDesktop(desktopName);
        }

        /// <summary>
        /// Forgets the tray processes that have exited. The caller holds m_dzTrayProcesses.
        /// </summary>
        private void DzTrayCacheCleanup()
        {
            foreach (var process in m_dzTrayProcesses.Where(p => p.HasExited).ToList())
            {
                m_dzTrayProcesses.Remove(process);
                process.Dispose();
            }
        }

        #endregion

        #region DirectAuthorize logons

        private void StoreLogonInfo(LogonInfo logonInfo)
        {
            lock (m_logonInfo)
            {
                m_logonInfo[logonInfo.DzLogonId] = logonInfo;
            }
        }

        private bool TryGetLogonInfo(Luid dzLogonId, out LogonInfo logonInfo)
        {
            lock (m_logonInfo)
            {
                return m_logonInfo.TryGetValue(dzLogonId, out logonInfo);
            }
        }

        /// <summary>
        /// The logon the agent made for a role; an exception for a logon it does not know
        /// </summary>
        private LogonInfo GetLogonInfo(Luid dzLogonId)
        {
            LogonInfo logonInfo;
            if (!TryGetLogonInfo(dzLogonId, out logonInfo))
                throw new Exception(SafeFormat.Format("Logon {0} is not a DirectAuthorize logon", dzLogonId));
            return logonInfo;
        }

        private bool RemoveLogonInfo(Luid dzLogonId)
        {
            lock (m_logonInfo)
            {
                return m_logonInfo.Remove(dzLogonId);
            }
        }

        /// <summary>
        /// The user behind the token: for a logon the agent made for a role, the user who asked
        /// for it; otherwise the token's own user.
        /// </summary>
        private SecurityIdentifier GetActualUser(AccessToken accessToken)
        {
            LogonInfo logonInfo;
            if (TryGetLogonInfo(accessToken.LogonId, out logonInfo) && logonInfo.BaseUserSid != null)
                return logonInfo.BaseUserSid;
            return accessToken.PrimarySid;
        }

        private SamName GetActualSamName(AccessToken accessToken)
        {
            LogonInfo logonInfo;
            if (TryGetLogonInfo(accessToken.LogonId, out logonInfo) && logonInfo.BaseSamName != null)
                return logonInfo.BaseSamName;
            return accessToken.SamName;
        }

        private Luid GetActualLogonId(AccessToken accessToken)
        {
            LogonInfo logonInfo;
            Luid logonId = accessToken.LogonId;
            if (TryGetLogonInfo(logonId, out logonInfo))
                return logonInfo.BaseLogonId;
            return logonId;
        }

        #endregion

        #region Run-as processes

        /// <summary>
        /// Keeps the token facts for the process the client thread is about to create, until the
        /// logon component asks for them.
        /// </summary>
        private void SetRunAsProcessInfo(ProcessInfo processInfo)
        {
            lock (m_runAsProcessInfo)
            {
                m_runAsProcessInfo[processInfo.ThreadId] = processInfo;
            }
        }

        /// <summary>
        /// Hands out (once) the token facts kept for the thread; null when there are none.
        /// </summary>
        private ProcessInfo GetRunAsProcessInfo(int threadId)
        {
            lock (m_runAsProcessInfo)
            {
                ProcessInfo processInfo;
                if (!m_runAsProcessInfo.TryGetValue(threadId, out processInfo))
                    return null;
                m_runAsProcessInfo.Remove(threadId);
                return processInfo;
            }
        }

        private static void FreeAccessToken(IntPtr token)
        {
            if (token != IntPtr.Zero)
                CloseHandle(token);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        #endregion

        #region Connection state

        private bool IsConnected()
        {
            return CurrentState == AgentState.Connected;
        }

        /// <summary>
        /// The domain was lost: the agent serves from its caches until the reconnect succeeds.
        /// </summary>
        private void Disconnect()
        {
            lock (m_stateMutex)
            {
                if (CurrentState == AgentState.Connected)
                    CurrentState = AgentState.NotConnected;
            }
            if (m_reconnectUpdater != null)
                m_reconnectUpdater.RequestRun();
        }

        private void CheckForDisconnect(Exception ex)
        {
            if (ExceptionHandler.IsDisconnectedException(ex))
                Disconnect();
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            Log.Verbose("Network address changed");
            if (m_reconnectUpdater != null)
                m_reconnectUpdater.RequestRun();
        }

        private static TimeSpan GetComputerUpTime()
        {
            return TimeSpan.FromMilliseconds(GetTickCount64());
        }

        [DllImport("kernel32.dll")]
        private static extern ulong GetTickCount64();

        #endregion
    }
}
