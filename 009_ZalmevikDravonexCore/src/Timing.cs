using System;
using System.Diagnostics;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// High resolution time stamps (Stopwatch ticks) and their conversions.
    /// </summary>
    public static class Timing
    {
        private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long Now()
        {
            return Stopwatch.GetTimestamp();
        }

        public static long TicksToMs(long ticks)
        {
            return ticks * 1000 / Stopwatch.Frequency;
        }

        public static long TicksToMicros(long ticks)
        {
            return (long)(ticks * (1000000.0 / Stopwatch.Frequency));
        }

        public static long MicrosToTicks(long micros)
        {
            return (long)(micros * (Stopwatch.Frequency / 1000000.0));
        }

        public static long EpochNowMicroseconds()
        {
            return (DateTime.UtcNow - s_epoch).Ticks / (TimeSpan.TicksPerMillisecond / 1000);
        }
    }
}
