/*
 * Opens plain TCP connections and wraps each connected TcpClient in an object that offers
 * callback-style asynchronous reads and writes. The static helpers connect synchronously with
 * Nagle's algorithm turned off, then hand the client to AsyncTcpConnection, whose constructor
 * records the socket's current connected state. A read or write starts an APM Begin call on a
 * stream, and a private handler later reports the result or exception to the caller's delegate.
 * Disconnect closes and clears the client, clears the flag, then tells an owning server, and
 * Dispose runs it at most once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Zalmevik.Dravonex.Core.Net
{
    public static class AsyncTcpClient
    {
        /// <summary>
        /// Connect blocks until the connection is made, and a failure propagates as an exception,
        /// so no connection object is created.
        /// </summary>
        public static AsyncTcpConnection BlockingConnect(string host, int port)
        {
            var client = new TcpClient() { NoDelay = true };

            client.Connect(host, port);

            return new AsyncTcpConnection(client);
        }

        public static AsyncTcpConnection BlockingConnect(IPAddress remoteAddress, int port)
        {
            var client = new TcpClient() { NoDelay = true };

            client.Connect(remoteAddress, port);

            return new AsyncTcpConnection(client);
        }
    }

    public class AsyncTcpConnection : IDisposable
    {
        public bool SuppressLogging { get; set; }

        /// <summary>
        /// Consults the socket only while the flag is set and a client exists, so after
        /// SetConnected(false) or Disconnect it returns false without touching the client.
        /// </summary>
        public bool Connected()
        {
            lock (m_mutex)
            {
                if (m_connected && this.Client != null)
                {
                    return this.Client.Connected;
                }

                return m_connected;
            }
        }

        public void SetConnected(bool v)
        {
            lock (m_mutex) { m_connected = v; }
        }

        public TcpClient Client { get; protected set; }
        public AsyncTcpServer OwnerServer { get; protected set; }

        /// <summary>
        /// Guards only m_connected, so Connected and SetConnected see a consistent flag across
        /// threads.
        /// </summary>
        object m_mutex = new Object();
        bool m_connected;
        bool m_disposed;

        ILogger m_logger = CoreLogger.GetLogger("AsyncTcpConnection");

        public AsyncTcpConnection(TcpClient client)
        {
            this.Client = client;
            SetConnected(client.Connected);
        }

        public AsyncTcpConnection(TcpClient client, AsyncTcpServer owner) : this(client)
        {
            this.OwnerServer = owner;
        }

        /// <summary>
        /// The client is closed and nulled and the flag cleared before the owner is told, so the
        /// owner already sees a connection that reports not connected. Exceptions from Close are
        /// swallowed so that the cleanup after it still runs.
        /// </summary>
        public virtual void Disconnect()
        {
            if (!SuppressLogging)
            {
                m_logger.DebugFormat("Disconnecting");
            }
            try
            {
                if (this.Client != null)
                {
                    if (!SuppressLogging)
                    {
                        m_logger.DebugFormat("Client is known, closing it");
                    }
                    this.Client.Close();
                }
            }
            catch
            {

            }
            this.Client = null;
            SetConnected(false);

            if( this.OwnerServer != null )
            {
                if (!SuppressLogging)
                {
                    m_logger.DebugFormat("Server object available, informing it we're going away");
                }
                this.OwnerServer.DropClient(this);
            }
        }

        /// <summary>
        /// Client must still be set, because GetStream runs here, outside the try in
        /// BeginReadWithStream, so a call after Disconnect throws to the caller instead of reaching
        /// finishAction.
        /// </summary>
        public virtual void BeginRead(byte[] buffer, int offset, int length, Action<int, Exception> finishAction)
        {
            BeginReadWithStream(this.Client.GetStream(), buffer, offset, length, finishAction);
        }

        protected void BeginReadWithStream(Stream stream, byte[] buffer, int offset, int length, Action<int, Exception> finishAction)
        { 
            try
            {
                stream.BeginRead(buffer, offset, length, EndRead, 
                    Tuple.Create(finishAction, stream));
            }
            catch (Exception e)
            {
                // A failure to start the read reaches the same callback, with -1 as the byte
                // count.
                finishAction(-1, e);
            }
        }

        void EndRead(IAsyncResult result)
        {
            var details = (Tuple<Action<int, Exception>, Stream>)result.AsyncState;
            // Stays -1 if EndRead throws. A count of 0 with no exception means the remote side
            // sent no more data.
            int read = -1;
            try
            {
                read = details.Item2.EndRead(result);
                details.Item1(read, null);
            }
            catch (Exception e)
            {
                // This also catches an exception thrown by the callback itself, which is then
                // called a second time with that exception.
                details.Item1(read, e);
            }
        }

        public virtual void BeginWrite(byte[] buffer, int offset, int length, Action<Exception> finishAction)
        {
            BeginWriteWithStream(this.Client.GetStream(), buffer, offset, length, finishAction);
        }

        protected void BeginWriteWithStream(Stream stream, byte[] buffer, int offset, int length, Action<Exception> finishAction)
        { 

            try
            {
                stream.BeginWrite(buffer, offset, length, EndWrite, Tuple.Create(finishAction, stream));
            }
            catch (Exception e)
            {
                finishAction(e);
            }
        }

        void EndWrite(IAsyncResult result)
        {
            var details = (Tuple<Action<Exception>, Stream>)result.AsyncState;
            try
            {
                details.Item2.EndWrite(result);
                details.Item1(null);
            }
            catch (Exception e)
            {
                details.Item1(e);
            }
        }

        /// <summary>
        /// m_disposed makes repeated Dispose calls do nothing, while Disconnect can still be called
        /// directly at any time.
        /// </summary>
        public void Dispose()
        {
            if (!m_disposed)
            {
                Disconnect();
                m_disposed = true;
            }
        }
    }
}
