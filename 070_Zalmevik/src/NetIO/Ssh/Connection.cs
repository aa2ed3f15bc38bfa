using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Zalmevik.Garratia;

using Granados.IO.SSH1;
using Granados.SSHC;
using Granados.SSHCV2;

namespace Zalmevik.NetIO.Ssh
{
	/// <summary>
	/// One authenticated SSH2 session over a TCP socket. Shells and scp transfers open their own
	/// channels on it.
	/// </summary>
	public class Connection
	{
        private SSH2Connection m_connection;
        internal SSH2Connection SshConnection
        {
            get { return m_connection; }
        }

        private TextWriter m_log;
        /**
         * The log which's scope is bounded by the connection.  Stuff like shell stuff goes into Shell, but connection related stuff goes in Connection
         */
        public TextWriter Log
        {
            get { return m_log; }
            set { m_log = value; }
        }

        private Socket m_socket;
        private ConnectionHandler m_handler;

        // This is the default, but we may override it when specifying the socket above.
        private int m_sshPort = 22;

        // This is a constructor that is only useful when we want to test login methods in the shell, where by the password in CLI must be verified via login to a test server
        public Connection(String name, String user, String password, TextWriter log)
        {
            m_log = log;
            Connect(name, user, password, false);
        }

        public Connection(String name, String user, String password)
        {
            m_log = TextWriter.Null;
            Connect(name, user, password, false);
        }

        internal Connection(String name, String user, String password, TextWriter log, Socket socket, bool useGSS)
        {
            m_log = log;
            m_socket = socket;
            Connect(name, user, password, useGSS);
        }

        internal Connection(String name, String user, String password, TextWriter log, Socket socket, bool useGSS, int sshPort)
        {
            m_log = log;
            m_socket = socket;
            m_sshPort = sshPort;
            Connect(name, user, password, useGSS);
        }

        internal Connection(String name, string identityFile, String user, String passphrase, TextWriter log, Socket socket)
        {
            m_log = log;
            m_socket = socket;
            // Key-file login uses external keys only; the passphrase goes in the password field.
            Connect(name, user, passphrase, identityFile, AuthenticationType.EXTERNALKEYS);
        }

        internal Connection(String name, string identityFile, String user, String passphrase, TextWriter log, Socket socket, int sshPort)
        {
            m_log = log;
            m_socket = socket;
            m_sshPort = sshPort;
            Connect(name, user, passphrase, identityFile, AuthenticationType.EXTERNALKEYS);
        }

        private void Connect(String name, String user, String password, String identityFile, AuthenticationType authenticationType)
        {
            SSHConnectionParameter param = new SSHConnectionParameter();
            param.HostName = name;
            param.UserName = user;
            param.Password = password;
            param.Protocol = SSHProtocol.SSH2;
            if (!String.IsNullOrEmpty(identityFile))
            {
                param.IdentityFile = identityFile;
            }
            param.AuthenticationType = authenticationType;
            // A small window and a wide "dumb" terminal keep long output lines from wrapping and
            // avoid terminal control codes in what the expect patterns match.
            param.WindowSize = 4096;
            param.TerminalWidth = 2000;
            param.TerminalName = "dumb";

            // A socket passed in by the caller is used as given and the port setting is ignored;
            // only a missing socket is created and connected here.
            if (m_socket == null)
            {
                m_socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                // Attempt to connect to the remote socket on the stipulated SSH port
                m_socket.Connect(name, m_sshPort);
                m_log.WriteLine(String.Format("Connected to {0}, Port {1}", name, m_sshPort));
            }

            // Resolve the remote address so that it can be logged.
            System.Net.IPAddress remoteIpAddress = System.Net.Dns.GetHostAddresses(name)[0];
            m_log.WriteLine(String.Format("Connected to {0} ({1})", name, remoteIpAddress));

            m_handler = new ConnectionHandler(m_socket);
            try
            {
                // Connection and authentication happen here. The result is cast to SSH2, which
                // matches the protocol set above.
                m_connection = SSHConnection.Connect(param, m_handler, m_socket) as SSH2Connection;
                // The session is kept open when its last channel closes, so several transfers or
                // shells can share it.
                m_connection.AutoDisconnect = false;
            }
            catch (Exception)
            {
                // The socket is closed on failure even when the caller supplied it.
                m_socket.Close();
                m_log.WriteLine(String.Format("Failed to authenticate as {0}", user));
                throw;
            }
            m_log.WriteLine(String.Format("Authenticated as {0}", user));
        }

        /**
         * Start a connection to the SSH server
         */
        public void Connect(String name, String user, String password, Boolean useGSS)
        {
            // Without GSS, public key, keyboard-interactive and password methods are all allowed.
            Connect(name, user, password, null, useGSS ? AuthenticationType.GSSKEYEX : AuthenticationType.PUBLICKEY | AuthenticationType.KEYBOARD_INTERACTIVE | AuthenticationType.PASSWORD);
        }

        /**
         * Create a interactive shell
         */
        public Shell OpenShell(int timeout, TerminalCallback callback)
        {
            m_log.WriteLine(String.Format("Starting shell", (object)null));
            return new Shell(m_connection, m_log, timeout, callback);
        }

        /**
         *Creates a shell session with tramline commands pre-injected. 
         */
        public Shell OpenShell(int timeout, TerminalCallback callback, IEnumerable<String> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt)
        {
            m_log.WriteLine(String.Format("Starting shell", (object)null));
            return new Shell(m_connection, m_log, timeout, callback, commands, expectPatterns, targetPrompt);
        }

        /**
         * Close the current SSH connections
         */
        public void Close()
        {
            m_connection.Close();
        }
	}
}
