using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Log formatting of values that may be missing: a null shows as &lt;none&gt;, a list as its
    /// items in brackets.
    /// </summary>
    public static class FormatUtils
    {
        public const string None = "<none>";

        public static string NoneIfNull(this string value)
        {
            return value ?? None;
        }

        public static string NoneIfNull(object value)
        {
            return value == null ? None : value.ToString();
        }

        public static string NoneIfNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value) ? None : value;
        }

        public static string ListToString<T>(IEnumerable<T> list)
        {
            if (list == null)
                return None;
            return "[" + string.Join(", ", list.Select(i => i == null ? "null" : i.ToString())) + "]";
        }
    }
}
