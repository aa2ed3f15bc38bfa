/*
 * Runs the audit trail listener as an agent module and relays events from local clients to the
 * broker. OnStart registers with the broker, opens a listener on a dynamic port and publishes that
 * port through the Port setter; each accepted client goes to ConnectionHandler, which runs one
 * AuditTrailSession until the connection ends. In-process callers use AddAuditTrailEvent, which
 * goes through one shared session with no TCP connection. Low disk space hides the port and
 * refuses new clients, and OnStop stops every tracked session and waits up to twenty seconds for
 * them to finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security.Principal;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.Garratia.NativeCode;
using Zalmevik.Garratia.Rfb;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.DirectAudit;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit
{
    public class AuditTrailModule : WdadModuleBase
    {
        private const string PRODUCT = "Zalmevik DirectAudit";
        /// <summary>
        /// Sessions running under ConnectionHandler; the list is the lock for its own contents and
        /// also the monitor pulsed after each session ends.
        /// </summary>
        private List<AuditTrailSession> m_sessionList = new List<AuditTrailSession>();
        /// <summary>
        /// Created on first use with a null connection, so it only writes to the broker channel;
        /// OnStop closes and clears it.
        /// </summary>
        private AuditTrailSession m_auditTrailSession;
        private Broker m_broker;
        private WashModule m_WashModule;
        private bool m_stopped;
        private readonly object m_mutex = new object();
        private int m_port;
        private bool m_paused;
        private string m_hostName;
        /// <summary>
        /// Read from ConnectionHandler and AddAuditTrailEvent and set by OnStart and OnStop, so
        /// both accessors take m_mutex.
        /// </summary>
        private bool Stopped
        {
            get
            {
                lock (m_mutex)
                {
                    return m_stopped;
                }
            }
            set
            {
                lock (m_mutex)
                {
                    m_stopped = value;
                }
            }
        }

        /// <summary>
        /// The setter also advertises the port in AgentSettings.CurrentPort; m_port keeps the real
        /// value so DiskSpaceCheckUpdate can restore it after advertising 0.
        /// </summary>
        public int Port
        {
            get { return m_port; }
            set 
            { 
                m_port = value; 
                AgentSettings.CurrentPort = this.m_port;
            }
        }
        
        public WashModule WashModule
        {
            get { return m_WashModule; }
            set { m_WashModule = value; }
        }
        private static readonly TimeSpan AUDIT_TRAIL_EXIT_TIMEOUT = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Constructor for AuditTrailModule
        /// </summary>
        /// <param name="broker"></param>
        public AuditTrailModule(Broker broker)
        {
            Log.Verbose("Audit Trail Event listener is loading");
            this.m_broker = broker;
        }

        /// <summary>
        /// Overridden method which gets called to start this module
        /// </summary>
        public override void OnStart()
        {
            this.Stopped = false;

            // register with the broker so that other clients can connect to us to audit trail events
            Guid registryClassId = new Guid("{9EB91FEA-BE61-45e7-A13D-0A0F8DD0D366}");
            // This class GUID is the same one AuditTrailSession.OpenChannel uses for its channels.
            m_broker.RegisterCallback(registryClassId,
                new DespoolNotificationDelegate(NotifyMe));

            // register for bound state change events
            m_broker.BoundStateChanged += new Broker.BoundStateChangedHandler(this.BoundStateChanged);

            // start wait for a dynamic port
            ConnectionListener listener = new ConnectionListener();
            listener.ServerWaitDynamicPort(new ConnectionListener.ConnectionStartDelegate(ConnectionHandler));
            // Read after the listener starts, so DynamicPort holds the chosen port.
            this.Port = listener.DynamicPort;
        }

        /// <summary>
        /// Bound State Changed notifier
        /// </summary>
        /// <param name="binding"></param>
        public void BoundStateChanged(ServiceEndpoint binding)
        {

        }

        /// <summary>
        /// Sends one event as the current process identity through the shared session, stamped with
        /// local time rather than UTC. The host name is resolved by DNS on the first call and
        /// cached; a DNS failure is not caught and reaches the caller.
        /// </summary>
        public void AddAuditTrailEvent(string category, int eventId, String parameters)
        {
            if (Stopped)
                return;
            if (m_auditTrailSession == null)
                m_auditTrailSession = new AuditTrailSession(null, m_broker);
            if (!Stopped)
            {
                if (m_hostName == null)
                {
                   m_hostName = Dns.GetHostEntry(string.Empty).HostName;
                }

                using (WindowsIdentity winIdentity = WindowsIdentity.GetCurrent())
                {
                    m_auditTrailSession.AddAuditTrailEvent(PRODUCT, category, eventId, DateTime.Now, m_hostName,
                     winIdentity.Name, winIdentity.User.ToString(), m_auditTrailSession.SessionGuid, Process.GetCurrentProcess().SessionId, parameters);
                }
            }
        }
        internal bool Paused
        {
            get { return m_paused; }
            set { m_paused = value; }
        }

        /// <summary>
        /// Pausing advertises port 0 and makes ConnectionHandler refuse new clients, leaving
        /// running sessions alone; a module on port 50123 shows 0 during the pause and 50123 again
        /// on resume.
        /// </summary>
        public override void DiskSpaceCheckUpdate(object sender, DiskSpaceCheckUpdateEventArgs e)
        {
            if (e.Pause)
            {
                if (AgentSettings.CurrentPort != 0)
                {
                    AgentSettings.CurrentPort = 0;
                }
                Paused = true;
            }
            else
            {
                if (AgentSettings.CurrentPort != Port)
                {
                    AgentSettings.CurrentPort = Port;
                }
                Paused = false;
            }
        }

        /// <summary>
        /// ConnectionHandler - Handles new connections ( once per lifetime)
        /// </summary>
        /// <param name="conn"></param>
        private void ConnectionHandler(System.Net.Sockets.TcpClient conn)
        {
            Log.Verbose("Received new client connection request");
            try
            {
                // A refused client is closed and the throw lands in the outer catch, which logs
                // it; no session is created.
                if (Paused)
                {
                    conn.Close();
                    throw new ApplicationException("Currently paused due to disk space threshold, preventing new client connection");
                }
                if (Stopped)
                {
                    conn.Close();
                    throw new ApplicationException("Stopped, preventing new client connection");
                }
                // The constructor opens a broker channel and may throw; the session is then never
                // added to the list.
                AuditTrailSession session = new AuditTrailSession(new TcpConnection(conn), m_broker);
                session.WashModule = this.WashModule;
                lock (m_sessionList)
                {
                    m_sessionList.Add(session);
                }
                try
                {
                    // Blocks until the client disconnects, a read fails or Stop disposes the
                    // connection; Run closes the channel before returning.
                    session.Run();
                }
                catch (Exception ex)
                {
                    Log.Verbose("Session not closed cleanly - {0}", ex);
                }
                finally
                {
                    Log.Verbose("AuditTrail session has closed");
                    lock (m_sessionList)
                    {
                        m_sessionList.Remove(session);
                    }
                    // Same per-session lock OnStop holds around Stop, so Stop and Dispose never
                    // overlap on one session.
                    lock (session)
                    {
                        session.Dispose();
                    }
                    // PulseAll needs the list's lock held; it wakes threads waiting on that
                    // monitor so they re-check the count, which already excludes this session.
                    lock (m_sessionList)
                    {
                        Monitor.PulseAll(m_sessionList);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while setting up connection: {0}", e);
            }
        }

        /// <summary>
        /// Notify me .. usually called by a broker to communicate something
        /// </summary>
        /// <param name="c"></param>
        /// <param name="msg"></param>
        /// <param name="reply"></param>
        public static void NotifyMe(byte[] c, byte[] msg, byte[] reply)
        {
        }

        /// <summary>
        /// Stopped is set first so new clients and AddAuditTrailEvent calls are refused before
        /// sessions are shut down.
        /// </summary>
        public override void OnStop()
        {
            Log.Verbose("AuditTrail module stopped");
            this.Stopped = true;
            if (m_auditTrailSession != null)
            {
                m_auditTrailSession.CloseChannel();
                m_auditTrailSession.Dispose();
                m_auditTrailSession = null;
            }
            List<AuditTrailSession> sessions;
            lock (m_sessionList)
            {
                // Copied so Stop runs without the list's lock, which each session's cleanup needs
                // to remove itself.
                sessions = new List<AuditTrailSession>(m_sessionList);
            }
            foreach (AuditTrailSession session in sessions)
            {
                lock (session)
                {
                    // Disposing the TCP connection makes the blocked read in Run fail, ending the
                    // session.
                    session.Stop();
                }
            }
            lock (m_sessionList)
            {
                // Waits on the object ConnectionHandler pulses; sessions left after the timeout
                // are only logged.
                Utilities.WaitForCondition(m_sessionList, () => (m_sessionList.Count == 0), AUDIT_TRAIL_EXIT_TIMEOUT);
                if (m_sessionList.Count > 0)
                {
                    Log.Verbose("AuditTrail module did not exit cleanly.");
                }
            }
        }
    }
}
