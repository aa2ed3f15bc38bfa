using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zalmevik.Garratia
{
    public static class Utilities
    {
        /// <summary>
        /// Waits without a limit.
        /// </summary>
        public static readonly TimeSpan TimeSpanInfinite = TimeSpan.FromMilliseconds(Timeout.Infinite);

        /// <summary>
        /// Session id of a session that does not exist
        /// </summary>
        public const int InvalidSessionId = -1;

        public static string NoneIfNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? "<none>" : value;
        }

        public static bool IsNullOrEmpty<T>(ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static byte[] CloneByteArray(byte[] bytes)
        {
            return bytes == null ? null : (byte[])bytes.Clone();
        }

        /// <summary>
        /// Same items in any order; two nulls match, null and empty do not
        /// </summary>
        public static bool IsListMatch<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null)
                return first == null && second == null;
            var a = first.ToList();
            var b = second.ToList();
            return a.Count == b.Count && !a.Except(b).Any() && !b.Except(a).Any();
        }

        /// <summary>
        /// Waits, holding the monitor of lockObject, until condition holds (re-checked on every
        /// Monitor.Pulse of lockObject); true when the timeout passed first
        /// </summary>
        public static bool WaitForCondition(object lockObject, Func<bool> condition, TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            while (!condition())
            {
                TimeSpan left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return true;
                Monitor.Wait(lockObject, left);
            }
            return false;
        }
    }
}
