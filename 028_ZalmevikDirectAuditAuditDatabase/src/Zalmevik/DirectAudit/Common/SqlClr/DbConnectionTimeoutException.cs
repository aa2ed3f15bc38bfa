using System;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// Exception that is thrown whenever a connection to the Database cannot be opened due to a timeout.
    /// </summary>
    public class DbConnectionTimeoutException : ApplicationException
    {
        /// <summary>
        /// Creates an instance of DbConnectionTimeoutException with a default message.
        /// </summary>
        public DbConnectionTimeoutException()
        {
        }

        /// <summary>
        /// Creates an instance of DbConnectionTimeoutException with a custom message.
        /// </summary>
        /// <param name="message">the custom message</param>
        public DbConnectionTimeoutException(
            string message)
            :
            base(message)
        {
        }

        /// <summary>
        /// Creates an instance of DbConnectionTimeoutException with an custom message.
        /// </summary>
        /// <param name="message">the custom message</param>
        /// <param name="inner">The inner Exception</param>
        public DbConnectionTimeoutException(
            string message, Exception inner)
            :
            base(message, inner)
        {
        }
    }
}
