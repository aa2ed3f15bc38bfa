using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// Implements a single thread TCP server: accepts clients asynchronously and keeps the list of
    /// connected ones.
    /// </summary>
    public class AsyncTcpServer
    {
        protected readonly ILogger m_logger = CoreLogger.GetLogger("AsyncTcpServer");

        protected TcpListener m_tcpListener;

        protected int m_connectedClients;

        protected readonly List<AsyncTcpConnection> m_clientsList = new List<AsyncTcpConnection>();

        private readonly Action<AsyncTcpConnection> m_newConnectionCallback;

        private volatile bool m_listening;

        public IPEndPoint Endpoint { get; private set; }

        public int ClientCount => Interlocked.CompareExchange(ref m_connectedClients, 0, 0);

        public AsyncTcpServer(IPEndPoint endpoint)
        {
            Endpoint = endpoint;
        }

        public AsyncTcpServer(IPEndPoint endpoint, Action<AsyncTcpConnection> newConnectionCallback) : this(endpoint)
        {
            m_newConnectionCallback = newConnectionCallback;
        }

        public void Start()
        {
            m_tcpListener = new TcpListener(Endpoint);
            m_tcpListener.Start();
            Endpoint = (IPEndPoint)m_tcpListener.LocalEndpoint;
            m_listening = true;
            BeginAccept();
        }

        public void Stop()
        {
            m_listening = false;
            m_tcpListener?.Stop();
            AsyncTcpConnection[] clients;
            lock (m_clientsList)
            {
                clients = m_clientsList.ToArray();
            }
            foreach (var client in clients)
            {
                client.Disconnect();
            }
        }

        private void BeginAccept()
        {
            try
            {
                m_tcpListener.BeginAcceptTcpClient(result =>
                {
                    if (!m_listening)
                        return;
                    AcceptTcpClientEnd(result);
                    if (m_listening)
                        BeginAccept();
                }, null);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unable to accept clients: {0}", ex);
            }
        }

        protected virtual void AcceptTcpClientEnd(IAsyncResult result)
        {
            try
            {
                TcpClient newClient = m_tcpListener.EndAcceptTcpClient(result);
                newClient.NoDelay = true;
                Interlocked.Increment(ref m_connectedClients);
                var newConnection = new AsyncTcpConnection(newClient, this);
                newConnection.SetConnected(true);
                lock (m_clientsList)
                {
                    m_clientsList.Add(newConnection);
                }
                m_newConnectionCallback?.Invoke(newConnection);
            }
            catch (Exception exp)
            {
                m_logger.ErrorFormat("Error while accepting new client: {0}", exp);
            }
        }

        /// <summary>
        /// Called by a connection when it goes away.
        /// </summary>
        public virtual void DropClient(AsyncTcpConnection connection)
        {
            bool removed;
            lock (m_clientsList)
            {
                removed = m_clientsList.Remove(connection);
            }
            if (removed)
            {
                Interlocked.Decrement(ref m_connectedClients);
            }
        }
    }
}
