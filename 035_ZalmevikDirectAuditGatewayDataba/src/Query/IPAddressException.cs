using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Exception thrown when an IP address parse error occurs.
    /// </summary>
    public class IPAddressException : Exception
    {
        /// <summary>
        /// Create an instance of the IPAddressException class.
        /// </summary>
        /// <param name="message">Error message.</param>
        public IPAddressException(string message)
            : base(message)
        {
        }
    }
}
