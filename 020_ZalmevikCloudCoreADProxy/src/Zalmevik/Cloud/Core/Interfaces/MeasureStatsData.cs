/*
 * Latency payload: both stamps default to construction time in UTC; transit is Stamped minus
 * Created, e.g. 50,000 ticks is 5 ms.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public class MeasureStatsData
    {
        public byte[] EchoBytes = null;
        public DateTime Created = DateTime.UtcNow;
        public DateTime Stamped = DateTime.UtcNow;
        public long CreateToProxyTransitTicks { get { return Stamped.Ticks - Created.Ticks; } }
        public double CreateToProxyTransitMs { get { return TimeSpan.FromTicks(CreateToProxyTransitTicks).TotalMilliseconds; } }
    }
}
