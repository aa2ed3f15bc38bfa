/*
 * Reports the last cloud connection and the last ping, each as a long timestamp with a success
 * flag, plus an Exception that is serialized along with the result.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class CloudStatusResult : AuthorizedActionResult
    {
        public long LastConnectionTimestamp { get; set; }

        public bool IsConnectionSuccessful { get; set; }

        public long LastPingTimestamp { get; set; }

        public bool IsPingSuccessful { get; set; }

        public Exception Exception { get; set; }
    }
}
