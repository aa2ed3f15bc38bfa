using System;
using System.Threading;

namespace InstallerBootstrapperUI
{
    /// <summary>
    /// Asynchronous result for beginning detect, plan, or apply of the bundle.
    /// </summary>
    internal class BootstrapperAsyncResult : IAsyncResult
    {
        /// <summary>
        /// Completion lives entirely in this event. This class only reads it and never sets or
        /// resets it, so whoever supplies it must set it when the work finishes.
        /// </summary>
        private readonly ManualResetEvent m_manualResetEvent;

        /// <summary>
        /// Constructor for async result.
        /// </summary>
        /// <param name="manualResetEvent">Event object.</param>
        public BootstrapperAsyncResult(ManualResetEvent manualResetEvent)
        {
            m_manualResetEvent = manualResetEvent;
            // This is never changed after construction, so callers must wait on AsyncWaitHandle or
            // poll IsCompleted rather than assume the work is done on return.
            CompletedSynchronously = false;
            // No caller state is carried, so AsyncState stays null for the life of the object.
            AsyncState = null;
        }

        /// <summary>
        /// Gets whether the operation completed synchronously.
        /// </summary>
        /// <returns>Always returns false, since the operation is always asynchronous.</returns>
        public bool CompletedSynchronously { get; private set; }

        /// <summary>
        /// Gets whether the operation has completed.
        /// </summary>
        public bool IsCompleted { get { return m_manualResetEvent.WaitOne(0); } }

        /// <summary>
        /// Gets the wait handle for the asynchronous result.
        /// </summary>
        public WaitHandle AsyncWaitHandle { get { return m_manualResetEvent; } }

        /// <summary>
        /// Gets the optional custom state object.
        /// </summary>
        /// <returns>Optional custom state object for the asynchronous result.</returns>
        public Object AsyncState { get; private set; }
    }
}
