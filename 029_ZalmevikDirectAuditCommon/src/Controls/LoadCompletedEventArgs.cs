using System;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Load installation event argument.
    /// </summary>
    public class LoadCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The exception reported when loading completed; listeners check it to tell failure from
        /// success.
        /// </summary>
        private Exception m_error;

        /// <summary>
        /// Initialize event argument.
        /// </summary>
        /// <param name="error">Error object</param>
        public LoadCompletedEventArgs(Exception error)
        {
            this.m_error = error;
        }

        /// <summary>
        /// Get load install error.
        /// </summary>
        public Exception Error
        {
            get { return this.m_error; }
        }
    }
}
