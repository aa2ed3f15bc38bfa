using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Zalmevik.Garratia.Vegas.Common
{
    /// <summary>
    /// One authenticated connection to a collector, carrying numbered channels. Each block on
    /// the secure stream is: message type (byte), channel id (Int32), then the message; all in
    /// network order (MemoryWriter). Channel 0 carries the session's own control messages.
    /// </summary>
    public class VegasSession : IDisposable
    {
        internal enum MessageType : byte
        {
            OpenChannel = 1,
            OpenChannelReply = 2,
            Data = 3,
            Reply = 4,
            CloseChannel = 5,
            Ping = 6,
            Pong = 7,
            ApplicationMessage = 8,
            ApplicationMessageReply = 9,
            SetRemoteType = 10,
        }

        internal enum ReplyStatus : byte
        {
            Success = 0,
            ModuleError = 1,
            Retry = 2,
            Error = 3,
        }

        public delegate void DisconnectedHandler(VegasSession session);

        /// <summary>
        /// Raised once when the connection breaks or the session is disposed.
        /// </summary>
        public event DisconnectedHandler Disconnected;

        private readonly IBlockStream m_stream;
        private readonly TimeSpan m_controlTimeout;
        private readonly object m_writeLock = new object();
        private readonly object m_inboxLock = new object();
        private readonly Dictionary<long, Queue<MemoryReader>> m_inbox = new Dictionary<long, Queue<MemoryReader>>();
        private Thread m_reader;
        private int m_nextChannel;
        private volatile bool m_closed;

        /// <summary>
        /// The session over an authenticated stream; state is not used by this client.
        /// </summary>
        public VegasSession(IBlockStream stream, object state, TimeSpan controlChannelTimeout)
        {
            m_stream = stream;
            m_controlTimeout = controlChannelTimeout;
        }

        public void Start()
        {
            m_reader = new Thread(ReadLoop);
            m_reader.IsBackground = true;
            m_reader.Name = "Vegas session reader";
            m_reader.Start();
        }

        public void SetRemoteType(RemoteType remoteType)
        {
            MemoryWriter mw = StartMessage(MessageType.SetRemoteType, 0);
            mw.Put((byte)remoteType);
            Send(mw);
        }

        /// <summary>
        /// Checks the connection; a collector that does not answer within the control timeout
        /// ends the session.
        /// </summary>
        public void Ping()
        {
            try
            {
                Send(StartMessage(MessageType.Ping, 0));
                Wait(MessageType.Pong, 0, m_controlTimeout);
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Log.Verbose("Ping failed: {0}", e.Message);
                Close();
            }
        }

        public void SendApplicationMessage(byte[] message, TimeSpan timeout)
        {
            MemoryWriter mw = StartMessage(MessageType.ApplicationMessage, 0);
            mw.Put(message);
            Send(mw);
            CheckStatus(Wait(MessageType.ApplicationMessageReply, 0, timeout));
        }

        public Channel OpenChannel(ChannelEndpoint endpoint, byte[] arguments)
        {
            int id = Interlocked.Increment(ref m_nextChannel);
            MemoryWriter mw = StartMessage(MessageType.OpenChannel, id);
            mw.Put(endpoint.ModuleGuid.ToByteArray());
            mw.Put(arguments);
            Send(mw);
            CheckStatus(Wait(MessageType.OpenChannelReply, id, m_controlTimeout));
            return new Channel(this, id);
        }

        internal MemoryWriter StartMessage(MessageType type, int channelId)
        {
            MemoryWriter mw = new MemoryWriter(true);
            mw.Put((byte)type);
            mw.Put(channelId);
            return mw;
        }

        internal void Send(MemoryWriter mw)
        {
            if (m_closed)
            {
                throw new EndOfStreamException("The session is closed");
            }
            lock (m_writeLock)
            {
                m_stream.WriteDataBlock(mw.ToArray());
            }
        }

        private static long Key(MessageType type, int channelId)
        {
            return ((long)type << 32) | (uint)channelId;
        }

        /// <summary>
        /// The next message of this type on this channel; EndOfStreamException when the session
        /// ends first, TimeoutException when the timeout passes.
        /// </summary>
        internal MemoryReader Wait(MessageType type, int channelId, TimeSpan timeout)
        {
            long key = Key(type, channelId);
            lock (m_inboxLock)
            {
                Queue<MemoryReader> queue;
                while (!m_inbox.TryGetValue(key, out queue) || queue.Count == 0)
                {
                    if (m_closed)
                    {
                        throw new EndOfStreamException("The session is closed");
                    }
                    if (!Monitor.Wait(m_inboxLock, timeout))
                    {
                        throw new TimeoutException(SafeFormat.Format("No {0} on channel {1} in time", type, channelId));
                    }
                }
                return queue.Dequeue();
            }
        }

        /// <summary>
        /// Reads the status byte of an answer and throws what it tells of.
        /// </summary>
        internal static MemoryReader CheckStatus(MemoryReader reply)
        {
            ReplyStatus status = (ReplyStatus)reply.GetByte();
            switch (status)
            {
                case ReplyStatus.Success:
                    return reply;
                case ReplyStatus.ModuleError:
                    throw new ModuleException(reply.GetString());
                case ReplyStatus.Retry:
                    string reason = reply.GetString();
                    throw new RetryException(reason, reply.GetInt32());
                default:
                    throw new Exception(reply.GetString());
            }
        }

        private void ReadLoop()
        {
            try
            {
                while (!m_closed)
                {
                    byte[] block = m_stream.ReadDataBlock();
                    MemoryReader mr = new MemoryReader(block, 0, block.Length, true);
                    MessageType type = (MessageType)mr.GetByte();
                    int channelId = mr.GetInt32();
                    if (type == MessageType.Ping)
                    {
                        Send(StartMessage(MessageType.Pong, 0));
                        continue;
                    }
                    lock (m_inboxLock)
                    {
                        long key = Key(type, channelId);
                        Queue<MemoryReader> queue;
                        if (!m_inbox.TryGetValue(key, out queue))
                        {
                            m_inbox[key] = queue = new Queue<MemoryReader>();
                        }
                        queue.Enqueue(mr);
                        Monitor.PulseAll(m_inboxLock);
                    }
                }
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                if (!m_closed)
                {
                    Log.Verbose("Vegas session ended: {0}", e.Message);
                }
            }
            Close();
        }

        private void Close()
        {
            bool wasOpen;
            lock (m_inboxLock)
            {
                wasOpen = !m_closed;
                m_closed = true;
                Monitor.PulseAll(m_inboxLock);
            }
            if (wasOpen)
            {
                try
                {
                    m_stream.Dispose();
                }
                catch (Exception e)
                {
                    ZalmevikException.RethrowTerminationException(e);
                }
                DisconnectedHandler disconnected = Disconnected;
                if (disconnected != null)
                {
                    disconnected(this);
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// A channel of a session to one server module.
    /// </summary>
    public class Channel : IDisposable
    {
        private readonly VegasSession m_session;
        private readonly int m_id;
        private bool m_disposed;

        internal Channel(VegasSession session, int id)
        {
            m_session = session;
            m_id = id;
        }

        /// <summary>
        /// A packet for this channel; the caller appends its data and passes it to SendPacket
        /// or Exchange.
        /// </summary>
        public MemoryWriter StartPacket(PacketFlags flags)
        {
            MemoryWriter mw = m_session.StartMessage(VegasSession.MessageType.Data, m_id);
            mw.Put((byte)flags);
            return mw;
        }

        public void SendPacket(MemoryWriter packet)
        {
            m_session.Send(packet);
        }

        /// <summary>
        /// Sends a packet started with the Reply flag and returns the module's answer.
        /// </summary>
        public MemoryReader Exchange(MemoryWriter packet, TimeSpan replyTimeout)
        {
            m_session.Send(packet);
            return VegasSession.CheckStatus(m_session.Wait(VegasSession.MessageType.Reply, m_id, replyTimeout));
        }

        /// <summary>
        /// The next packet the module sends on this channel.
        /// </summary>
        public MemoryReader ReceiveRequest()
        {
            MemoryReader request = m_session.Wait(VegasSession.MessageType.Data, m_id, Utilities.TimeSpanInfinite);
            request.GetByte();
            return request;
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                m_disposed = true;
                try
                {
                    m_session.Send(m_session.StartMessage(VegasSession.MessageType.CloseChannel, m_id));
                }
                catch (Exception e)
                {
                    ZalmevikException.RethrowTerminationException(e);
                }
            }
        }
    }
}
