//
// EnumerableDebugger exposes Dump function, which can be inserted into a
// chain of value-producing operations. This will write out values as they
// are pulled through the system. This is valuable function to add to blocks
// attempting to diagnose/debug chains of predicate logic.
//
// Usage:
// var results = from src in inputData
//               where src.Invalid ...
//               select src.Id;
//
// Becomes
//
// var results = from src in inputData.Dump(msg => _logger.Debug(msg))
//               where src.Invalid ...
//               select src.Id;
//

using System;
using System.Collections.Generic;

namespace Zalmevik.Dravonex.Core.Diagnostics
{
    /// <summary>
    /// Provides simple functionality for debugging LINQ operations.
    /// </summary>
    public static class EnumerableDebugger
    {
        /// <summary>
        /// Writes out value as it is pulled through the pipeline.
        /// </summary>
        /// <typeparam name="T">Wrapped object type.</typeparam>
        /// <param name="input">Input object sequence.</param>
        /// <param name="write">Callback to action on each item.</param>
        public static IEnumerable<T> Dump<T>(this IEnumerable<T> input, Action<T> write)
        {
            // Lazy: nothing is written until the sequence is enumerated, and each new enumeration
            // writes every item again.
            foreach (T src in input)
            {
                // write runs before the item goes downstream, so items later filtered out are
                // still logged; an exception from write ends the enumeration.
                write(src);
                yield return src;
            }
        }
    }
}
