using System;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Net;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// A TLS connection to the cloud relay service. Frames go out as a 4 byte length and the
    /// message; incoming frames are read by an <see cref="AsyncIncomingMessagePump"/>. A message
    /// whose operation has a receive queue goes into that queue (replies to control operations,
    /// continuations); any other goes to <see cref="ProcessIncomingControlMessage"/>.
    /// </summary>
    public abstract class TcpRelayServiceClient : IDisposable
    {
        public const int DEFAULT_MAX_MESSAGE_SIZE = 64 * 1024;
        public const int DEFAULT_TIMEOUT_MS = 30000;

        /// <summary>
        /// Room left in each data frame for the message's own fields (ids, flags, error text).
        /// </summary>
        private const int FRAME_OVERHEAD = 1024;

        protected static SlabBufferManager s_headerSlab = new SlabBufferManager(4, 256);
        protected static SlabBufferManager s_messageSlab = new SlabBufferManager(DEFAULT_MAX_MESSAGE_SIZE, 8);

        protected readonly string m_host;
        protected readonly int m_port;
        protected readonly string m_accessKey;
        protected readonly string m_expectedHostCertHash;
        protected readonly string m_id;

        protected int m_maxMessageSize = DEFAULT_MAX_MESSAGE_SIZE;
        protected int m_serverVersion;
        protected AsyncTcpSslConnection m_connection;
        protected ILogger m_logger;
        protected bool m_suppressLogging;

        private AsyncIncomingMessagePump m_pump;
        private readonly ConcurrentDictionary<string, BlockingCollection<ControlMessage>> m_receiveQueues = new ConcurrentDictionary<string, BlockingCollection<ControlMessage>>();
        private bool m_disposed;

        protected TcpRelayServiceClient(string host, int port, string accessKey, string expectedHostCertHash, string myId)
        {
            m_host = host;
            m_port = port;
            m_accessKey = accessKey;
            m_expectedHostCertHash = expectedHostCertHash;
            m_id = myId;
            m_logger = CoreLogger.GetLogger("TcpRelayServiceClient." + myId);
        }

        public bool SuppressLogging
        {
            get { return m_suppressLogging; }
            set { m_suppressLogging = value; }
        }

        public void Start()
        {
            Start(DEFAULT_TIMEOUT_MS);
        }

        /// <summary>
        /// Connects and introduces this end to the relay (host or client hello).
        /// </summary>
        public abstract void Start(int millisecondsTimeout);

        public bool Connected()
        {
            var connection = m_connection;
            return connection != null && connection.Connected();
        }

        /// <summary>
        /// True when the relay acknowledges a ping within the timeout.
        /// </summary>
        public bool Ping(int millisecondsTimeout)
        {
            bool acked = false;
            try
            {
                StartControlOperation(new Ping(), millisecondsTimeout, (opid, reply) =>
                {
                    acked = reply is PingAck && ((PingAck)reply).Success;
                    return false;
                });
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Ping failed: {0}", ex.Message);
                return false;
            }
            return acked;
        }

        /// <summary>
        /// Opens the TLS connection (checking the relay's certificate hash when one is expected)
        /// and starts reading frames.
        /// </summary>
        protected void Connect()
        {
            m_connection = AsyncTcpSslClient.BlockingConnect(m_host, m_port, m_host, ValidateServerCertificate, null, m_suppressLogging);
            m_pump = new AsyncIncomingMessagePump(m_connection, m_id, s_headerSlab, s_messageSlab, OnMessageData);
            m_pump.PullNextMessageFromNetwork();
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (string.IsNullOrEmpty(m_expectedHostCertHash))
                return errors == SslPolicyErrors.None;
            return certificate != null && string.Equals(certificate.GetCertHashString(), m_expectedHostCertHash.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase);
        }

        private void OnMessageData(byte[] buffer, int offset, int length)
        {
            ControlMessage message = null;
            try
            {
                message = ControlMessage.FromBuffer(buffer, offset, length);
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Unreadable frame of {0} bytes, disconnecting: {1}", length, ex);
                m_connection?.Disconnect();
                return;
            }

            // The frame is parsed, so the pump may reuse its block for the next one.
            m_pump.PullNextMessageFromNetwork();

            if (message is Ping && GetReceiveQueue(message.OperationId) == null)
            {
                SendMessage(new PingAck(true) { OperationId = message.OperationId });
                return;
            }

            var queue = GetReceiveQueue(message.OperationId);
            if (queue != null && message.MessageType != ControlMessage.MessageTypeEnum.Data)
            {
                TryAdd(queue, message);
            }
            else
            {
                ProcessIncomingControlMessage(message);
            }
        }

        /// <summary>
        /// A message no control operation waits for: new operations and their continuations.
        /// </summary>
        protected abstract void ProcessIncomingControlMessage(ControlMessage message);

        /// <summary>
        /// Sends <paramref name="message"/> and hands each reply to <paramref name="onReply"/>
        /// (null when none came within the timeout) for as long as it returns true.
        /// </summary>
        protected void StartControlOperation(ControlMessage message, int millisecondsTimeout, Func<string, ControlMessage, bool> onReply)
        {
            if (string.IsNullOrEmpty(message.OperationId))
                message.OperationId = Guid.NewGuid().ToString("N");
            string operationId = message.OperationId;
            var queue = GetOrCreateReceiveQueue(operationId);
            try
            {
                SendMessage(message);
                bool more = true;
                while (more)
                {
                    ControlMessage reply;
                    if (!queue.TryTake(out reply, millisecondsTimeout))
                        reply = null;
                    more = onReply(operationId, reply) && reply != null;
                }
            }
            finally
            {
                CloseReceiveQueue(operationId);
            }
        }

        public void SendMessage(ControlMessage message)
        {
            var connection = m_connection;
            if (connection == null || connection.SslStream == null)
                throw new InvalidOperationException("Not connected to the relay service");
            message.WriteToStream(connection.SslStream);
        }

        /// <summary>
        /// Sends the bytes as one data message, or as a chain of data messages (all but the last
        /// marked Continues) when they do not fit in the relay's maximum message size.
        /// </summary>
        protected void SendDataMessage(bool isBroadcast, string operationId, string targetId, string sourceId, byte[] buffer, int offset, int length)
        {
            int chunkSize = Math.Max(1, m_maxMessageSize - FRAME_OVERHEAD);
            int sent = 0;
            do
            {
                int size = Math.Min(chunkSize, length - sent);
                var message = new DataMessage(operationId, targetId, sourceId, buffer, offset + sent, size, true, null)
                {
                    IsBroadcast = isBroadcast,
                    Continues = sent + size < length,
                    MessageSendTime = Timing.EpochNowMicroseconds()
                };
                SendMessage(message);
                sent += size;
            } while (sent < length);
        }

        protected BlockingCollection<ControlMessage> GetReceiveQueue(string operationId)
        {
            BlockingCollection<ControlMessage> queue;
            return operationId != null && m_receiveQueues.TryGetValue(operationId, out queue) ? queue : null;
        }

        protected BlockingCollection<ControlMessage> GetOrCreateReceiveQueue(string operationId)
        {
            return m_receiveQueues.GetOrAdd(operationId, id => new BlockingCollection<ControlMessage>());
        }

        protected void CloseReceiveQueue(string operationId)
        {
            BlockingCollection<ControlMessage> queue;
            if (m_receiveQueues.TryRemove(operationId, out queue))
            {
                queue.CompleteAdding();
            }
        }

        private void TryAdd(BlockingCollection<ControlMessage> queue, ControlMessage message)
        {
            try
            {
                queue.Add(message);
            }
            catch (InvalidOperationException)
            {
                // The operation finished meanwhile; a late reply is dropped.
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;
            m_disposed = true;
            if (disposing)
            {
                foreach (var operationId in m_receiveQueues.Keys)
                    CloseReceiveQueue(operationId);
                var connection = m_connection;
                m_connection = null;
                connection?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
