using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Extensions for DataEntity, since you can't add methods to that class with
    /// extensions from DataDictionary
    /// </summary>
    public static class EnumerableDataExtensions
    {
        /// <summary>
        /// Create a DataEntity from a sequence of items
        /// </summary>
        /// <typeparam name="T">Type of sequence element</typeparam>
        /// <param name="items">sequence items</param>
        /// <param name="keySelector">item key selector</param>
        /// <param name="valSelector">item value selector</param>
        /// <returns>new DataEntity</returns>
        public static DataEntity ToDataEntity<T>(this IEnumerable<T> items, Func<T, string> keySelector, Func<T, object> valSelector)
        {
            var result = new DataEntity();
            // Items are applied in sequence order, so when two items map to the same key the value
            // from the later item is what the entity holds.
            foreach (var item in items)
            {
                // The key and value selectors run once per item; an exception from either stops
                // the loop and no entity is returned.
                result.Set(keySelector(item), valSelector(item));
            }
            return result;
        }

        /// <summary>
        /// Create a DataEntity from a sequence of key-value pairs
        /// </summary>
        /// <typeparam name="K">Key type</typeparam>
        /// <typeparam name="V">Value type</typeparam>
        /// <param name="items">The items</param>
        /// <returns>new DataEntity</returns>
        public static DataEntity ToDataEntity<K, V>(this IEnumerable<KeyValuePair<K, V>> items)
        {
            var result = new DataEntity();
            foreach (var item in items)
            {
                // Keys are turned into strings with ToString, so distinct keys that print the same
                // text collapse into one entry, the last one winning; a null key throws here.
                result.Set(item.Key.ToString(), item.Value);
            }
            return result;
        }

        /// <summary>
        /// Create a DataEntity from a sequence of key-value pairs
        /// </summary>
        /// <param name="items">The items</param>
        /// <returns>new DataEntity</returns>
        public static DataEntity ToDataEntity(this IEnumerable<KeyValuePair<string, object>> items)
            => items.ToDataEntity<string, object>();
    }
}
