using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    using Common = Zalmevik.DirectAuthorize.Common;

    /// <summary>
    /// Tracks one logon session's desktops and their audit state. m_desktops is guarded by locking
    /// on itself, and the active-desktop timer by m_activeDesktopTimerLock.
    /// </summary>
    public class Session : IDisposable
    {
        //
        // Use to communicate with DirectAuthorize session
        //
        private DzSessionClient m_dzSessionClient;

        //
        // Windows desktops this session
        //
        private readonly Dictionary<string, Desktop> m_desktops;

        //
        // Object to send audit notification for non-login sessions
        //
        private readonly AuditNotificationManager m_auditNotificationManager;

        //
        // Session id
        //
        public int SessionId { get; private set; }

        //
        // SID of the user this session belongs to
        //
        public SecurityIdentifier Sid { get; private set; }

        //
        // SAM name user this session belongs to
        //
        public SamName SamName { get; private set; }

        //
        // How the session is initialized - login or not
        //
        public LogonType LogonType { get; set; }

        //
        // Always audit sessions of this user
        //
        public bool AlwaysAudit { get; set; }

        //
        // Shutdown flags for non-login session shutdown
        //
        public uint ShutdownFlags { get; set; }

        //
        // Shutdown reason for non-login session shutdown
        //
        public uint ShutdownReason { get; set; }

        //
        // True if dzSessioClient is avalable
        // Session client is created in the constructor if createSessionClient = true
        // Otherwise, session client is not created until we need to switch desktop for NWP, ADJoin policy
        //
        public bool HasSessionClient { get { return m_dzSessionClient != null; } }

        //
        // True if logon success audit has been sent for current user logon
        // When logon success audit is sent, the base desktop is mismatch with base desktop first interjected at CreatePrimaryToken
        // This flag is used to indicate whether base desktop resumed at Logon should be ignored
        //
        public bool IsLogonSuccessAuditSent { get; set; }

        //
        // True if current session is locked
        //
        public bool IsSessionLocked { get; set; }

        //==========================================================================
        // Member variables an methods for IDisposable interface
        //
        private bool m_disposed = false;

        //==========================================================================
        // Connstructor
        //
        public Session(int sessionId, SecurityIdentifier sid, SamName samName, bool alwaysAudit, bool createSessionClient, AuditNotificationManager auditNotificationManager)
        {
            if (sid == null)
                throw new ArgumentNullException("sid");

            if (samName == null)
                throw new ArgumentNullException("samName");

            if (auditNotificationManager == null)
                throw new ArgumentNullException("auditNotificationManager");

            SessionId = sessionId;
            Sid = sid;
            SamName = samName;
            AlwaysAudit = alwaysAudit;
            m_desktops = new Dictionary<string, Desktop>();

            // Without a client, only the default desktop is tracked until CreateSessionClient is
            // called.
            if (createSessionClient)
            {
                m_dzSessionClient = new DzSessionClient(sessionId);
            }

            try
            {
                InitializeDesktops();
            }
            catch (Exception)
            {
                m_dzSessionClient.Dispose();
                throw;
            }

            // InitializeDesktops does not use the audit manager, so assigning it afterwards is
            // enough.
            m_auditNotificationManager = auditNotificationManager;

            IsLogonSuccessAuditSent = false;
            IsSessionLocked = false;
        }

        //==========================================================================
        // Create new client when DA policy state changes
        //
        public void CreateSessionClient()
        {
            if (!HasSessionClient)
            {
                m_dzSessionClient = new DzSessionClient(SessionId);
                // Without a client, m_desktops holds only the default desktop. UpdateDesktops
                // brings it in line with the client's list, removing names the client does not
                // report.
                UpdateDesktops();
            }
        }

        //==========================================================================
        // Initialize desktops of this session
        //
        private void InitializeDesktops()
        {
            if (m_dzSessionClient == null)
            {
                // Without a session client, the default desktop is the only one known.
                m_desktops.Add(Common.Desktop.DefaultDesktopName, new Desktop(Common.Desktop.DefaultDesktopName, false, AlwaysAudit, 0, false, false));
                return;
            }

            List<string> desktopNames = m_dzSessionClient.GetDesktops();

            foreach (string name in desktopNames)
            {
                // A duplicate name from GetDesktops makes Add throw. The constructor then disposes
                // the client and rethrows.
                m_desktops.Add(name, new Desktop(name, false, AlwaysAudit, 0, false, false));
            }
        }

        //==========================================================================
        // Update desktops of this session
        //
        public void UpdateDesktops()
        {
            if (m_dzSessionClient == null)
            {
                Log.Verbose("Skip UpdateDesktops because DzSessionClient is not created");
                return;
            }

            var desktopNamesAfterUpdate = new List<string>(m_dzSessionClient.GetDesktops());

            //
            // delete desktops which are removed when updating policies
            //

            List<Desktop> deleted = new List<Desktop>();
            // Desktops returns a copy, so DeleteDesktop can remove entries from m_desktops while
            // this loop's list is unchanged.
            foreach (Desktop d in Desktops)
            {
                if (!desktopNamesAfterUpdate.Contains(d.Name))
                    deleted.Add(d);
            }

            // If the client reports a desktop as not deleted, it stays in m_desktops.
            // DeleteDesktop throws NotFoundException if the name was removed in the meantime.
            foreach (Desktop d in deleted)
                DeleteDesktop(d.Name, false, 0);

            //
            // add new desktops
            //

            lock (m_desktops)
            {
                foreach (string name in desktopNamesAfterUpdate)
                {
                    // Only missing names are added. Existing Desktop objects keep the settings
                    // given at CreateDesktop across updates.
                    if (!m_desktops.ContainsKey(name))
                    {
                        m_desktops.Add(name, new Desktop(name, false, AlwaysAudit, 0, false, false));
                    }
                }
            }
        }

        //==========================================================================
        // Update desktop auditing according to session and desktop settings
        //
        public void UpdateDesktopAuditing()
        {
            lock (m_desktops)
            {
                foreach (Desktop d in m_desktops.Values)
                {
                    // For example, a session with AlwaysAudit false and a desktop with AlwaysAudit
                    // false but AuditProcesses true gives AuditNow true. Only all three false
                    // gives false.
                    d.AuditNow = d.AlwaysAudit || d.AuditProcesses || AlwaysAudit;
                }
            }
        }

        //==========================================================================
        // Check audit state of active desktop
        //
        // During OS startup and screen lock/unlock, there may be no active desktop
        // When that happens, retry checking every second
        // Resolution of 1 second is OK for Jujo since the initial desktop should not audit anyway
        //
        public void CheckAuditStateOnDesktopActive()
        {
            // The timer lock is taken before m_desktops here. CheckActiveDesktop takes m_desktops
            // (through GetActiveDesktop) and the timer lock one after the other, never nested, so
            // the two locks are never held in opposite order.
            lock (m_activeDesktopTimerLock)
            {
                // While a check is pending, further calls are ignored and no new snapshot is
                // taken. A change made after the snapshot is judged against the older value.
                if (m_activeDesktopTimer == null)
                {
                    lock (m_desktops)
                    {
                        // The snapshot is taken under the m_desktops lock, so names and AuditNow
                        // values come from one consistent state. For example, desktop "X" with
                        // AuditNow false here and true when it becomes active triggers a
                        // notification.
                        Dictionary<string, bool> currentAuditNowSetting = m_desktops.Values.ToDictionary(d => d.Name, d => d.AuditNow);
                        Log.Verbose("Start active desktop timer, session {0}", SessionId);
                        // The timer is created with a zero due time, so it fires once at once.
                        // Each later retry is scheduled by Change in CheckActiveDesktop. The
                        // AuditNow snapshot passed as state stays the same object for every retry,
                        // so the comparison is always against the values from when the check
                        // started.
                        m_activeDesktopTimer = new Timer(CheckActiveDesktop, currentAuditNowSetting, TimeSpan.Zero, Utilities.TimeSpanInfinite);
                    }
                }
                else
                {
                    Log.Verbose("Active desktop timer is already running in session {0}, ignore", SessionId);
                }
            }
        }

        //==========================================================================
        // Check if audit state of current active desktop changed
        //
        private void CheckActiveDesktop(object state)
        {
            Desktop activeDesktop = null;
            try
            {
                Log.Verbose("Getting active desktop from session {0} ...", SessionId);
                activeDesktop = GetActiveDesktop();
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to get active desktop: {0}", e);
            }
            
            if (activeDesktop != null)
            {
                Dictionary<string, bool> currentAuditNowSetting = (Dictionary<string, bool>)state;
                bool oldAuditNow;
                // A desktop added after the snapshot, for example by GetDesktop(int), has no
                // cached value. It gets no notification.
                if (currentAuditNowSetting.TryGetValue(activeDesktop.Name, out oldAuditNow))
                {
                    Log.Verbose("Audit status of session {0} desktop '{1}' change from {2} to {3}",
                        SessionId, activeDesktop.Name, oldAuditNow, activeDesktop.AuditNow);

                    //
                    // if AuditNow is changed and we are in serialized config mode, send user log input audit event
                    // the desktop we are checking is the active desktop
                    //
                    if (AgentSettings.ComputerScp != null && activeDesktop.AuditNow != oldAuditNow)
                    {
                        // A notification is sent only when AgentSettings.ComputerScp is set and
                        // AuditNow differs from the snapshot. An unchanged state sends nothing.
                        Log.Verbose("Active desktop resumed on session {0}, send audit notification due to session logon type change - active desktop {1}", SessionId, activeDesktop.ToString());
                        m_auditNotificationManager.SendNotification(SessionId, Sid.ToString(), activeDesktop.Name, activeDesktop.DesktopGuid);
                    }
                }
                else
                {
                    Log.Verbose("Active desktop resumed on session {0}, but unable to find cached audit status of active desktop, skip audit check - active desktop {1}", SessionId, activeDesktop.ToString());
                }

                // The timer is released only after an active desktop was found. Until then,
                // CheckAuditStateOnDesktopActive keeps ignoring new requests.
                lock (m_activeDesktopTimerLock)
                {
                    if (m_activeDesktopTimer != null)
                    {
                        Log.Verbose("Done. Clean up active desktop timer, session {0}", SessionId);
                        m_activeDesktopTimer.Dispose();
                        m_activeDesktopTimer = null;
                    }
                }
            }
            else
            {
                Log.Verbose("Active desktop not yet ready in session {0}. Check active desktop readiness again after 1 second", SessionId);
                // This retries once a second until an active desktop is found. Getting no desktop
                // counts as not ready, and so does a failure caught above, such as
                // NotFoundException for a name not yet cached.
                lock (m_activeDesktopTimerLock)
                {
                    if (m_activeDesktopTimer != null)
                        m_activeDesktopTimer.Change(TimeSpan.FromSeconds(1), Utilities.TimeSpanInfinite);
                }
            }
        }

        //==========================================================================
        // All desktops
        //
        public List<Desktop> Desktops
        {
            get
            {
                // After Dispose this throws ObjectDisposedException. ToString goes through it too.
                ThrowIfDisposed();

                lock (m_desktops)
                {
                    // Callers get a copy and may iterate it while other threads change m_desktops.
                    return new List<Desktop>(m_desktops.Values);
                }
            }
        }

        //==========================================================================
        // Get desktop with specified thread id
        //
        public Desktop GetDesktop(int threadId)
        {
            Desktop desktop = null;

            if (m_dzSessionClient == null)
            {
                Log.Verbose("GetDesktop returns null because DzSessionClient is not created");
                return desktop;
            }

            string desktopName = m_dzSessionClient.GetDesktopName(threadId);
            // A null or empty name from the client gives a null result.
            if (!string.IsNullOrEmpty(desktopName))
            {
                lock (m_desktops)
                {
                    // Unlike GetDesktop(string), an unknown name is added here instead of
                    // throwing.
                    if (!m_desktops.TryGetValue(desktopName, out desktop))
                    {
                        //
                        // This happens when a new desktop is created between UpdateDesktops & GetDesktop
                        //
                        desktop = new Desktop(desktopName, false, AlwaysAudit, 0, false, false);
                        m_desktops[desktopName] = desktop;
                    }
                }
            }

            return desktop;
        }

        //==========================================================================
        // Get default desktop of this session
        //
        public Desktop GetDefaultDesktop()
        {
            // This throws NotFoundException when the default desktop is not cached, for example
            // after DeleteAllDesktops.
            return GetDesktop(Common.Desktop.DefaultDesktopName);
        }

        //==========================================================================
        // Get active desktop of this session
        //
        public Desktop GetActiveDesktop()
        {
            Desktop desktop = null;
            if (m_dzSessionClient == null)
            {
                Log.Verbose("GetActiveDesktop returns null because DzSessionClient is not created");
                return desktop;
            }

            string desktopName = m_dzSessionClient.GetActiveDesktopName();
            // GetDesktop(string) returns null for a null or empty name and throws
            // NotFoundException for a name not in m_desktops.
            return GetDesktop(desktopName);
        }

        //==========================================================================
        // Get desktop with specified name
        //
        public Desktop GetDesktop(string desktopName)
        {
            Desktop desktop = null;

            // A null or empty name returns null rather than throwing.
            if (!string.IsNullOrEmpty(desktopName))
            {
                lock (m_desktops)
                {
                    if (!m_desktops.ContainsKey(desktopName))
                    {
                        throw new NotFoundException(SafeFormat.Format("Desktop '{0}' not found.", desktopName));
                    }

                    desktop = m_desktops[desktopName];
                }
            }

            return desktop;
        }

        //==========================================================================
        // Create new desktop
        //
        public Desktop CreateDesktop(string desktopName, string elevatedUserSid, RoleReference localRoleReference, List<RoleReference> networkRoleReferences, bool alwaysAudit, AuthenticationType authRequired, bool useRestrictedToken, bool mapNetworkDrive)
        {
            ThrowIfDisposed();
            ThrowIfNoSessionClient();
            lock (m_desktops)
            {
                // The duplicate check comes before the client call, so an existing name never
                // reaches m_dzSessionClient.CreateDesktop.
                if (m_desktops.ContainsKey(desktopName))
                {
                    throw new AlreadyExistsException(SafeFormat.Format("Desktop '{0}' already exists.", desktopName));
                }
            }

            m_dzSessionClient.CreateDesktop(desktopName, elevatedUserSid, localRoleReference, networkRoleReferences);

            // The third argument combines the session's and the desktop's AlwaysAudit.
            Desktop desktop = new Desktop(desktopName, alwaysAudit, AlwaysAudit || alwaysAudit, authRequired, useRestrictedToken, mapNetworkDrive);
            lock (m_desktops)
            {
                m_desktops[desktop.Name] = desktop;
            }

            return desktop;
        }

        //==========================================================================
        // Delete desktop
        //
        // desktopName must not be null
        // Return true if desktop has been marked for deletion; Otherwise, return false
        //
        public bool DeleteDesktop(string desktopName, bool force, int clientProcessId)
        {
            ThrowIfDisposed();
            ThrowIfNoSessionClient();
            Desktop desktop = null;
            lock (m_desktops)
            {
                if (!m_desktops.ContainsKey(desktopName))
                {
                    throw new NotFoundException(SafeFormat.Format("Desktop '{0}' not found.", desktopName));
                }
                desktop = m_desktops[desktopName];
            }

            // When the client returns false, the audit manager, the wait handle and m_desktops are
            // left untouched, and false is returned.
            bool deleted = m_dzSessionClient.DeleteDesktop(desktopName, force, clientProcessId);
            if (deleted)
            {
                m_auditNotificationManager.RemoveDesktop(SessionId, desktopName);
                // Set signals anything waiting on this desktop's UnloadProfileWaitHandle. It
                // happens before the entry is removed from m_desktops.
                desktop.UnloadProfileWaitHandle.Set();
                lock (m_desktops)
                {
                    m_desktops.Remove(desktopName);
                }
            }

            return deleted;
        }

        //==========================================================================
        // Delete all desktops of this session
        //
        public void DeleteAllDesktops()
        {
            ThrowIfDisposed();

            if (m_dzSessionClient == null)
            {
                Log.Verbose("Skip DeleteAllDesktops because DzSessionClient is not created");
                return;
            }
            // The client deletes first. If it throws, the cached desktops and their wait handles
            // stay as they were.
            m_dzSessionClient.DeleteAllDesktops();
            // This iterates a copy taken before Clear, so every cached desktop's handle is
            // signalled.
            foreach (Desktop desktop in Desktops)
            {
                desktop.UnloadProfileWaitHandle.Set();
            }
            lock (m_desktops)
            {
                m_desktops.Clear();
            }
        }

        //==========================================================================
        // Switch to specified desktop
        //
        public void SwitchToDesktop(string desktopName)
        {
            ThrowIfDisposed();
            ThrowIfNoSessionClient();
            lock (m_desktops)
            {
                // Only the cached name is checked. The lock is released before the client
                // switches.
                if (!m_desktops.ContainsKey(desktopName))
                {
                    throw new NotFoundException(SafeFormat.Format("Desktop '{0}' not found.", desktopName));
                }
            }
            m_dzSessionClient.SwitchToDesktop(desktopName);
        }

        //==========================================================================
        // Switch to default desktop of this session
        //
        public void SwitchToDefaultDesktop()
        {
            SwitchToDesktop(Common.Desktop.DefaultDesktopName);
        }

        //==========================================================================
        // Session object is not under frequent update, so stopping & disposing Timer should not be a big deal ...
        //
        private Timer m_activeDesktopTimer = null;
        private readonly object m_activeDesktopTimerLock = new object();

        //==========================================================================
        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        //
        public void Dispose()
        {
            Dispose(true);
            //
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            //
            GC.SuppressFinalize(this);
        }

        //==========================================================================
        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method does not get called.
        // It gives your base class the opportunity to finalize.
        //
        // Do not provide destructors in types derived from this class.
        //
        ~Session()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal for readability and maintainability.
            Dispose(false);
        }

        //==========================================================================
        // Throw DirectAuthorizeException if the session client has not been created
        //
        private void ThrowIfNoSessionClient()
        {
            if (m_dzSessionClient == null)
            {
                // Callers that need the client throw this. UpdateDesktops, GetDesktop and
                // DeleteAllDesktops skip or return null instead.
                throw new DirectAuthorizeException("DzSession client is not created.");
            }
        }

        //==========================================================================
        // Throw ObjectDisposedException if this object has been disposed
        //
        private void ThrowIfDisposed()
        {
            // ThrowIfDisposed guards Desktops and the desktop-changing methods. The other members
            // do not call it.
            if (m_disposed)
                throw new ObjectDisposedException("Session");
        }

        //==========================================================================
        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        //
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (m_dzSessionClient != null)
                        m_dzSessionClient.Dispose();
                    // Clearing the field makes HasSessionClient false, so methods that need the
                    // client skip or throw after disposal.
                    m_dzSessionClient = null;

                    lock (m_activeDesktopTimerLock)
                    {
                        if (m_activeDesktopTimer != null)
                        {
                            m_activeDesktopTimer.Dispose();
                            m_activeDesktopTimer = null;
                        }
                    }
                }

                // Note disposing has been done.
                m_disposed = true;
            }
        }

        //==========================================================================
        // ToString
        //
        public override string ToString()
        {
            return SafeFormat.Format(
                "(SessionId={0}, Sid={1}, SamName={2}, LogonType={3}, AlwaysAudit={4}, Desktops={5})",
                SessionId,
                Sid,
                SamName,
                LogonType,
                AlwaysAudit,
                new List<Desktop>(Desktops).ListToString());
        }
    }
}
