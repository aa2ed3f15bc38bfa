using System;

namespace Zalmevik.Dravonex.Core.Utilities
{
    /// <summary>
    ///  class with various trace utility methods
    /// </summary>
    public static class Trace
    {
        /// <summary>
        /// Inserts a time stamp with millisecond precision before the first "]]" of a trace message
        /// </summary>
        /// <param name="str">trace message; returned unchanged if it holds no "]]"</param>
        /// <param name="marker">short string describing the event of taking timestamp</param>
        public static string AddTimestamp(string str, string marker)
        {
            // Ordinal search matches the bytes of "]]" exactly, independent of current culture; a
            // null message throws here.
            int ndx = str.IndexOf("]]", StringComparison.Ordinal);
            if (ndx < 0)
            {
                return str;
            }
            // Local time, not UTC. Example: "[[abc]] x" with marker "m" gives "[[abc,m:2024-01-02
            // 03:04:05.678]] x".
            return string.Format("{0},{1}:{2:yyyy-MM-dd HH:mm:ss.fff}{3}", str.Substring(0, ndx), marker, DateTime.Now, str.Substring(ndx));
        }


    }

}
