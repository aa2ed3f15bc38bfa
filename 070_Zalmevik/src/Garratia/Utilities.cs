using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Small helpers the products share.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Waits without a limit.
        /// </summary>
        public static readonly TimeSpan TimeSpanInfinite = TimeSpan.FromMilliseconds(Timeout.Infinite);

        /// <summary>
        /// The session id of no session.
        /// </summary>
        public const int InvalidSessionId = -1;

        /// <summary>
        /// "&lt;none&gt;" for null, an empty string or an empty collection; the value itself
        /// otherwise. For trace lines.
        /// </summary>
        public static object NoneIfNullOrEmpty(object value)
        {
            if (value == null || (value is string && ((string)value).Length == 0) ||
                (value is ICollection && ((ICollection)value).Count == 0))
            {
                return "<none>";
            }
            return value;
        }

        /// <summary>
        /// "&lt;none&gt;" for a null or empty string; the string itself otherwise.
        /// </summary>
        public static string NoneIfNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? "<none>" : value;
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// With the lock on mutex held by the caller, waits until condition is true; the code
        /// that changes the state pulses mutex. Returns true when the timeout passed first.
        /// </summary>
        public static bool WaitForCondition(object mutex, Func<bool> condition, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (timeout == TimeSpanInfinite)
                {
                    Monitor.Wait(mutex);
                    continue;
                }
                TimeSpan left = timeout - watch.Elapsed;
                if (left <= TimeSpan.Zero || (!Monitor.Wait(mutex, left) && !condition()))
                {
                    return true;
                }
            }
            return false;
        }

        public static byte[] CloneByteArray(byte[] bytes)
        {
            return bytes == null ? null : (byte[])bytes.Clone();
        }

        /// <summary>
        /// True when both lists are null, or hold equal items in the same order.
        /// </summary>
        public static bool IsListMatch<T>(IList<T> a, IList<T> b)
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            if (a.Count != b.Count)
            {
                return false;
            }
            for (int i = 0; i < a.Count; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Extension methods the products share.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The assembly's version, "major.minor.build.revision"
        /// </summary>
        public static string GetAssemblyVersion(this System.Reflection.Assembly assembly)
        {
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// "(a, b, c)" for trace lines; "&lt;null&gt;" for null.
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> list)
        {
            return list == null ? "<null>" : "(" + string.Join(", ", System.Linq.Enumerable.Select(list, x => x == null ? "<null>" : x.ToString())) + ")";
        }

        /// <summary>
        /// As ListToString, each item written by <paramref name="format"/>.
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> list, Func<T, string> format)
        {
            return list == null ? "<null>" : ListToString(System.Linq.Enumerable.Select(list, x => x == null ? "<null>" : format(x)));
        }

        /// <summary>
        /// As ListToString, with at most maxItems items and "..." after them.
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> list, int maxItems)
        {
            if (list == null)
            {
                return "<null>";
            }
            List<T> items = new List<T>(list);
            string text = ListToString(items.GetRange(0, Math.Min(maxItems, items.Count)));
            return items.Count > maxItems ? text.Insert(text.Length - 1, ", ...") : text;
        }

        /// <summary>
        /// A new list holding a clone of each item.
        /// </summary>
        public static List<T> Clone<T>(this List<T> list) where T : ICloneable
        {
            return list.ConvertAll(item => item == null ? item : (T)item.Clone());
        }

        public static void Write(this SimpleBinaryWriter writer, Luid luid)
        {
            writer.Write(luid.LowPart);
            writer.Write(luid.HighPart);
        }

        public static Luid ReadLuid(this SimpleBinaryReader reader)
        {
            uint low = reader.ReadUInt32();
            int high = reader.ReadInt32();
            return new Luid(low, high);
        }

        /// <summary>
        /// Keeps the exception's stack trace when it is thrown again from another place.
        /// </summary>
        public static Exception PreserveStackTrace(this Exception exception)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception);
            typeof(Exception).GetMethod("InternalPreserveStackTrace", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.Invoke(exception, null);
            return exception;
        }
    }

    /// <summary>
    /// A locally unique identifier (LUID), such as a logon session id.
    /// </summary>
    [Serializable]
    public struct Luid : IEquatable<Luid>
    {
        public static readonly Luid Empty = new Luid(0, 0);

        public Luid(uint lowPart, int highPart)
        {
            LowPart = lowPart;
            HighPart = highPart;
        }

        public uint LowPart { get; private set; }
        public int HighPart { get; private set; }

        public long ToInt64()
        {
            return ((long)HighPart << 32) | LowPart;
        }

        public bool Equals(Luid other)
        {
            return LowPart == other.LowPart && HighPart == other.HighPart;
        }

        public override bool Equals(object obj)
        {
            return obj is Luid && Equals((Luid)obj);
        }

        public override int GetHashCode()
        {
            return ToInt64().GetHashCode();
        }

        public static bool operator ==(Luid a, Luid b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Luid a, Luid b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return SafeFormat.Format("0x{0:X8}:{1:X8}", HighPart, LowPart);
        }
    }
}
