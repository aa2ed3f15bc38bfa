using System;
using System.Text;
using System.Threading;
using Zalmevik.Garratia;
using static Zalmevik.Garratia.Utilities;
using Zalmevik.Dravonex.Helpers.Log4net;

namespace Zalmevik.Server.SSH {
    /// <summary>
    /// For data based proxy protocol such as SSH, the producer will receive vary sized data streams from the server
    /// in response to commands sent from the client or events occurring on the server.<br/> 
    /// However the protocol analyzer requires complete blocks of data, to extract out meaningful information and protocol
    /// messages.<br/>
    /// A TimedProducerConsumer receives smaller data buffers from its producer, and collates these into a larger data buffer
    /// delivered to a buffer full callback.<br/>
    /// Also provides an 'idle' timeout that causes holding buffers to be delivered to the buffer full callback if no data has 
    /// been produced in an idle time period.
    /// </summary>
    public class TimedProducerConsumer : IDisposable {
        readonly object m_mutex = new object();
        readonly TimeSpan m_idleInterval;
        Action<byte[],string> m_consume;
        readonly byte[] m_buffer;
        int m_index;
        readonly string m_identity;
        readonly StringBuilder m_stringBuffer;
        Timer m_idleTimer;
        readonly SessionLogger m_logger;
        bool m_disposed;

        /// <summary>
        ///  Construct a new instance
        /// </summary>
        /// <param name="idleInterval">Idle timeout interval</param>
        /// <param name="bufferSize">Buffer (block) size to collate to</param>
        /// <param name="consume">Buffer full callback</param>
        /// <param name="identity">Identity for debug</param>
        public TimedProducerConsumer(TimeSpan idleInterval, int bufferSize, Action<byte[],string> consume, string identity) {
            m_idleInterval = idleInterval;
            m_consume      = consume;
            // bufferSize must be greater than zero, or Produce cannot make progress.
            m_buffer       = new byte[bufferSize];
            m_index        = 0;
            m_identity     = identity;
            m_stringBuffer = new StringBuilder(bufferSize);
            // With no due time given, the timer does not fire until Produce sets one.
            m_idleTimer    = new Timer(Idle);
            m_logger       = SessionLogger.GetSessionLogger("TimedProducerConsumer", identity);
        }

        /// <summary>
        /// Move a block of data into the producer, may or may not invoke the target callback depending on
        /// if the buffer becomes full as a result.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="stringData"></param>
        public void Produce(byte[] data, string stringData) {
            lock (m_mutex) {
                ThrowIfDisposed();
                int srcBytes = data.Length;
                while (srcBytes > 0) {
                    int bytesToCopy = Math.Min(srcBytes, m_buffer.Length - m_index);
                    // The source offset is how far into data we already are. Example: block size
                    // 8, m_index 5, 10 bytes in: copy 3 from offset 0 and deliver, then copy 7
                    // from offset 3.
                    Buffer.BlockCopy(data, data.Length - srcBytes, m_buffer, m_index, bytesToCopy);
                    m_index += bytesToCopy;
                    m_stringBuffer.Append(stringData);
                    if (m_index >= m_buffer.Length) {
                        m_logger.DebugFormat("Consuming full buffer");
                        ConsumeBuffer();
                    }
                    srcBytes -= bytesToCopy;
                }
                if (m_index > 0) {
                    // The timer is one-shot with an infinite period, so each Produce that leaves a
                    // partial block pushes the idle flush back a full interval.
                    m_idleTimer.Change(m_idleInterval, TimeSpanInfinite);
                }
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Will consume contents of the buffer, and can be used to clear partial buffer at
        /// the end of a data stream
        /// </summary>
        public void Flush() {
            lock (m_mutex) {
                ThrowIfDisposed();
                ConsumeBuffer();
            }
        }

        void Idle(object state) {
            m_logger.DebugFormat("Producer is now idle");
            try {
                // This runs on a timer thread and takes the lock through Flush. After disposal
                // Flush throws, which is logged here.
                Flush();
            } catch ( Exception e ) {
                m_logger.DebugFormat("Problem flushing buffer after idle period {0}", e);
            }
        }


        /// <summary>
        /// Consume possibly partial contents of buffer
        /// ASSUMES CALLER HAS THE m_mutex!
        /// </summary>
        void ConsumeBuffer() {
            // Stopping the timer here means a full-block delivery cancels any pending idle flush
            // for that data.
            m_idleTimer.Change(TimeSpanInfinite,TimeSpanInfinite);
            if (m_index > 0) {
                var buf = new byte[m_index];
                Buffer.BlockCopy(m_buffer, 0, buf, 0, m_index);
                try {
                    // The callback runs while m_mutex is held and gets its own copy sized to the
                    // data. Its exceptions are logged and swallowed, so the buffer is still
                    // cleared.
                    m_consume(buf,m_stringBuffer.ToString());
                } catch ( Exception e ) {
                    m_logger.DebugFormat("Problem consuming data: {0}",e);
                }
                //Clear the buffer
                m_index = 0;
                m_stringBuffer.Length = 0;
            }
        }

        void ThrowIfDisposed() {
            if (m_disposed) {
                throw new ObjectDisposedException("TimedProducerConsumer");
            }
        }

        ~TimedProducerConsumer() {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing) {
            if (!m_disposed) {
                if (disposing) {
                    try {
                        // Flush must run before m_disposed is set, because Flush throws once it is
                        // set.
                        Flush();
                    }
                    catch(Exception) {
                    }
                    m_idleTimer.Dispose();
                }
                m_disposed = true;
            }
        }


    }
}
