using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using Zalmevik.NetIO;
using Zalmevik.NetIO.Ssh;
using static Zalmevik.NetIO.NetShellBase;
using Zalmevik.Garratia.Properties;
using Granados.SSHC;
using Granados.SSHCV2;

using Microsoft.SSPI;


namespace Zalmevik.Garratia.Netio.Ssh
{
    /// <summary>
    /// Event args for the PutFileProgress events
    /// </summary>
    public class PutFileProgressEventArgs : EventArgs
    {
        /// <summary>Destination file for the file transfer</summary>
        public string DestinationFile { get; set; }

        /// <summary>percent complete of the file transfer</summary>
        public int Percentage { get; set; }

    }

    /// <summary>
    /// Event args for the GetFileProgress events
    /// </summary>
    public class GetFileProgressEventArgs : EventArgs
    {
        /// <summary>source file of the file transfer</summary>
        public string SourceFile { get; set; }

        /// <summary>percent complete of the file transfer</summary>
        public int Percentage { get; set; }

    }

    /// <summary>
    /// Simple Ssh class using Kerberos authentication
    /// </summary>
    public class KerberosSsh : IDisposable
    {
        string              m_host;
        string              m_user;
        int                 m_port;
        SSH2Connection      m_connection;
        bool                m_disposed = false;


        /// <summary>Event handler for TransferFile</summary>
        public event EventHandler<PutFileProgressEventArgs> PutFileProgressUpdated;

        /// <summary>Event handler for TransferFile</summary>
        public event EventHandler<GetFileProgressEventArgs> GetFileProgressUpdated;

        private void PutFileTransferProgress (string source, string dest, int percent)
        {
            // Raised only when a handler is subscribed. Only the destination and percentage are
            // passed on; the source is dropped.
            if (PutFileProgressUpdated != null)
            {
                PutFileProgressUpdated(
                    this,
                    new PutFileProgressEventArgs { DestinationFile = dest, Percentage = percent }
                );
            }
        }

        private void GetFileTransferProgress (string source, string dest, int percent)
        {
            // Raised only when a handler is subscribed. Only the source and percentage are passed
            // on; the destination is dropped.
            if (GetFileProgressUpdated != null)
            {
                GetFileProgressUpdated(
                    this,
                    new GetFileProgressEventArgs { SourceFile = source, Percentage = percent }
                );
            }
        }

        /// <summary>
        /// Collects the output and exit status of one exec channel and lets the caller block until
        /// the channel closes, which comes after the exit status.
        /// </summary>
        class ExecChannelHandler : ISSHChannelEventReceiver
        {
            int         m_exitCode;
            StringBuilder m_output;
            EventWaitHandle m_done;
            SSHChannel  m_channel;

            internal ExecChannelHandler ()
            {
                m_output = new StringBuilder();
                // Starts unsignalled; only OnChannelClosed sets it.
                m_done = new EventWaitHandle ( false, EventResetMode.ManualReset );
            }

            public void OnChannelCreated(SSHChannel channel)
            {
                m_channel = channel;
            }

            public void OnData(byte[] data, int offset, int length)
            {
                // Each chunk is decoded as ASCII on its own, so bytes above 0x7F come out as '?'.
                // Only standard output reaches here; extended data such as stderr goes to
                // OnExtendedData and is dropped.
                m_output.Append(System.Text.Encoding.ASCII.GetString(data, offset, length));
            }

            public void OnChannelClosed()
            {
                if (m_channel != null)
                {
                    // Closes this side of the channel when the remote side closes it.
                    m_channel.Close();
                }
                m_done.Set();
            }

            public void OnChannelEOF()
            {
            }

            public void OnExtendedData(int type, byte[] data)
            {
            }

            public void OnChannelReady()
            {
            }

            public void OnChannelError(Exception error, string msg)
            {
            }

            public void OnMiscPacket(byte type, byte[] data, int offset, int length)
            {
            }

            /// <summary>
            /// Stores the remote command's exit status, which ExitCode returns.
            /// </summary>
            public void OnExitStatus(int status)
            {
                m_exitCode = status;
            }

            public void WaitDone ( int timeout )
            {
                // The result of WaitOne is not checked, so with a finite timeout a return does not
                // by itself mean the channel closed.
                m_done.WaitOne ( timeout, false );
                // The manual-reset event stays set after the close until this call, so a close that
                // arrives before the wait is not missed. Resetting lets the handler be waited on
                // again.
                m_done.Reset();
            }

            public int ExitCode { get { return m_exitCode; } }

