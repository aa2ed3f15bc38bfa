using System;
using System.IO;
using Zalmevik.Garratia.Vegas.Client;

namespace Zalmevik.Garratia.Vegas.Common
{
    /// <summary>
    /// A channel whose messages go through a spool queue: sent at once while the broker is
    /// bound and the queue is empty, spooled to disk otherwise and sent later by the despooler.
    /// </summary>
    public class AsyncChannel : IClientChannel, IDisposable
    {
        private readonly SpoolQueue m_queue;

        public AsyncChannel(Broker broker, string spoolDirectoryPath, Guid moduleGuid, Guid sessionGuid, byte[] arguments, TimeSpan replyTimeout)
        {
            string path = Path.Combine(spoolDirectoryPath, sessionGuid.ToString() + DBQ_Manager.FILE_EXTENSION);
            m_queue = new SpoolQueue(path, broker, moduleGuid, sessionGuid, arguments, replyTimeout);
        }

        public MemoryWriter StartPacket(bool reply)
        {
            return new MemoryWriter(true);
        }

        public void Write(MemoryWriter memoryWriter)
        {
            m_queue.Write(memoryWriter);
        }

        /// <summary>
        /// No more messages; the spooled ones are still sent, then the spool file goes.
        /// </summary>
        public void Close()
        {
            m_queue.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
