using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// ProxyOperationContext's parallel helpers in extension form, as the AD searches call them.
    /// </summary>
    public static class ProxyOperationContextExtensions
    {
        public static void ParallelForEach<T>(this IEnumerable<T> enumerable, int maxDegreeOfParallelism, CancellationToken cancelToken, Action<T> action)
        {
            ProxyOperationContext.ParallelForEach(enumerable, maxDegreeOfParallelism, cancelToken, action);
        }

        public static IEnumerable<TOutput> ParallelSelect<TInput, TOutput>(this IEnumerable<TInput> enumerable, int maxDegreeOfParallelism, CancellationToken cancelToken, Func<TInput, IEnumerable<TOutput>> selector)
        {
            return ProxyOperationContext.ParallelSelect(enumerable, maxDegreeOfParallelism, cancelToken, selector);
        }

        public static void ParallelForEach<T>(this IEnumerable<T> enumerable, ParallelOptions options, Action<T> action)
        {
            Parallel.ForEach(enumerable, options, action);
        }
    }
}
