using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Zalmevik.Garratia.Rfb
{
    /// <summary>
    /// Waits for TCP connections from this machine on a port the system picks, and hands each
    /// connection to the start delegate on its own (background) thread.
    /// </summary>
    public class ConnectionListener
    {
        public delegate void ConnectionStartDelegate(TcpClient connection);

        private TcpListener m_listener;

        /// <summary>
        /// The port being listened on (0 before ServerWaitDynamicPort).
        /// </summary>
        public int DynamicPort { get; private set; }

        /// <summary>
        /// Starts listening on a dynamic loopback port and returns at once; DynamicPort holds the port.
        /// </summary>
        public void ServerWaitDynamicPort(ConnectionStartDelegate start)
        {
            m_listener = new TcpListener(IPAddress.Loopback, 0);
            m_listener.Start();
            DynamicPort = ((IPEndPoint)m_listener.LocalEndpoint).Port;

            Thread acceptThread = new Thread(() => AcceptLoop(start));
            acceptThread.IsBackground = true;
            acceptThread.Name = "ConnectionListener:" + DynamicPort;
            acceptThread.Start();
        }

        private void AcceptLoop(ConnectionStartDelegate start)
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = m_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Thread connectionThread = new Thread(() => start(connection));
                connectionThread.IsBackground = true;
                connectionThread.Start();
            }
        }
    }
}
