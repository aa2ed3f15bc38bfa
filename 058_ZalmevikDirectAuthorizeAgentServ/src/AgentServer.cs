/*
 * Runs the agent's Windows service lifecycle. The constructor applies logging, LDAP paging and
 * domain filters from AgentSettings, hooks a crash handler, attaches a registry watcher to the
 * agent key and starts a background clock monitor. Start requires the Local System account, picks
 * a role source, builds the AgentCore, initializes sessions that are already logged in, and only
 * then starts the watcher. SessionChange maps Windows session events onto AgentCore calls, and
 * CheckConfiguration reapplies settings after registry writes. Stop halts the core and watcher,
 * closes every listed session and disposes the core.
 */
namespace Zalmevik.DirectAuthorize.Agent.Service
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;
    using System.Xml;
    using Zalmevik.Garratia;
    using Zalmevik.Garratia.Core;
    using Zalmevik.Garratia.NativeCode;
    using Zalmevik.Garratia.DirectoryServices;
    using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
    using Zalmevik.DirectAudit.Common.Dz;
    using Zalmevik.DirectAuthorize.Agent.Common;
    using Zalmevik.DirectAuthorize.Common;
    using Microsoft.Win32;
    using System.Security.Principal;
    using static Zalmevik.DirectAuthorize.Common.RegistrySchema;

    /// <summary>
    /// Holds the AgentCore, which is null before Start builds it and after Stop or Dispose releases
    /// it; SessionChange and CheckConfiguration both check for null before using it.
    /// </summary>
    public class AgentServer : IDisposable
    {
        /// <summary>
        /// Reports LastSet changes under the agent registry key to CheckConfiguration; it is
        /// started at the end of Start and stopped in Stop.
        /// </summary>
        readonly RegistryWatcher m_configurationWatcher;
        private AgentCore m_agentCore;
        bool m_disposed;
        /// <summary>
        /// Set once here and used only to label event and log messages.
        /// </summary>
        private string m_serviceName;

        public AgentServer()
        {
            // add mailslot trace listener, the logging level will be set when start session.
            // this mailslot trace listener will be used by dzdo, dzinfo..
            MailSlotTraceListener listener = new MailSlotTraceListener(
                "Agent",
                "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            Log.Listeners.Add(listener);

            // Initial level only; CheckConfiguration reads it again after each registry change.
            Log.LoggingLevel = AgentSettings.LoggingLevel;

            Event.EventSource = "The Zalmevik Agent for Windows";

            m_serviceName = "DirectAuthorize Agent";

            DirectoryObject.ThrowIfDirectoryObjectDisposed = true;

            // The same page size goes to directory objects and forest searches and is read only
            // here. The ignored and allowed domain lists are also refreshed in CheckConfiguration.
            DirectoryObject.LdapPageSize = AgentSettings.LdapPageSize;
            ADForest.LdapPageSize = AgentSettings.LdapPageSize;
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // Registered early in construction, so a crash on any thread, including the clock
            // thread, logs an event and writes a minidump.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            m_configurationWatcher = new RegistryWatcher(
                RegistryHive.LocalMachine,
                RegistrySchema.Agent.AGENT_REG_KEY,
                RegistryWatcher.RegChangeNotifyFilter.LastSet);

            // The handler is attached now, but notifications are expected only after Start calls
            // m_configurationWatcher.Start().
            m_configurationWatcher.Changed += CheckConfiguration;

            // monitoring the clock so that we can notice when "roll forward" is invoked or something else changes the clock
            new Thread(MonitorClock) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AgentServer()
        {
            Dispose(false);
        }

        /// <summary>
        /// A second call returns at once. Only the disposing path releases the watcher and the
        /// core; the finalizer path just marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            if (disposing)
            {
                m_configurationWatcher.Dispose();
                if (m_agentCore != null)
                {
                    // Clean up managed resources.
                    m_agentCore.Dispose();
                    // Clearing the field makes later session events and configuration checks skip
                    // the core.
                    m_agentCore = null;
                }
            }
            m_disposed = true;
        }

        /// <summary>
        /// Monitor the clock to catch time changes, for instance when a VM roll-forward takes place.
        /// </summary>
        static void MonitorClock(object state)
        {
            // Loops for the life of the process on a background thread; any exception ends the
            // monitoring and is logged only at verbose level.
            try
            {
                TimeSpan tick = TimeSpan.FromSeconds(1);
                DateTime lastTime = DateTime.Now;
                while (true)
                {
                    Thread.Sleep(tick);
                    DateTime expected = lastTime + tick;
                    DateTime now = DateTime.Now;

                    // Sleep latency of up to one second is tolerated. For example, if the loop
                    // expects lastTime+1s but reads lastTime+5s, the 4s gap is logged. A backward
                    // jump gives a negative gap, which Duration makes positive.
                    if ((now - expected).Duration() > TimeSpan.FromSeconds(1))
                    {
                        Log.Information("Clock changed from {0:yyyy-MM-dd HH:mm:ss.fff} to {1:yyyy-MM-dd HH:mm:ss.fff}", expected, now);
                    }
                    // The baseline moves to the observed time, so one jump is logged once rather
                    // than on every later tick.
                    lastTime = now;
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Problem monitoring clock: {0}", e);
            }
        }

        /// <summary>
        /// Any failure is written to the event log and rethrown, so the caller sees the start fail.
        /// </summary>
        public void Start(string[] args)
        { 
            try
            {
                Event.Information("{0} starting", m_serviceName);

                // A service starts in System32; the agent finds dzsession, dztray and its other
                // files in the current directory, so that is the folder of the exe.
                Environment.CurrentDirectory = Path.GetDirectoryName(typeof(AgentServer).Assembly.Location);

                using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
                {
                    // Compares the current token's user SID with the well-known LocalSystem SID.
                    // Any other account, or no identity at all, stops startup with a message
                    // naming the account.
                    if (wi == null || wi.User != new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null))
                    {
                        throw new Exception(
                            SafeFormat.Format(
                                "The agent can only be run under the 'Local System' account.  It is currently configured to run under the account '{0}'.  Please use the Services control panel to reconfigure the {1} service.",
                                wi == null ? "<unknown>" : wi.Name, m_serviceName));
                    }
                }

                // A configured role file takes precedence; otherwise roles come from AdRoleSource.
                IRoleSource roleSource =  CreateRoleSource();

                if (roleSource == null)
                {
                    roleSource = new AdRoleSource();
                }

                // Must exist before InitializeSessions, which calls into it for each logged-in
                // session.
                m_agentCore = new AgentCore(roleSource);

                //Restore the states of agent if it crashed and restarted.
                InitializeSessions();
                // Registry notifications begin only after the core and the existing sessions are
                // set up.
                m_configurationWatcher.Start();

                Log.Information("{0} started", m_serviceName);
            }
            catch (Exception ex)
            {
                Event.Error("{0} was unable to start: {1}", m_serviceName, ex);
                throw;
            }
        }

        /// <summary>
        /// The role file the XmlRoleStubFilePath setting names, in place of the directory; null
        /// without the setting.
        /// </summary>
        private static IRoleSource CreateRoleSource()
        {
            // A null or empty setting means no role file. XmlDocument.Load throws on a missing or
            // malformed file, and Start's catch reports that error.
            string xmlRoleStubFilePath = AgentSettings.XmlRoleStubFilePath;
            if (string.IsNullOrEmpty(xmlRoleStubFilePath))
                return null;

            Log.Information("Reading roles from the role file {0}", xmlRoleStubFilePath);
            XmlDocument roleDocument = new XmlDocument();
            roleDocument.Load(xmlRoleStubFilePath);
            return new XmlRoleSource(roleDocument);
        }

        public void Stop()
        {
            try
            {
                Event.Information("{0} stopping", m_serviceName);

                // Holds a session-closing failure so that disposing the core still happens; the
                // failure is reported afterwards.
                Exception ex = null;
                m_agentCore.Stop();
                m_configurationWatcher.Stop();

                try
                {
                    CloseSessions();
                }
                catch (Exception e)
                {
                    Log.Verbose("Unable to cleanly close sessions: {0}", e);
                    ex = e;
                }

                // Exceptions raised anywhere in the outer try are logged to the event log and not
                // rethrown.
                if (m_agentCore != null)
                {
                    m_agentCore.Dispose();
                    m_agentCore = null;
                }

                if (null != ex)
                    Event.Error("{0} was unable to stop gracefully: {1}", m_serviceName, ex);
            }
            catch (Exception ex)
            {
                Event.Error("{0} was unable to stop gracefully: {1}", m_serviceName, ex);
            }
        }

        public void SessionChange(SessionChangeDescription sessionChangeDescription)
        {
            Log.Information("Session {0} change event: {1}",
                sessionChangeDescription.SessionId,
                sessionChangeDescription.Reason);

            // Events that arrive before Start builds the core, or after Stop disposes it, are
            // dropped.
            if (null == m_agentCore)
            {
                Log.Verbose(
                    "Ignoring event because AgentCore is not finished constructing or is shutting down");
                return;
            }

            try
            {
                switch (sessionChangeDescription.Reason)
                {
                    case SessionChangeReason.SessionUnlock:
                        // it's possible for a session to be unlocked without the agent ever receiving a session lock
                        // (e.g. hit the hard reset button).  Thus, we'll create a new session with the active directory role source (instead of using
                        // whatever role source was active during the lock).
                        m_agentCore.SessionUnlock(sessionChangeDescription.SessionId);
                        break;
                    case SessionChangeReason.SessionRemoteControl:
                        Log.Verbose("Ignoring session change {0}", sessionChangeDescription.Reason);
                        break;
                    // Remote and console disconnects call MachineLocked with true, while a
                    // Ctrl+Alt+Del lock passes false. All three cases clear the session's logon
                    // success audit flag.
                    case SessionChangeReason.RemoteDisconnect: // "RDP lock"
                        m_agentCore.MachineLocked(sessionChangeDescription.SessionId, true);
                        m_agentCore.ClearLogonSuccessAuditFlag(sessionChangeDescription.SessionId);
                        break;
                    case SessionChangeReason.SessionLock: // "ctrl+Alt+del lock"
                        m_agentCore.MachineLocked(sessionChangeDescription.SessionId, false);
                        m_agentCore.ClearLogonSuccessAuditFlag(sessionChangeDescription.SessionId);
                        break;
                    case SessionChangeReason.ConsoleDisconnect:
                        m_agentCore.MachineLocked(sessionChangeDescription.SessionId, true);
                        m_agentCore.ClearLogonSuccessAuditFlag(sessionChangeDescription.SessionId);

                        break;
                    // Reconnects only update the session's logon type, Console or RemoteDesktop;
                    // the session is not initialized again.
                    case SessionChangeReason.ConsoleConnect:
                        m_agentCore.ChangeSessionLogonType(sessionChangeDescription.SessionId, LogonType.Console);
                        break;
                    case SessionChangeReason.RemoteConnect:
                        m_agentCore.ChangeSessionLogonType(sessionChangeDescription.SessionId, LogonType.RemoteDesktop);
                        break;
                    case SessionChangeReason.SessionLogon:
                        try
                        {
                            // If the notified session has a resolvable user, only that session is
                            // initialized, with true. Otherwise every active or connected session
                            // is initialized with false, and each failure is logged separately so
                            // the remaining sessions still run.
                            if (IsValidSessionId(sessionChangeDescription.SessionId))
                            {
                                m_agentCore.InitializeSession(sessionChangeDescription.SessionId, true);
                            }
                            else
                            {
                                List<int> sessions = GetAllSessions(new[] { TsAPI.WTS_CONNECTSTATE_CLASS.WTSActive, TsAPI.WTS_CONNECTSTATE_CLASS.WTSConnected });
                                foreach(int sessionId in sessions)
                                {
                                    try
                                    {
                                        m_agentCore.InitializeSession(sessionId, false);
                                    }
                                    catch(Exception e)
                                    {
                                        Log.Error("Unable to initialize session {0}: {1}", sessionId, e);
                                    }
                                }
                            }
                        }
                        finally
                        {
                        }
                        break;

                    case SessionChangeReason.SessionLogoff:
                        // Logoff closes the session with true; the Stop path closes sessions with
                        // false.
                        m_agentCore.CloseSession(sessionChangeDescription.SessionId, true);
                        break;
                    default:
                        Log.Error("Don't know how to process session change type '{0}'", sessionChangeDescription.Reason);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure in one event is logged here and does not leave this method.
                Log.Error("Unable to process a session change event: {0}", ex);
            }
        }

        /// <summary>
        /// Used at startup: Active and Disconnected sessions have a logged-on user. The
        /// SessionLogon fallback uses Active and Connected instead.
        /// </summary>
        private static readonly TsAPI.WTS_CONNECTSTATE_CLASS[] LoggedInStates =
        {
            TsAPI.WTS_CONNECTSTATE_CLASS.WTSActive,
            TsAPI.WTS_CONNECTSTATE_CLASS.WTSDisconnected
        };

        /// <summary>
        /// Get sessions in specific states.
        /// </summary>
        private static List<int> GetAllSessions(TsAPI.WTS_CONNECTSTATE_CLASS[] states)
        {
            // Keeps the ids from TsAPI.ListSessions whose state is in the given array; an empty
            // array yields an empty list.
            List<int> sessionIds = new List<int>();

            Log.Verbose("Enumerating sessions in states:");
            foreach (TsAPI.WTS_CONNECTSTATE_CLASS state in states)
            {
                Log.Verbose("{0}", state);
            }

            foreach (int id in TsAPI.ListSessions())
            {
                try
                {
                    // A session whose state query throws is skipped with a verbose message.
                    TsAPI.WTS_CONNECTSTATE_CLASS sessionState = (TsAPI.WTS_CONNECTSTATE_CLASS)TSSessionInfo.GetState(id);
                    Log.Verbose("State of session {0} is {1}", id, sessionState);
                    if (states.Contains(sessionState))
                    {
                        Log.Verbose("SessionId = {0}", id);
                        sessionIds.Add(id);
                        // The id has already been added, so if this identity lookup throws, the
                        // catch only logs and the session stays in the result.
                        using (AccessToken token = new AccessToken(TsAPI.GetWindowsIdentity((uint)id)))
                        {
                            Log.Verbose("AccessToken = {0}", token);
                        }
                    }
                    else
                    {
                        Log.Verbose("Session {0} isn't in the expected states", id);
                    }
                }
                catch (Exception e)
                {
                    Log.Verbose("Skipping session {0}: {1}", id, e.Message);
                }
            }

            return sessionIds;
        }

        /// <summary>
        /// If we cannot get the user name of the session, it is an invalid session.
        /// </summary>
        private bool IsValidSessionId(int sessionId)
        {
            // Only a Win32Exception marks the session as invalid; other exceptions pass up to the
            // catch in SessionChange.
            bool validSession = true;
            try
            {
                using (WindowsIdentity userWindowsIdentity = TsAPI.GetWindowsIdentity((uint)sessionId))
                {
                    Log.Verbose("Session {0} is valid. The logon user of the session is {1}.",
                        sessionId, userWindowsIdentity.Name);
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Log.Information("Invalid session {0}. Failed to get the logon user of session: {1}.",
                    sessionId, ex);
                validSession = false;
            }

            return validSession;
        }

        private void CheckConfiguration(object sender, EventArgs eventArgs)
        {
            try
            {
                // can't read the value without a delay after the write, because the registry might not have actually changed yet, even though we got the notification.
                Thread.Sleep(500);

                // Reapplies the logging level and domain filters; the LDAP page size is not read
                // again.
                Log.LoggingLevel = AgentSettings.LoggingLevel;

                ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
                ADForest.AllowedDomains = AgentSettings.AllowedDomains;
                if (m_agentCore != null)
                {
                    // The zone check runs only while a core exists, so writes before Start or
                    // after Stop just refresh the settings.
                    m_agentCore.CheckZoneConfiguration();
                }
            }
            catch (Exception e)
            {
                Log.Error("Problem updating DirectAuthorize configuration: {0}", e);
            }
        }

        private void InitializeSessions()
        {
            foreach (int id in GetAllSessions(LoggedInStates))
            {
                try
                {
                    // Uses false, as the SessionLogon fallback does; a session that fails is
                    // skipped and the rest are still initialized.
                    m_agentCore.InitializeSession(id, false);
                }
                catch (Exception e)
                {
                    Log.Verbose("Skipping initialization of session {0}: {1}", id, e.Message);
                }
            }
        }

        private void CloseSessions()
        {
            // close all sessions "hard"
            foreach (int id in TsAPI.ListSessions())
            {
                try
                {
                    // Every listed session is closed, whatever its state, and each failure is
                    // logged without stopping the loop.
                    m_agentCore.CloseSession(id, false);
                }
                catch (Exception e)
                {
                    Log.Verbose("Skipping closing of session {0}: {1}", id, e);
                }
            }
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // sometimes we get into trouble where the exception, stack traces, etc. didn't make it into the agent log
            // here, I'm logging a simple critical-level event log entry and then make a mini-dump to hopefully help diagnose the problem
            Event.Error("The Zalmevik Agent for Windows encountered a serious error and must stop: {0}", e.ExceptionObject);

            // Writes a minidump under the name "dzagent" after the event is logged.
            MiniDumpWriter.WriteMiniDumpAtCrash("dzagent");
        }
    }
}
