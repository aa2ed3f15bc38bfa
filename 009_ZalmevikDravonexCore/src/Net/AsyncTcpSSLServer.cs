using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// Implements a single thread TLS/SSL TCP server
    /// </summary>
    /// <remarks>
    /// This server inherits from base server but will automatically create SSL connections when 
    /// a new client connection is accepted.
    /// </remarks>
    public class AsyncTcpSslServer : AsyncTcpServer
    {
        /// <summary>
        /// Cached callback
        /// </summary>
        Action<AsyncTcpSslConnection> m_newSslConnectionCallback;

        /// <summary>
        /// Server's certificate
        /// </summary>
        X509Certificate2 m_serverCertificate;

        /// <summary>
        /// Gets or sets whether to validate client's certificate
        /// </summary>
        public bool ValidateClients { get; set; }

        /// <summary>
        /// Lambda that wraps the system server certificate validation callback for SSLStreams
        /// </summary>
        /// <remarks>
        /// Note that the sender parameter is going to usually be an SSLStream object
        /// </remarks>
        public Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool> ClientValidationCallback;

        /// <summary>
        /// Explicit ctor
        /// </summary>
        /// <param name="endpoint">Endpoint to listen (internal address and port)</param>
        /// <param name="newConnectionCallback">Notifies about new connections</param>
        /// <param name="serverCert">Server's certificate</param>
        public AsyncTcpSslServer(IPEndPoint endpoint, Action<AsyncTcpSslConnection> newConnectionCallback, X509Certificate2 serverCert)
            : base(endpoint)
        {
            // The callback may be null; it is checked before each use.
            m_newSslConnectionCallback = newConnectionCallback;
            m_serverCertificate = serverCert;
        }

        /// <summary>
        /// AcceptTcpClient's callback. Tcp client's end is accepted here and SSL 
        /// is negotiated for SSL server 
        /// </summary>
        /// <param name="result"></param>
        protected override void AcceptTcpClientEnd(IAsyncResult result)
        {
            // Errors from accepting or starting the handshake are logged and swallowed. The
            // handshake passes ValidateClients and offers only TLS 1.0, 1.1 and 1.2.
            try
            {
                // get the client object
                TcpClient newClient = m_tcpListener.EndAcceptTcpClient(result);
                // Disables Nagle buffering so small writes go out at once.
                newClient.NoDelay = true;

                // reflect in public
                Interlocked.Increment(ref m_connectedClients);

                // m_connectedClients is incremented before TLS negotiation, so it also counts
                // connections still handshaking or about to fail.
                m_logger.DebugFormat("New client {0} accepted, count => {1}", newClient.Client.RemoteEndPoint, ClientCount);

                // wrap it with base 
                AsyncTcpSslConnection newConnection = new AsyncTcpSslConnection(newClient, this);

                // notify it is connected
                newConnection.SetConnected(true);

                // set the remote validation callback
                newConnection.RemoteValidationCallback = ClientValidationCallback;

                // negotiate secure stream - so the SslStream is created here
                newConnection.BeginAuthenticateAsServer(m_serverCertificate, (ex) =>
                    {
                        // all good
                        if (ex == null)
                        {
                            // store it internally
                            lock (m_clientsList)
                            {
                                // A connection joins m_clientsList only after a successful
                                // handshake; the list is shared, hence the lock.
                                m_clientsList.Add(newConnection);
                            }

                            // The new-connection callback runs only for authenticated connections.
                            if (m_newSslConnectionCallback != null)
                            {
                                // notify the connection thread
                                m_newSslConnectionCallback(newConnection);
                            }

                            m_logger.DebugFormat("New client {0} accepted and authenticated, count => {1}", newClient.Client.RemoteEndPoint, ClientCount);
                        }
                        else
                        {
                            // A failed handshake is disconnected without being listed or reported
                            // to the callback.
                            m_logger.ErrorFormat("Error during auth negotiation for new client: {0}", ex);
                            // drops connection
                            newConnection.Disconnect();
                            return;
                        }
                    }, ValidateClients, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls);
            }
            catch (Exception exp)
            {
                m_logger.ErrorFormat("Error while accepting new client: {0}", exp);
                return;
            }
        }
    }
}
