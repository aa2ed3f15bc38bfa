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
        /// "[a, b, c]"; "<none>" for null
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> list)
        {
            if (list == null)
                return "<none>";
            return "[" + string.Join(", ", list.Select(item => item == null ? "<null>" : item.ToString())) + "]";
        }

        public static string NoneIfNullOrEmpty(this string value)
        {
            return Utilities.NoneIfNullOrEmpty(value);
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
