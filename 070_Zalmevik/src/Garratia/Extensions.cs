using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Helpers for log text and for values the serializer does not know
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
        /// "[a, b, c]"; "<none>" for null
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> list)
        {
            if (list == null)
                return "<none>";
            return "[" + string.Join(", ", list.Select(item => item == null ? "<null>" : item.ToString())) + "]";
        }

        /// <summary>
        /// As ListToString, showing at most maxItems items and then "..."
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> list, int maxItems)
        {
            if (list == null)
                return "<none>";
            var items = list.Take(maxItems + 1).Select(item => item == null ? "<null>" : item.ToString()).ToList();
            if (items.Count > maxItems)
                items[maxItems] = "...";
            return "[" + string.Join(", ", items) + "]";
        }

        /// <summary>
        /// A copy of the list with each item cloned
        /// </summary>
        public static List<T> Clone<T>(this List<T> list) where T : System.ICloneable
        {
            return list == null ? null : list.Select(item => item == null ? item : (T)item.Clone()).ToList();
        }

        public static string NoneIfNullOrEmpty(this string value)
        {
            return Utilities.NoneIfNullOrEmpty(value);
        }

        /// <summary>
        /// The bytes the action writes
        /// </summary>
        public static byte[] Serialize(this System.Action<SimpleBinaryWriter> write)
        {
            using (var stream = new System.IO.MemoryStream())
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
        public static T Deserialize<T>(this byte[] bytes, System.Func<SimpleBinaryReader, T> read)
        {
            using (var stream = new System.IO.MemoryStream(bytes, false))
            {
                return read(new SimpleBinaryReader(stream));
            }
        }

        public static void Write(this SimpleBinaryWriter writer, Luid value)
        {
            writer.Write(value.ToInt64());
        }

        public static Luid ReadLuid(this SimpleBinaryReader reader)
        {
            return new Luid(reader.ReadInt64());
        }
    }
}
