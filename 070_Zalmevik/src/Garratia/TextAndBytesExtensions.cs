using System;
using System.IO;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Helpers for log text and for writing single values to bytes
    /// </summary>
    public static class TextAndBytesExtensions
    {
        public static string NoneIfNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value) ? "<none>" : value;
        }

        /// <summary>
        /// Orders logon ids by their 64-bit value
        /// </summary>
        public static int CompareTo(this Luid luid, Luid other)
        {
            return luid.ToInt64().CompareTo(other.ToInt64());
        }

        /// <summary>
        /// The bytes the action writes
        /// </summary>
        public static byte[] Serialize(this Action<SimpleBinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            {
                var writer = new SimpleBinaryWriter(stream);
                write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a value back from bytes with the given reader function
        /// </summary>
        public static T Deserialize<T>(this byte[] bytes, Func<SimpleBinaryReader, T> read)
        {
            using (var stream = new MemoryStream(bytes, false))
            {
                return read(new SimpleBinaryReader(stream));
            }
        }
    }
}
