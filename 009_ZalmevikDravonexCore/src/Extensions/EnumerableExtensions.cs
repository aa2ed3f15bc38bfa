using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Dravonex.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items for a log line: "[a, b, c]", nested collections likewise; null is "null".
        /// </summary>
        public static string DumpToString(this IEnumerable items)
        {
            if (items == null)
                return "null";
            return "[" + string.Join(", ", items.Cast<object>().Select(i => i is string || !(i is IEnumerable) ? (i == null ? "null" : i.ToString()) : DumpToString((IEnumerable)i))) + "]";
        }
    
        /// <summary>
        /// Each item as the mapper renders it, joined by the separator.
        /// </summary>
        public static string DumpToString<T>(this IEnumerable<T> items, string separator, Func<T, string> mapper)
        {
            if (items == null)
                return "null";
            return string.Join(separator, items.Select(mapper));
        }
    }
}
