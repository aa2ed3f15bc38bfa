/*
 * Holds audit notifications while the server audit subsystem is still initializing, and forwards
 * them once it becomes available. SendNotification sends a notification directly, queues it by
 * session and desktop name, or drops it, depending on the audit state. Queuing starts a one-shot
 * timer whose CheckState callback re-arms itself every second until initialization ends, then
 * flushes or discards the queues and disposes the timer. RemoveSession and RemoveDesktop prune
 * queued entries on logoff or desktop close. Every path shares m_notificationLock and does nothing
 * when AgentSettings.ComputerScp is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;



namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// To manage the audit automatically
    /// </summary>
    public class AuditNotificationManager : IDisposable
    {
        /// <summary>
        /// Keyed first by session id, then by desktop name; each queue keeps arrival order, so a
        /// flush sends one desktop's notifications first in, first out.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, Queue<PendingNotification>>> m_pendingNotifications = new Dictionary<int, Dictionary<string, Queue<PendingNotification>>>();
        /// <summary>
        /// Non-null only while queued notifications are waiting: created by the first queued
        /// SendNotification and released by CheckState or Dispose.
        /// </summary>
        private Timer m_stateTimer = null;
        /// <summary>
        /// Guards both the pending dictionary and the timer, because CheckState runs on a
        /// thread-pool thread while the public methods run on callers' threads.
        /// </summary>
        private object m_notificationLock = new object();

        public AuditNotificationManager()
        {
        }

        /// <summary>
        /// Try to send audit notification.
        /// If the audit agent is initializing, queue notifications for future send
        /// If the audit agent is initialized, send the notification directy
        /// If the audit agent stopped, ignore the notification.
        /// </summary>
        /// <param name="sessionId">indicate the session id which should be audited</param>
        /// <param name="userSid">the user sid in the session</param>
        /// <param name="desktopName">the desktop which should be audited</param>
        /// <param name="desktopGuid">the desktop guid which should be audited</param>
        public void SendNotification(int sessionId, string userSid, string desktopName, Guid desktopGuid)
        {
            lock (m_notificationLock)
            {
                // Outside a joined zone the notification is neither queued nor sent.
                if (!IsJoinedZone())
                    return;

                if (ServerAudit.IsAuditingInitializing())
                {
                    Log.Verbose("Initializing audit agent, queue for later notification, session {0}, userSid '{1}', desktop '{2}', desktop GUID {3}",
                        sessionId, userSid, desktopName, desktopGuid);

                    // Inner containers are created on first use for each session and desktop, so
                    // removals can drop a whole session or a single desktop.
                    if (!m_pendingNotifications.ContainsKey(sessionId))
                    {
                        m_pendingNotifications[sessionId] = new Dictionary<string, Queue<PendingNotification>>();
                    }
                    if (!m_pendingNotifications[sessionId].ContainsKey(desktopName))
                    {
                        m_pendingNotifications[sessionId][desktopName] = new Queue<PendingNotification>();
                    }
                    m_pendingNotifications[sessionId][desktopName].Enqueue(
                        new PendingNotification(sessionId, userSid, desktopName, desktopGuid));

                    // Only the first queued notification starts a timer; later ones rely on the
                    // poll already running. Due time 0 with an infinite period fires CheckState
                    // once, right away, and CheckState re-arms it itself.
                    if (m_stateTimer == null)
                    {
                        // create timer
                        m_stateTimer = new Timer(CheckState);
                        // start timer.  Call back immediately.
                        m_stateTimer.Change(0, Timeout.Infinite);
                    }
                }
                else if (ServerAudit.IsAuditingAvailable())
                {
                    // When auditing is neither initializing nor available, the notification is
                    // silently dropped.
                    ServerAudit.SendAuditNotification(sessionId, userSid, desktopName, desktopGuid);
                }
            }
        }

        /// <summary>
        /// Remove pending notifications when the user logoff
        /// </summary>
        /// <param name="sessionId"></param>
        public void RemoveSession(int sessionId)
        {
            RemovePendingNotifications(sessionId);
        }

        /// <summary>
        /// Remove pending notifications when the user closes the desktop
        /// </summary>
        /// <param name="sessionId"></param>
        public void RemoveDesktop(int sessionId, string desktopName)
        {
            RemovePendingNotifications(sessionId, desktopName);
        }

        /// <summary>
        /// if the audit agent is in initializing states, schedule the checkstate again,
        /// if the audit agent is initialized, send all queued notifications and clear notification list,
        /// if the audit agent stopped, clear all notifications.
        /// </summary>
        /// <param name="state"></param>
        private void CheckState(object state)
        {
            lock (m_notificationLock)
            {
                if (!IsJoinedZone())
                    return;
            
                if (ServerAudit.IsAuditingInitializing())
                {
                    // The null check covers a timer already released by Dispose. Each re-arm is
                    // one-shot (one second, infinite period), so callbacks never overlap and
                    // polling stops as soon as CheckState stops re-arming.
                    if (m_stateTimer != null)
                    {
                        // check again in 1 second
                        m_stateTimer.Change(TimeSpan.FromSeconds(1), Utilities.TimeSpanInfinite);
                    }
                    return;
                }

                if (ServerAudit.IsAuditingAvailable())
                {
                    Log.Verbose("Audit agent initialized, flush all pending notifications.");
                    // Only the queues are changed inside these loops, never the dictionaries being
                    // enumerated, so the enumeration stays valid; the dictionaries are emptied
                    // afterwards.
                    foreach (int sessionId in m_pendingNotifications.Keys)
                    {
                        foreach (string desktopName in m_pendingNotifications[sessionId].Keys)
                        {
                            while (m_pendingNotifications[sessionId][desktopName].Any())
                            {
                                PendingNotification pendingNotification = m_pendingNotifications[sessionId][desktopName].Dequeue();
                                ServerAudit.SendAuditNotification(pendingNotification.SessionId, pendingNotification.UserSid, pendingNotification.DesktopName, pendingNotification.DesktopGuid);
                            }
                        }
                    }
                    // Clearing drops the now-empty inner dictionaries, so the next initializing
                    // phase starts from an empty map.
                    m_pendingNotifications.Clear();
                }
                else
                {
                    Log.Verbose("Audit agent stopped, clear all pending notifications.");
                    m_pendingNotifications.Clear();
                }
                // clean timer
                UnloadTimer();
            }
        }

        /// <summary>
        /// A null or empty desktopName removes every queued notification of the session; otherwise
        /// only that desktop's queue is removed.
        /// </summary>
        private void RemovePendingNotifications(int sessionId, string desktopName=null)
        {
            lock (m_notificationLock)
            {
                if (!IsJoinedZone())
                    return;

                // Outside initialization nothing is removed here; any entries still queued are
                // flushed or discarded by the next CheckState run.
                if (ServerAudit.IsAuditingInitializing() && m_pendingNotifications.ContainsKey(sessionId))
                {
                    if (string.IsNullOrEmpty(desktopName))
                    {
                        Log.Verbose("Remove all pending notifications of session {0}", sessionId);
                        m_pendingNotifications.Remove(sessionId);
                    }
                    else if (m_pendingNotifications[sessionId].ContainsKey(desktopName))
                    {
                        Log.Verbose("Remove pending notifications on session {0} desktop '{1}' due to closing desktop.",
                            sessionId, desktopName);
                        m_pendingNotifications[sessionId].Remove(desktopName);
                    }
                }
            }
        }

        /// <summary>
        /// Zone membership is judged solely by whether ComputerScp is set.
        /// </summary>
        private static bool IsJoinedZone()
        {
            if (AgentSettings.ComputerScp == null)
                return false;
            else
                return true;
        }

        private void UnloadTimer()
        {
            if (m_stateTimer != null)
            {
                m_stateTimer.Dispose();
                m_stateTimer = null;
            }
        }
        #region IDispose implement pattern
        /// <summary>
        /// Finalizer path passes false, so the timer, a managed object, is not touched from the
        /// finalizer thread.
        /// </summary>
        ~AuditNotificationManager()
        {
            Dispose(false);
        }

        private bool m_disposed = false;

        /// <summary>
        /// Release unmanaged resource
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_disposed makes repeated calls no-ops; only the explicit Dispose path (disposing true)
        /// releases the timer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (m_disposed) return;

            if (disposing)
            {
                if (m_stateTimer != null)
                {
                    m_stateTimer.Dispose();
                    m_stateTimer = null;
                }
            }
            m_disposed = true;
        }
        #endregion IDispose implement pattern
        /// <summary>
        /// Immutable snapshot of the arguments given to SendNotification, replayed unchanged when
        /// the queue is flushed.
        /// </summary>
        private class PendingNotification
        {
            public PendingNotification(int sessionId, string userSid, string desktopName, Guid desktopGuid)
            {
                SessionId = sessionId;
                UserSid = userSid;
                DesktopName = desktopName;
                DesktopGuid = desktopGuid;
            }

            public int SessionId { get; private set; }
            public string UserSid { get; private set; }
            public string DesktopName { get; private set; }
            public Guid DesktopGuid { get; private set; }
        }
    }
}
