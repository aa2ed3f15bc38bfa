/*
 * Runs an SSH daemon on a given port and keeps one SshJumperConnection per daemon connection id,
 * forwarding each daemon event to the object registered under that id. The constructor configures
 * the daemon and starts it listening. It loads the host key from secure settings, creating and
 * storing one if none exists, then applies connection limits and any algorithm overrides held in
 * the static properties. OnConnected adds dictionary entries and OnDisconnected removes them after
 * forwarding; events whose id is not registered are logged and dropped. Start builds the single
 * static instance, and Stop disconnects live connections in parallel with a bounded wait before
 * shutting down and disposing the daemon.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading.Tasks;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using nsoftware.IPWorksSSH;
using Certificate = nsoftware.IPWorksSSH.Certificate;

namespace Zalmevik.Server.SSH
{
    /// <summary>
    /// Owns the daemon and the id-to-connection map; connection objects receive this instance and
    /// can reach the daemon and jump manager through the internal properties.
    /// </summary>
    public class SshJumper 
    {
        /// <summary>
        /// Set by Start and cleared by Stop; Running reports whether it is non-null.
        /// </summary>
        private static SshJumper s_serverInstance = null;

        private static readonly ILog s_logger = LogManager.GetLogger("SshJumper");

        /// <summary>
        /// Keyed by the daemon's connection id string. The concurrent dictionary lets event
        /// handlers and the shutdown loop read and modify it without extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<string, SshJumperConnection> m_connections = new ConcurrentDictionary<string, SshJumperConnection>();

        private readonly Sshdaemon m_server;

        private static readonly TimeSpan ExpirationInterval = TimeSpan.FromHours(6);

        /// <summary>
        /// Reads the static algorithm properties, so they only take effect if they are set before
        /// Start is called.
        /// </summary>
        private SshJumper(ISshJumpManager jumpManager, int port)
        {
            SshJumpManager = jumpManager;

            m_server = new Sshdaemon
            {
                RuntimeLicense = "<IPWORKS_RUNTIME_LICENSE>",
                LocalPort = port
            };

            // If there is no host key, generate it.
            //
            var keyValue = Settings.GetSecureString("CPS.SSHHostKey", null);
            // A missing setting means first run, so a self-signed certificate named after this
            // machine is created.
            if (keyValue == null)
            {
                var certMgr = new Certmgr
                {
                    RuntimeLicense = "<IPWORKS_RUNTIME_LICENSE>"
                };
                string subject = $"cn={Environment.MachineName}";
                certMgr.CreateCertificate(subject, 1);
                string encoded = certMgr.Cert.Encoded;
                string privateKey = certMgr.Cert.PrivateKey;
                // The stored value is the encoded certificate and its private key joined by CRLF.
                // The same ASCII string is parsed back into a Certificate below, whether it was
                // just built or read from settings.
                keyValue = $"{encoded}\r\n{privateKey}";
                // Persisting the key keeps the host key the same across restarts, so clients that
                // remember the host fingerprint see no change.
                Settings.SetSecureString("CPS.SSHHostKey", keyValue);
            }

            var cert = new Certificate(System.Text.Encoding.ASCII.GetBytes(keyValue));
            m_server.SSHCert = cert;

            m_server.Config("MaxConnections=10000");
            m_server.Config("MaxAuthAttempts=100");

            // Decide whether to use background thread to monitor connections and ensure timeout works, 
            // https://nsoftware.com/help/ipworkssshdotnetcore2/nchd_config.html
            bool useBackgroundThread = Settings.GetBool("PAS.SSH.Daemon.UseBackgroundThread", true);
            // A bool interpolates as "True" or "False", giving for example
            // "UseBackgroundThread=True" with the default setting.
            m_server.Config($"UseBackgroundThread={useBackgroundThread}");

            m_server.About = "Zalmevik SSH Jump Server";

            // Don't allow 'none' authentication - so that when we get an SSHUserAuthRequest event to
            // see if wants to key, it won't present a list of authentication methods.  Specifying a
            // single authentication method here avoids it, which is what we want since we send the
            // key auth event to keep the ssh client quiet.
            m_server.DefaultAuthMethods = "password";

            // Set SSH config if provided
            //
            if (!String.IsNullOrEmpty(SSHEncryptionAlgorithms))
            {
                // Each override is applied only when non-empty; otherwise the daemon keeps its own
                // defaults.
                m_server.SSHEncryptionAlgorithms = SSHEncryptionAlgorithms;
            }
            if (!String.IsNullOrEmpty(SSHKeyExchangeAlgorithms))
            {
                m_server.Config($"SSHKeyExchangeAlgorithms={SSHKeyExchangeAlgorithms}");
            }
            if (!String.IsNullOrEmpty(SSHMacAlgorithms))
            {
                m_server.Config($"SSHMacAlgorithms={SSHMacAlgorithms}");
            }
            if (!String.IsNullOrEmpty(SSHPublicKeyAlgorithms))
            {
                m_server.Config($"SSHPublicKeyAlgorithms={SSHPublicKeyAlgorithms}");
            }

            // Log SSH config
            //
            s_logger.DebugFormat("m_server.SSHEncryptionAlgorithms: {0}", m_server.SSHEncryptionAlgorithms);
            // Values are read back from the daemon, so the log shows the effective lists even when
            // no override was supplied.
            s_logger.DebugFormat("m_server.SSHKeyExchangeAlgorithms: {0}", m_server.Config("SSHKeyExchangeAlgorithms"));
            s_logger.DebugFormat("m_server.SSHMacAlgorithms: {0}", m_server.Config("SSHMacAlgorithms"));
            s_logger.DebugFormat("m_server.SSHPublicKeyAlgorithms: {0}", m_server.Config("SSHPublicKeyAlgorithms"));

            // All handlers are attached before Listening is set below, so no connection can arrive
            // before its events are handled.
            m_server.OnConnected += m_server_OnConnected;
            m_server.OnSSHUserAuthRequest += m_server_OnSSHUserAuthRequest;
            m_server.OnSSHChannelDataIn += m_server_OnSSHChannelDataIn;
            m_server.OnSSHChannelOpenRequest += m_server_OnSSHChannelOpenRequest;
            m_server.OnSSHServiceRequest += m_server_OnSSHServiceRequest;
            m_server.OnSSHChannelRequest += m_server_OnSSHChannelRequest;
            m_server.OnSSHChannelClosed += m_server_OnSSHChannelClosed;
            m_server.OnDisconnected += m_server_OnDisconnected;
            m_server.OnConnectionRequest += m_server_OnConnectionRequest;
            m_server.OnError += m_server_OnError;
            m_server.OnSSHChannelEOF += m_server_OnSSHChannelEOF;
            m_server.OnSSHChannelOpened += m_server_OnSSHChannelOpened;
            m_server.OnSSHChannelReadyToSend += m_server_OnSSHChannelReadyToSend;
            m_server.OnSSHChannelRequested += m_server_OnSSHChannelRequested;
            m_server.OnSSHStatus += m_server_OnSSHStatus;

            // The daemon is already listening when construction returns; InternalStart sets the
            // same flag again.
            m_server.Listening = true;
        }

        private void m_server_OnSSHStatus(object sender, SshdaemonSSHStatusEventArgs e)
        {
            // Status messages not tied to a connection can't be routed, so they are only logged.
            if (String.IsNullOrEmpty(e.ConnectionId))
            {
                s_logger.DebugFormat("m_server_OnSSHStatus: Message={0}", e.Message ?? "<none>");
                return;
            }

            // Each handler below follows this pattern: look up the connection by id and call its
            // matching method, or do nothing if the id is unknown.
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHStatus(e));
        }

        private void m_server_OnSSHChannelRequested(object sender, SshdaemonSSHChannelRequestedEventArgs e)
        {
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHChannelRequested(e));
        }

        private void m_server_OnSSHChannelReadyToSend(object sender, SshdaemonSSHChannelReadyToSendEventArgs e)
        {
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHChannelReadyToSend(e));
        }

        private void m_server_OnSSHChannelOpened(object sender, SshdaemonSSHChannelOpenedEventArgs e)
        {
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHChannelOpened(e));
        }

        private void m_server_OnSSHChannelEOF(object sender, SshdaemonSSHChannelEOFEventArgs e)
        {
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHChannelEOF(e));
        }

        private void m_server_OnError(object sender, SshdaemonErrorEventArgs e)
        {
            // Errors with a connection id go to that connection, and daemon-level errors are only
            // logged.
            if (!String.IsNullOrEmpty(e.ConnectionId))
            {
                ConnectionEvent(e.ConnectionId, conn => conn.OnError(e));
            }
            else
            {
                s_logger.DebugFormat("m_server_OnError: ConnectionId={0}, ErrorCode={1}, Description='{2}'",
                    e.ConnectionId ?? "<none>",
                    e.ErrorCode,
                    e.Description ?? "<none>");
            }

        }

        /// <summary>
        /// Only logged; no entry is created until OnConnected.
        /// </summary>
        private void m_server_OnConnectionRequest(object sender, SshdaemonConnectionRequestEventArgs e)
        {
            s_logger.DebugFormat("m_server_OnConnectionRequest: Address={0}, Port={1}", e.Address, e.Port);
        }

        private void m_server_OnSSHChannelRequest(object sender, SshdaemonSSHChannelRequestEventArgs e)
        {
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHChannelRequest(e));
        }

        private void m_server_OnSSHServiceRequest(object sender, SshdaemonSSHServiceRequestEventArgs e)
        {
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHServiceRequest(e));
        }

        /// <summary>
        /// The request is refused by default, and stays refused unless the connection's handler
        /// sets Accept to true.
        /// </summary>
        private void m_server_OnSSHChannelOpenRequest(object sender, SshdaemonSSHChannelOpenRequestEventArgs e)
        {
            //This event is raised when the client is asking to open a channel.
            e.Accept = false;
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHChannelOpenRequest(e));
        }


        private void m_server_OnSSHChannelDataIn(object sender, SshdaemonSSHChannelDataInEventArgs e)
        {
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHChannelDataIn(e));
        }

        private void m_server_OnSSHUserAuthRequest(object sender, SshdaemonSSHUserAuthRequestEventArgs e)
        {
            // Authentication fails by default; only the connection's handler can accept it.
            e.Accept = false;
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHUserAuthRequest(e));
        }

        private void m_server_OnConnected(object sender, SshdaemonConnectedEventArgs e)
        {
            s_logger.DebugFormat("m_server_OnConnected: ConnectionId={0}, StatusCode={1}, Description={2}",
                e.ConnectionId, e.StatusCode, e.Description);
            // The daemon's own connection object supplies the address details logged below and is
            // wrapped in the new SshJumperConnection.
            var connection = m_server.Connections[e.ConnectionId];

            s_logger.DebugFormat(
                "m_server_OnConnected, ConnectionId: {0}, LocalAddress: {1}, RemoteHost: {2}, RemotePort: {3}, Timeout: {4}",
                e.ConnectionId, connection.LocalAddress, connection.RemoteHost, connection.RemotePort,
                connection.Timeout);

            var ntConnection = new SshJumperConnection(this, connection);
            // Indexer assignment replaces any entry already stored under the same id instead of
            // throwing.
            m_connections[e.ConnectionId] = ntConnection;
        }

        private void m_server_OnDisconnected(object sender, SshdaemonDisconnectedEventArgs e)
        {
            // Forwarding before removal lets the connection see its disconnect while still
            // registered; removing first would make ConnectionEvent drop the event as not found.
            ConnectionEvent(e.ConnectionId, conn => conn.OnDisconnected(e));
            SshJumperConnection unused;
            m_connections.TryRemove(e.ConnectionId, out unused);
        }

        private void m_server_OnSSHChannelClosed(object sender, SshdaemonSSHChannelClosedEventArgs e)
        {
            ConnectionEvent(e.ConnectionId, conn => conn.OnSSHChannelClosed(e));
        }

        /// <summary>
        /// Shared dispatch for every per-connection event. An unknown id, such as an event after
        /// removal, is logged and the action is skipped.
        /// </summary>
        private void ConnectionEvent(string connectionId, Action<SshJumperConnection> action)
        {
            SshJumperConnection ntConnection;
            if (!m_connections.TryGetValue(connectionId, out ntConnection))
            {
                s_logger.DebugFormat("Connection not found: {0}", connectionId);
                return;
            }

            action(ntConnection);
        }

        public static void Start(int port)
        {
            s_logger.DebugFormat("Starting server on port {0}", port);
            // The constructor already sets the daemon listening, and InternalStart repeats it.
            s_serverInstance = new SshJumper(new SshJumpManager(), port);
            s_serverInstance.InternalStart();
        }

        /// <summary>
        /// Stop the current SSH jump server
        /// </summary>
        public static void Stop()
        {
            // Calling Stop with no running instance does nothing. The instance is cleared even if
            // InternalStop logged an error.
            if (s_serverInstance != null)
            {
                s_logger.DebugFormat("Stopping current server");
                s_serverInstance.InternalStop();
                s_serverInstance = null;
            }
        }

        public static bool Running()
        {
            return s_serverInstance != null;
        }

        /// <summary>
        /// Read on each access. For example, "00:00:30" gives 30 seconds, while an empty or
        /// unparsable value falls back to one minute.
        /// </summary>
        private static TimeSpan SshJumpServerShutdownDisconnectTimeoutDuration
        {
            get
            {
                string value = Settings.GetString("SshJumpServerShutdownDisconnectTimeoutDuration", "");
                TimeSpan timeoutDuration;
                if (!String.IsNullOrWhiteSpace(value) && TimeSpan.TryParse(value, out timeoutDuration))
                    return timeoutDuration;
                return TimeSpan.FromMinutes(1); // One minute by default
            }
        }
        private void InternalStart()
        {
            m_server.Listening = true;
        }

        private void InternalStop()
        {
            try
            {
                // With no registered connections, the code goes straight to daemon shutdown.
                if (m_connections.Count > 0)
                {
                    s_logger.DebugFormat("Disconnecting all connections...");
                    // Disconnect all connections before shutting down
                    // Disconnect individually in tasks so the work is interleaved and overall time required is minimized since each connection can take some time to terminate
                    // i.e. terminate in earlier tasks will be occuring in background while later tasks complete.
                    //
                    var tasks = new System.Collections.Generic.List<Task>();
                    foreach (var conn in m_connections)
                    {
                        // Only connections the daemon still reports as connected get a disconnect
                        // task.
                        if (conn.Value.Connection.Connected)
                        {
                            // Each task captures its own loop variable, so every task disconnects
                            // a different connection with the shutdown reason.
                            tasks.Add(Task.Factory.StartNew(() => {conn.Value.Disconnect(Interface.SSHConnectionCloseReason.AdminSystemShutdown); }));
                        }
                    }

                    // Wait for all tasks to complete, up to a maximum limit, so that shutdown doesn't block on there forever
                    try
                    {
                        // WaitAll returns false on timeout without cancelling the tasks, so
                        // unfinished disconnects keep running while shutdown proceeds. It throws
                        // AggregateException only if a task faulted, and only after every task has
                        // completed.
                        Task.WaitAll(tasks.ToArray(), SshJumpServerShutdownDisconnectTimeoutDuration);
                    }
                    catch (AggregateException ex)
                    {
                        s_logger.DebugFormat("Error while disconnecting connections, exception {0}", ex);
                    }
                }

                // Shutdown SSH jump server 
                s_logger.DebugFormat("Shutting down...");
                // Shutdown runs before Dispose so the daemon can close its sessions before its
                // resources are released.
                m_server.Shutdown();
                m_server.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure during stop is logged and swallowed, so Stop always returns
                // normally.
                s_logger.DebugFormat("Error while trying to stop ssh server, exception {0}", ex);
            }
        }

        /// <summary>
        /// Set once from the constructor argument; Start passes a new SshJumpManager.
        /// </summary>
        internal ISshJumpManager SshJumpManager
        {
            get; private set;
        }

        /// <summary>
        /// Exposes the daemon to connection objects, which need it to act on their sessions.
        /// </summary>
        internal Sshdaemon SshDaemon
        {
            get { return m_server; }
        }
        

        /// <summary>
        /// Fixed warning text; CRLF line endings match what SSH clients expect in banner text.
        /// </summary>
        internal const string DEFAULT_BANNER = "**************************************************************\r\n" +
            "Zalmevik Connector - Zalmevik Privileged Access Service\r\n" +
            "This computer system is for authorized use only.\r\n" +
            "Users have no explicit or implicit expectation of privacy.\r\n" +
            "**************************************************************";
        
        /// <summary>
        /// Static, so one value is shared by every connection and instance.
        /// </summary>
        internal static string Banner { get; set; }
        
        /// <summary>
        /// Each of these four, when non-empty, overrides the matching daemon algorithm list the
        /// next time an instance is constructed.
        /// </summary>
        internal static string SSHEncryptionAlgorithms { get; set; }
        internal static string SSHKeyExchangeAlgorithms { get; set; }
        internal static string SSHMacAlgorithms { get; set; }
        internal static string SSHPublicKeyAlgorithms { get; set; }

    }
}
