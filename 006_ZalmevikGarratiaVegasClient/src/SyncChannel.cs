using Zalmevik.Garratia.Vegas.Common;
using System;

namespace Zalmevik.Garratia.Vegas.Client
{
    /// <summary>
    /// Helper wrapper around a channel to the server which allows writing
    /// instead of performing any other request/reply.  Instantiations of
    /// these are done by the IBroker.
    /// </summary>
    public class SyncChannel : IClientChannel, IDisposable
    {
        /// <summary>
        /// The protocol channel to exchange packets over.
        /// </summary>
        private Common.Channel m_channel;

        /// <summary>
        /// Object reference to broker for this requestor, thus obtaining 
        /// access to additional broker helper methods.
        /// </summary>
        private Broker m_broker;

        /// <summary>
        /// Set to true when the object is disposed.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Initialize sync channel class.
        /// </summary>
        /// <param name="broker"></param>
        /// <param name="channel"></param>
        internal SyncChannel(Broker broker, Common.Channel channel)
        {
            // The wrapper takes over the channel and disposes it when it is itself disposed.
            m_channel = channel;
            m_broker = broker;
        }

        #region IRequestor methods

        /// <summary>
        /// Begin a packet without sending it.
        /// </summary>
        /// <param name="reply">true if the server should reply</param>
        /// <returns></returns>
        public MemoryWriter StartPacket(bool reply)
        {
            // Every operation fails with ObjectDisposedException after Close or Dispose.
            // SpoolQueue nulls its reference after disposing so it never reuses one.
            ThrowIfDisposed();

            // Reply asks the server to answer. A value of 0 means no flags.
            return m_channel.StartPacket(
                reply ? Common.PacketFlags.Reply : 0);
        }

        /// <summary>
        /// Send a packet.
        /// </summary>
        /// <param name="memoryWriter">MemoryWriter holding packet</param>
        public void Write(MemoryWriter memoryWriter)
        {
            ThrowIfDisposed();

            m_channel.SendPacket(memoryWriter);
        }

        /// <summary>
        /// Send a request and receive a reply.
        /// </summary>
        /// <param name="mr">MemoryWriter to be sent</param>
        /// <returns>Incoming MemoryReader</returns>
        public MemoryReader Exchange(MemoryWriter mr)
        {
            // This overload waits for the reply with no time limit.
            return this.Exchange(mr, Utilities.TimeSpanInfinite);
        }

        /// <summary>
        /// Send a request, and receive a reply, with the provided timeout
        /// for receiving the reply.
        /// </summary>
        /// <param name="mr">MemoryWriter to be sent.</param>
        /// <param name="replyTimeout">The reply timeout.</param>
        public MemoryReader Exchange(MemoryWriter mr, TimeSpan replyTimeout)
        {
            ThrowIfDisposed();

            return m_channel.Exchange(mr, replyTimeout);
        }

        /// <summary>
        /// Receive a packet.
        /// </summary>
        /// <returns></returns>
        public MemoryReader Read()
        {
            ThrowIfDisposed();

            return m_channel.ReceiveRequest();
        }

        /// <summary>
        /// Close the sync channel.
        /// </summary>
        public void Close()
        {
            Log.Trace("Closing sync channel");
            // Close and Dispose are equivalent, and a second call is a no-op.
            Dispose();
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Public disposal method, invoked by the owner.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The channel has already been released, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws if the object has been disposed.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Object has been
        /// disposed."</exception>
        private void ThrowIfDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("SyncChannel");
            }
        }

        /// <summary>
        /// Actual implementation of Dispose(), can be invoked from destructor
        /// or from public Dispose().
        /// </summary>
        /// <param name="disposing">
        /// True if invoked by user, false if from destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // The owned channel is touched only on an explicit dispose. From the finalizer it
                // may already have been finalized.
                if (disposing)
                {
                    // Dispose the channel
                    m_channel.Dispose();
                    m_channel = null;
                }
                m_disposed = true;
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~SyncChannel()
        {
            // Only marks the object disposed. The channel is left to its own finalization.
            Dispose(false);
        }

        #endregion
    }
}
