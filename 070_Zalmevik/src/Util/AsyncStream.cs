using System;
using System.IO;
using System.Threading;

namespace Zalmevik.Util
{
    /// <summary>
    /// A pipe between two threads: one thread writes what arrives from the network, another
    /// reads it. Read waits until data arrives, the end is set, or the timeout passes
    /// (TimeoutException). Length is the count of bytes written and not yet read.
    /// </summary>
    public class AsyncStream : Stream
    {
        private readonly object m_lock = new object();
        private readonly MemoryStream m_pending = new MemoryStream();
        private int m_timeout;
        private int m_readOffset;
        private bool m_eof;

        public AsyncStream()
            : this(Timeout.Infinite)
        {
        }

        public AsyncStream(int timeout)
        {
            m_timeout = timeout;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanTimeout { get { return true; } }

        /// <summary>
        /// How long Read waits for data, in milliseconds (Timeout.Infinite: no limit).
        /// </summary>
        public override int ReadTimeout
        {
            get { return m_timeout; }
            set { m_timeout = value; }
        }

        public override long Length
        {
            get
            {
                lock (m_lock)
                {
                    return m_pending.Length - m_readOffset;
                }
            }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// No more data will be written: readers get 0 once the pending bytes are read.
        /// </summary>
        public void SetEof()
        {
            lock (m_lock)
            {
                m_eof = true;
                Monitor.PulseAll(m_lock);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (m_lock)
            {
                m_pending.Write(buffer, offset, count);
                Monitor.PulseAll(m_lock);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (m_lock)
            {
                while (m_pending.Length == m_readOffset && !m_eof)
                {
                    if (!Monitor.Wait(m_lock, m_timeout))
                    {
                        throw new TimeoutException("No data arrived in time");
                    }
                }
                int available = (int)m_pending.Length - m_readOffset;
                int read = Math.Min(available, count);
                Buffer.BlockCopy(m_pending.GetBuffer(), m_readOffset, buffer, offset, read);
                m_readOffset += read;
                if (m_readOffset == m_pending.Length)
                {
                    m_pending.SetLength(0);
                    m_readOffset = 0;
                }
                return read;
            }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            SetEof();
            base.Dispose(disposing);
        }
    }
}
