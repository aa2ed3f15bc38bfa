namespace Zalmevik.Cloud.ReverseProxy.ProxyService
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using log4net;
    using System.Threading;
    using System.Net.Security;

    internal class TransportConnection : IDisposable
    {
        public string ConnectionId { get; private set; }

        public string DestHost { get; private set; }

        public int DestPort { get; private set; }

        /// <summary>
        /// For unit test purpose only
        /// </summary>
        public int Reads
        {
            get
            {
                return this.successfulReadCount;
            }
        }

        /// <summary>
        /// For unit test purpose only
        /// </summary>
        public int Timeouts { get; set; }

        /// <summary>
        /// The connection takes ownership of the client and both streams and closes all three in
        /// Close.
        /// </summary>
        public TransportConnection(string connectionId, string destHost, int destPort, TcpClient tcpClient, Stream outerStream, NetworkStream innerStream)
        {
            ConnectionId = connectionId;
            DestHost = destHost;
            DestPort = destPort;
            this.m_tcpClient = tcpClient;
            this.m_outerStream = outerStream;
            this.m_innerStream = innerStream;
            this.successfulReadCount = 0;
            this.successfulWriteCount = 0;
            this.Timeouts = 0;
            s_logger.DebugFormat("Created TransportConnection {0}", this);
        }

        public bool IsConnected
        {
            get
            {
                try
                {
                    // A socket that polls readable with nothing available has been closed by the
                    // peer; Poll waits up to 1000 microseconds.
                    if (m_tcpClient.Client.Poll(1000, SelectMode.SelectRead) && (m_tcpClient.Client.Available == 0))
                    {
                        return false;
                    }
                    if (!m_tcpClient.Connected)
                    {
                        return false;
                    }
                    return true;
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
            }
        }

        public int ReadTimeoutMs
        {
            get
            {
                return this.m_readTimeoutMs;
            }
            set
            {
                m_readTimeoutMs = value;
                // The socket timeout is kept in step so plain stream reads time out too; the
                // SslStream path uses the stored value for its own wait.
                m_tcpClient.ReceiveTimeout = value;
            }

        }

        public override string ToString()
        {
            return string.Format("ConnectionId: {0}, StreamType: {1}, ReadCount: {2}, WriteCount: {3}, ReadTimeout: {4}", this.ConnectionId, m_outerStream != null ? m_outerStream.GetType() : null, this.successfulReadCount, this.successfulWriteCount, this.ReadTimeoutMs);
        }

        /// <summary>
        /// Closes the connection and disposes resources when disposed
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Closes the underlying streams and TCP client
        /// </summary>
        public void Close()
        {
            // The description is taken before closing so the log line still shows the counts as
            // they were before the reset.
            string tcStr = this.ToString();

            if (m_outerStream != null)
            {
                // Streams close outer first so the encrypted layer shuts down before the socket
                // beneath it.
                m_outerStream.Close();
                try
                {
                    m_outerStream.Dispose();
                }
                catch { }
            }
            if (m_innerStream != null)
            {
                try
                {
                    m_innerStream.Close();
                }
                catch { }
                try
                {
                    m_innerStream.Dispose();
                }
                catch { }
            }
            if (m_tcpClient != null)
            {
                m_tcpClient.Close();
            }
            s_logger.DebugFormat("Closed TransportConnection {0}", tcStr);
            // Counts reset so a later ToString reports a closed connection with zero traffic.
            this.successfulReadCount = 0;
            this.successfulWriteCount = 0;
        }

        /// <summary>
        /// Reads one frame from the underlying stream
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                int bytesRead = 0;

                // SslStream.Read is blocking, so a background thread cannot safely close it while it's Reading
                if (m_outerStream is SslStream)
                {
                    // However, if we poll the stream first and wait until it is available, Read should not block as there is data to read

                    Stopwatch byteWaitTimer = new Stopwatch();
                    byteWaitTimer.Start();
                    // A read that returns zero keeps the loop polling, so a peer closing mid-wait
                    // ends in the timeout exception rather than a return of zero.
                    while (bytesRead == 0)
                    {
                        // The budget covers the whole call, not each read, so many empty polls
                        // still end in an IOException once ReadTimeoutMs has passed.
                        if (byteWaitTimer.ElapsedMilliseconds > this.ReadTimeoutMs)
                        {
                            throw new IOException(String.Format("No data was available to be read on the socket within specified timeout period ({0} ms)", this.ReadTimeoutMs));
                        }

                        // Reading only when the socket reports pending bytes, or when the last read
                        // filled the whole request so decrypted bytes may still be buffered, keeps
                        // SslStream.Read from blocking, so Close from another thread is not stuck behind it.
                        if (m_innerStream.CanRead && (m_outerMayHoldData || m_innerStream.DataAvailable) && m_outerStream.CanRead)
                        {
                            bytesRead = m_outerStream.Read(buffer, offset, count);
                            m_outerMayHoldData = bytesRead == count;
                        }
                        else
                        {
                            // Avoid too much CPU usage when busy-waiting
                            bytesRead = 0;
                            Thread.Sleep(10);
                        }
                    }
                }
                else
                {
                    bytesRead = m_outerStream.Read(buffer, offset, count);
                }

                // The count also rises when a plain stream returns zero bytes at end of stream.
                this.successfulReadCount++;
                s_logger.DebugFormat("#{0} Read data length={1} from transportConnection {2}", this.successfulReadCount, bytesRead, this);
                return bytesRead;
            }
            catch (IOException)
            {
                // After a failed read the socket is set back to blocking mode before the exception
                // is passed on to the caller.
                m_tcpClient.Client.Blocking = true;
                throw;
            }
        }

        /// <summary>
        /// Writes one frame to the underlying stream
        /// </summary>
        public void Write(byte[] buffer)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Writes the whole buffer in one call and counts it only if no exception is thrown.
            this.m_outerStream.Write(buffer, 0, buffer.Length);
            sw.Stop();
            this.successfulWriteCount++;
            s_logger.DebugFormat("#{0} Wrote data length={1} in {2} ms to transportConnection {3}", this.successfulWriteCount, buffer.Length, sw.ElapsedMilliseconds, this);
        }

        /// <summary>
        /// Option to flush the underlying stream under the hood.
        /// </summary>
        public void Flush()
        {
            m_outerStream.Flush();
        }

        private TcpClient m_tcpClient;
        private static readonly ILog s_logger = LogManager.GetLogger("TransportConnection");
        private Stream m_outerStream;
        private NetworkStream m_innerStream;
        private int successfulReadCount;
        private int successfulWriteCount;
        private int m_readTimeoutMs;
        private bool m_outerMayHoldData;
    }
}
