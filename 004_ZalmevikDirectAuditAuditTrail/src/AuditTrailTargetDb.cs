/*
 * Sends audit events over TCP to an agent on the local machine, at the port given by
 * Helper.CurrentAgentPort. A registry watcher on the agent's key calls Reconnect whenever the key
 * changes, and Reconnect opens a new connection with a version exchange when the port differs or
 * no connection is up. ProcessEvent writes the event fields in a fixed order; on a send error it
 * drops the connection, and the next event tries to connect again. lockObject serializes
 * connection replacement, sends and disposal, which can come from the worker thread, the watcher's
 * callback and Dispose.
 */
using System;
using System.Net.Sockets;
using Zalmevik.Garratia;
using AuditTrail.Properties;

namespace Zalmevik.DirectAudit.AuditTrail
{
    internal class AuditTrailTargetDb : AuditTrailTarget
    {

        TcpConnection tcpConnection;

        private RegistryWatcher m_checkAgentPortWatcher;
        private int m_CurrentPort;
        private string m_hostName = "localhost";
        /// <summary>
        /// The agent's version number returned by the handshake; it is only logged.
        /// </summary>
        private int m_WdadVersion;

        object lockObject = new object();

        public AuditTrailTargetDb()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Does nothing once connected.
            if (Initialized == true) return;

            //Start the registru for cheching changes in Port
            StartRegistryMonitor();
            // Without a watcher there is no connect attempt; ProcessEvent calls Initialize again
            // on each event while unconnected, retrying the watcher.
            if (m_checkAgentPortWatcher == null) return;
            Reconnect(null,null);

        }

        private void StartRegistryMonitor()
        {

            try
            {
                if (m_checkAgentPortWatcher == null)
                {
                    // set up a registry watcher to listen for changes in PortNumber Key  
                    m_checkAgentPortWatcher = new RegistryWatcher(
                        Microsoft.Win32.RegistryHive.LocalMachine,
                        RegistrySchema.DIRECT_AUDIT_FULLKEY,
                        // For some weird reason, this helps catch changes to the key.
                        RegistryWatcher.RegChangeNotifyFilter.Windows2003Mask);
                    // Hook up an event handler.
                    m_checkAgentPortWatcher.Changed += new EventHandler(Reconnect);
                    m_checkAgentPortWatcher.Start();
                }

            }
            catch (Exception ) 
            {
                // A watcher that failed partway is stopped and dropped, so the next Initialize
                // builds a new one.
                if (m_checkAgentPortWatcher != null)
                {
                    m_checkAgentPortWatcher.Stop();
                    m_checkAgentPortWatcher = null;
                }
                Log.Verbose("registry monitor is not running. Probably  DA agent is not installed.");
            }
        }


        private void CreateConnection(int port)
        {
            
            try
            {
                lock (lockObject)
                {
                    if (tcpConnection != null)
                    {
                        tcpConnection.Dispose();
                    }

                    // The port is recorded before connecting; while unconnected, Reconnect still
                    // retries it.
                    m_CurrentPort = port;
#pragma warning disable
                    // Connects synchronously to the given port on localhost; a refused connection
                    // throws into the catch below.
                    TcpClient t = new TcpClient(m_hostName, port);
#pragma warning restore
                    t.NoDelay = true;
                    tcpConnection = new TcpConnection(t);
                    // Set before the handshake; if the handshake throws, the catch resets it.
                    Initialized = true;
                    tcpConnection.Write((Byte)AuditTrailMessage.VersionExchange);
                    tcpConnection.Write(Version.version);
                    tcpConnection.WriteFlush();
                    // Blocks until the agent replies with its version as an int.
                    m_WdadVersion = tcpConnection.ReadInt();
                    Log.Information("Audit TrailApi version:  {0}, Wdad Audit Trail Module version: {1}", Version.version, m_WdadVersion);
                }

            }
            catch (Exception e)
            {

                Log.Verbose("Could not connect to  Agent,Probabaly Agent is not started. {0}", e);
                if (tcpConnection != null)
                    tcpConnection.Dispose();
                Initialized = false;
            }
        }


        public override bool ProcessEvent(AuditTrailEventData eventObject)
        {

            if (!Initialized)
            {
                Initialize();
            }

            lock (lockObject)
            {
                // Checked again under the lock because the watcher thread may have replaced or
                // dropped the connection meanwhile.
                if (!Initialized) return false;

                try
                {
                    // Field order and types must match what the agent reads. On a send error the
                    // connection is dropped and the method returns false.
                    tcpConnection.Write((Byte)AuditTrailMessage.AddAuditTrail);

                    tcpConnection.WriteFlush();
                    tcpConnection.Write(eventObject.Product);
                    tcpConnection.Write(eventObject.Category);
                    tcpConnection.Write(eventObject.EventId);
                    tcpConnection.Write(eventObject.TimeStamp);
                    tcpConnection.Write(eventObject.Host);
                    tcpConnection.Write(eventObject.User);
                    tcpConnection.Write(eventObject.UserSid);
                    tcpConnection.Write(eventObject.Session);
                    tcpConnection.Write(eventObject.ProcessID);
                    string parameter = AuditTrailUtil.ConvertToString(eventObject.Parameters);
                    //Must send fixed size message to previous dawdog version
                    tcpConnection.Write(GeParam(parameter));
                    tcpConnection.WriteFlush();
                    Log.Verbose("Send Event Time {0} , Product {1},  EventID {2}, Param {3}", eventObject.TimeStamp.ToString(), eventObject.Product, eventObject.EventId, parameter);
                }
                catch (Exception e)
                {
                    Log.Verbose("Failed to send event error  {0}", e.Message);
                    tcpConnection.Dispose();
                    Initialized = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pads the parameter field to at least 100 characters.
        /// </summary>
        string GeParam(string param)
        {
            // Pads to 100 characters, e.g. a 30-character string gets 70 spaces; longer strings
            // are sent unchanged, not truncated.
            if (param == "" || param.Length < 100)
            {
                param += new string(' ', 100 - param.Length);
            }
            return param;
        }

        /// <summary>
        /// Called from the watcher's change event and from Initialize.
        /// </summary>
        public void Reconnect(object sender, EventArgs eventArgs)
        {

            int clientPort = Helper.CurrentAgentPort;
            Log.Verbose("New Agent Port# : {0}", clientPort);

            // A zero port is ignored, as is the port already connected.
            if ((m_CurrentPort != clientPort || !Initialized) && clientPort != 0)
                CreateConnection(clientPort);
        }


        #region IDisposable Members

        /// <summary>
        /// Stops the watcher so no Reconnect arrives after disposal, then closes the connection;
        /// the finalizer only marks the object disposed.
        /// </summary>
        public override void Dispose()
        {
            if (m_checkAgentPortWatcher != null)
            {
                m_checkAgentPortWatcher.Stop();
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            lock (lockObject)
            {
                if (!m_Disposed)
                {
                    if (disposing)
                    {
                        // Free up any other managed objects
                        if (tcpConnection != null)
                        {
                            tcpConnection.Dispose();
                        }
                    }

                    m_Disposed = true;
                }
            }
        }

        ~AuditTrailTargetDb()
        {
            Dispose(false);
        }



        #endregion
    }
}