            public String Output { get { return m_output.ToString(); } }
        }

        /// <summary>
        /// Receives connection-level events. All of them are ignored except port forwarding, which
        /// throws.
        /// </summary>
        class ConnectionHandler : ISSHConnectionEventReceiver
        {
            Socket              m_socket;

            internal ConnectionHandler ( Socket s )
            {
                m_socket = s;
            }

            public void OnDebugMessage(bool always_display, byte[] msg)
            {
            }

            public void OnIgnoreMessage(byte[] msg)
            {
            }

            public void OnUnknownMessage(byte type, byte[] data)
            {
            }

            public void OnError(Exception error, string msg)
            {
            }

            public void OnConnectionClosed()
            {
            }

            public void OnAuthenticationPrompt(string[] prompts)
            {
            }

            public PortForwardingCheckResult CheckPortForwardingRequest(string remote_host, int remote_port, string originator_ip, int originator_port)
            {
                // Port forwarding requests are refused by throwing.
                throw new Exception("The method or operation is not implemented.");
            }

            public void EstablishPortforwarding(ISSHChannelEventReceiver receiver, SSHChannel channel)
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        ~KerberosSsh()
        {
            Dispose ( false );
        }

        /// <summary>
        /// Dispose the Ssh connection
        /// </summary>
        public void Dispose ()
        {
            Dispose(true);
        }

