using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Serializable so the result can cross process or remoting boundaries; the Exception property
    /// must be serializable too.
    /// </summary>
    [Serializable]
    public class CloudStatusResult : AuthorizedActionResult
    {
        /// <summary>
        ///     Timestamp of last connection attempt
        /// </summary>
        public long LastConnectionTimestamp { get; set; }

        /// <summary>
        ///     Success state of last connection attempt
        /// </summary>
        public bool IsConnectionSuccessful { get; set; }

        /// <summary>
        ///     Timestamp of last ping attempt
        /// </summary>
        public long LastPingTimestamp { get; set; }

        /// <summary>
        ///     Success state of last ping attempt
        /// </summary>
        public bool IsPingSuccessful { get; set; }

        /// <summary>
        ///     Last reported exception
        /// </summary>
        public Exception Exception { get; set; }
    }
}
