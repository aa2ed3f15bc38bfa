using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace Zalmevik.Dravonex.Core.Extensions
{
    /// <summary>
    /// Extension methods shared by the Dravonex parts.
    /// </summary>
    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendFormat(format, args).AppendLine();
        }
    }

    public static class ConcurrentDictionaryExtensions
    {
        /// <summary>
        /// Sets the value under the key whether or not the key is present.
        /// </summary>
        public static TValue AddOrUpdate<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            return dictionary.AddOrUpdate(key, value, (k, old) => value);
        }
    }

    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value under the key, or <paramref name="defaultValue"/> when the key is absent.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }

    public static class ByteExtensions
    {
        /// <summary>
        /// True when both arrays hold the same bytes.
        /// </summary>
        public static bool MemoryEqual(this byte[] b1, byte[] b2)
        {
            if (ReferenceEquals(b1, b2))
                return true;
            if (b1 == null || b2 == null || b1.Length != b2.Length)
                return false;
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                    return false;
            }
            return true;
        }
    }
}