        /// <summary>
        /// Actual dispose method
        /// </summary>
        /// <param name="disposing">Disposing managed resources or finalizing</param>
        private void Dispose ( bool disposing )
        {
            // Repeated calls do nothing after the first. The connection is closed only on an
            // explicit Dispose, not from the finalizer.
            if ( ! m_disposed )
            {
                if ( disposing )
                {
                    if ( m_connection != null )
                    {
                        m_connection.Close ();
                    }
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// The kerberized Ssh class with default user and port
        /// </summary>
        /// <param name="host">Host fqdn to connect to</param>
        public KerberosSsh ( String host ) : this ( host, "", 22 )
        {
        }

        /// <summary>
        /// The kerberized Ssh class with host and port
        /// </summary>
        /// <param name="host">Host fqdn to connect to</param>
        /// <param name="port">Port number of Ssh</param>
        public KerberosSsh ( String host, int port ) : this ( host, "", port )
        {
        }

        /// <summary>
        /// The kerberized Ssh class with default port
        /// </summary>
        /// <param name="host">Host fqdn to connect to</param>
        /// <param name="user">User to login, cannot be an empty string</param>
        public KerberosSsh(String host, String user)
            : this(host, user, 22)
        {
            // Runs after the three-argument constructor has already rejected null. This overload
            // also rejects the empty string, which the three-argument form accepts as "use the
            // login user".
            if (user == String.Empty)
            {
                throw new ArgumentException("User cannot be a empty string");
            }
        }

        /// <summary>
        /// The kerberized Ssh class with host, user name and port number specified
        /// </summary>
        /// <param name="host">Host fqdn to connect to</param>
        /// <param name="user">User to login, if empty string, pick up user login to host</param>
        /// <param name="port">Port number of Ssh</param>
        public KerberosSsh ( String host, String user, int port )
        {
            if (String.IsNullOrEmpty(host))
            {
                throw new ArgumentException("Host cannot be null or a empty string");
            }

            if (user == null)
            {
                throw new ArgumentException ( "User cannot be null" );
            }

            // Only positive values are accepted. Constructors without a port use 22.
            if (port <= 0)
            {
                throw new ArgumentException ( "Port number must be a postive integer" );
            }

            m_host = host;
            m_user = user;
            m_port = port;
            // No connection exists until Connect is called.
            m_connection = null;
        }

        /// <summary>
        /// Connect to the remote host
        /// </summary>
        public void Connect ()
        {
            SSHConnectionParameter args = new SSHConnectionParameter ();
            args.HostName = m_host;
            args.UserName = m_user;
            // No password is sent; sign-in goes through GSSAPI with the current user's Kerberos
            // credentials.
            args.Password = "";
            args.Protocol = SSHProtocol.SSH2;
            args.AuthenticationType = AuthenticationType.GSSAPI;
            args.WindowSize = 4096;
            args.TerminalWidth = 2000;
            args.TerminalName = "dumb";

            try
            {
                // An InterNetwork socket can only reach IPv4 addresses of the host.
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(m_host, m_port);
                ConnectionHandler handler = new ConnectionHandler(s);
                m_connection = (SSH2Connection)SSHConnection.Connect (args, handler, s );
                // Keeps the connection open after a channel closes, so one connection can serve
                // several Execute, PutFile and GetFile calls.
                m_connection.AutoDisconnect = false;
            }
            catch (SocketException e)
            {
                // Socket, SSH and SSPI failures all surface to callers as KerberosSshException.
                throw new KerberosSshException(e.Message, e);
            }
            catch (Granados.SSHC.SSHException e)
            {
                // SSHException is not kept as the inner exception; only its message and packet
                // data are carried over.
                throw new KerberosSshException(e.Message, e.PacketData);
            }
            catch (SSPIException e)
            {
                throw new KerberosSshException ( e.Message, e );
            }
        }

        /// <summary>
        /// Execute a Ssh command
        /// </summary>
        /// <param name="command"></param>
        /// <returns>Output of the executed command</returns>
        public ExecutionResult Execute ( String command )
        {
            ExecChannelHandler h = new ExecChannelHandler ();

            // Connect must have succeeded first, because m_connection is null until then.
            m_connection.Exec ( h, command );

            // Completion is signalled by the channel close, which follows the exit status, and -1
            // waits with no timeout. If no exit status is reported, ExitCode stays 0.
            h.WaitDone ( -1 );
            return new ExecutionResult ( h.Output, h.ExitCode );
        }

        /// <summary>
        /// Send a file to the remote unix system using Ssh
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="filename">name of the target file</param>
        /// <param name="ascii">true to use ascii mode, fals eto use binary</param>
        public void PutFile ( Stream stream, String filename, bool ascii )
        {
            try
            {
                // "Stream" is passed as the source name, and progress is reported through
                // PutFileTransferProgress.
                Zalmevik.NetIO.Ssh.Scp.PutFile(stream, "Stream", filename, m_connection, ascii, PutFileTransferProgress);
            }
            catch (ApplicationException ae)
            {
                // Only ApplicationException is wrapped; any other exception from the transfer
                // passes through unchanged.
                throw new KerberosSshException ( ae.Message, ae );
            }
        }

        /// <summary>
        /// Get a file from the remote unix system using Ssh
        /// </summary>
        /// <param name="filename">name of the source file</param>
        /// <param name="stream">target stream</param>
        /// <param name="ascii">true to use ascii mode, fals eto use binary</param>
        public void GetFile(String filename, Stream stream, bool ascii)
        {
            try
            {
                // Progress is reported through GetFileTransferProgress, which passes only the
                // source name and percentage to subscribers.
                Zalmevik.NetIO.Ssh.Scp.GetFile(filename, stream, "Stream", m_connection, ascii, GetFileTransferProgress);
            }
            catch (ApplicationException ae)
            {
                throw new KerberosSshException(ae.Message, ae);
            }
        }
    }

    /// <summary>
    /// Execution result
    /// </summary>
    public class ExecutionResult
    {
        internal ExecutionResult(String output, int exitCode)
        {
            Output = output;
            ExitCode = exitCode;
        }

        /// <summary>Command standard out</summary>
        public String Output { get; protected set; }

        /// <summary>Command exit code</summary>
        public int ExitCode { get; protected set; }
    }

    /// <summary>
    /// Ssh exception based on base class Exception
    /// </summary>
    [Serializable]
    public class KerberosSshException : Exception
    {
        /// <summary>
        /// Ssh exception
        /// </summary>
        internal KerberosSshException ()
            : base ()
        {
        }

        /// <summary>
        /// Ssh exception
        /// </summary>
        /// <param name="message">message string of the exception</param>
        internal KerberosSshException (String message)
            : base(message)
        {
        }

        /// <summary>
        /// Ssh exception
        /// </summary>
        /// <param name="message">message string of the exception</param>
        /// <param name="data">Serialized information about the exception</param>
        internal KerberosSshException (String message, byte[] data)
            : base(message)
        {
            // Keeps the raw packet data from the SSH failure for callers to inspect.
            PacketData = data;
        }

        /// <summary>
        /// Ssh exception
        /// </summary>
        /// <param name="message">message string of the exception</param>
        /// <param name="inner">inner exception</param>
        internal KerberosSshException (String message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Ssh exception
        /// </summary>
        /// <param name="info">Serialized object</param>
        /// <param name="context">Context for this serialization</param>
        protected KerberosSshException ( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base ( info, context )
        {
        }

        /// <summary>Serialized information about the exception</summary>
        public byte [] PacketData { get; protected set; }
    }
}
