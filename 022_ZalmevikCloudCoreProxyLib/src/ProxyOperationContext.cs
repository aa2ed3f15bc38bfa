using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalmevik.Dravonex.Core;
using log4net;
using ThreadContext = Zalmevik.Dravonex.Core.ThreadContext;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Context object mainly used for managing timeouts, cancellation.
    /// Each threadpool thread first needs to access the thread-specific context and
    /// install its own thread-specific sub-context for DoWork().
    /// </summary>
    public class ProxyOperationContext
    {
        /// <summary>
        /// Returns a context object for the current thread.
        /// </summary>
        public static ProxyOperationContext Current
        {
            get
            {
                // Each thread gets its own context, created on first access with no cancellation
                // and no expiry.
                return ThreadContext.Value(CURRENT_KEY, () => new ProxyOperationContext());
            }
        }

        public static bool RunOnSingleThread(int maxDegreeOfParallelism)
        {
            // Both 0 and 1 mean sequential work on the calling thread.
            return maxDegreeOfParallelism == 0 || maxDegreeOfParallelism == 1; // running on single thread
        }

        /// <summary>
        /// Run an action on its own thread
        /// </summary>
        /// <param name="action">Action to run</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns>The task</returns>
        public static Task StartTask(Action action, CancellationToken cancelToken)
        {
            // combine the current CancellationToken with the passed in cancellation token, so that it is cancelled
            // only when the original ProxyOperationContext is cancelled, or the new task is cancelled
            ProxyOperationContext currentContext = ProxyOperationContext.Current;
            // The linked source is never disposed, so it stays registered with both parent tokens
            // for as long as they live.
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(currentContext.CancellationToken, cancelToken);
            // The new task runs with a copy of the caller's context, so its code sees the caller's
            // expiry time and the linked token.
            return Threading.StartTask(() => currentContext.Run(action, cts.Token), TaskCreationOptions.None, cts.Token);

        }

        /// <summary>
        /// Simple wrapper of Parallel.ForEach() that allows DoWork to call methods that
        /// need a  ProxyOperationContext.
        /// </summary>
        /// <typeparam name="T">Datum type</typeparam>
        /// <param name="enumerable">Collection of data</param>
        /// <param name="action">Function that executes for each datum.</param>
        public static void ParallelForEach<T>(IEnumerable<T> enumerable, Action<T> action)
        {
            // Uses the "degreeOfParallelism" setting, which defaults to 4.
            ParallelForEach<T>(enumerable, Settings.GetInt("degreeOfParallelism", 4), CancellationToken.None, action);
        }

        /// <summary>
        /// Simple wrapper of Parallel.ForEach() that allows DoWork to call methods that
        /// need a  ProxyOperationContext.
        /// </summary>
        /// <typeparam name="T">Datum type</typeparam>
        /// <param name="enumerable">Collection of data</param>
        /// <param name="maxDegreeOfParallelism">Maximum degree of parallelism</param>
        /// <param name="action">Function that executes for each datum.</param>
        public static void ParallelForEach<T>(IEnumerable<T> enumerable, int maxDegreeOfParallelism, Action<T> action)
        {
            ParallelForEach<T>(enumerable, maxDegreeOfParallelism, CancellationToken.None, action);
        }

        /// <summary>
        /// Simple ForEach() that allows DoWork to call methods that need a ProxyOperationContext.
        /// </summary>
        /// <typeparam name="T">Datum type</typeparam>
        /// <param name="enumerable">Collection of data</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="action">Function that executes for each datum.</param>
        public static void ForEach<T>(IEnumerable<T> enumerable, CancellationToken cancelToken, Action<T> action)
        {
            ProxyOperationContext currentContext = ProxyOperationContext.Current;
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(currentContext.CancellationToken, cancelToken);

            // Cancellation is checked only between items; a running action is not interrupted.
            foreach (var value in enumerable)
            {
                cts.Token.ThrowIfCancellationRequested();
                action(value);
            }
        }

        /// <summary>
        /// Simple wrapper of Parallel.ForEach() that allows DoWork to call methods that
        /// need a ProxyOperationContext.
        /// </summary>
        /// <typeparam name="T">Datum type</typeparam>
        /// <param name="enumerable">Collection of data</param>
        /// <param name="maxDegreeOfParallelism">Maximum degree of parallelism</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="action">Function that executes for each datum.</param>
        public static void ParallelForEach<T>(IEnumerable<T> enumerable, int maxDegreeOfParallelism, CancellationToken cancelToken, Action<T> action)
        {
            ProxyOperationContext currentContext = ProxyOperationContext.Current;
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(currentContext.CancellationToken, cancelToken);

            if (ProxyOperationContext.RunOnSingleThread(maxDegreeOfParallelism))  // running on single thread
            {
                foreach (var i in enumerable)
                {
                    cts.Token.ThrowIfCancellationRequested();
                    action(i);
                }
            }
            else
            {
                // Note that the 'ParallelOptions' that is passed in is captured only once, when the *first*
                // iteration is run.  This is why the cancellationToken is added to the global context below.
                // If you need fine-grained cancellation of individual loops, you will need to implement it
                // yourself.
                ParallelOptions options = new ParallelOptions()
                {
                    CancellationToken = cts.Token,
                    MaxDegreeOfParallelism = maxDegreeOfParallelism
                };

                // Each worker thread installs a copy of the caller's context for the duration of
                // its item, then restores its own.
                enumerable.ParallelForEach(options, value =>
                {
                    currentContext.Run(() => action(value), cts.Token);
                });
            }
        }

        /// <summary>
        /// Executes a "select" operation in parallel, invoking selector using the ProxyOperationContext's "CancellationToken" as the cancellation token, and "Settings.DefaultDegreeOfParallelism" as
        /// the maximum degree of parallelism.
        /// </summary>
        /// <typeparam name="TInput">Input datum type</typeparam>
        /// <typeparam name="TOutput">Output datum type</typeparam>
        /// <param name="enumerable">Collection of data</param>
        /// <param name="selector">Function that is invoked for each datum.</param>
        /// <returns>An enumerable of all the outputs, as produced by the selector.  Note that the ordering of the output is NOT the same as the order of the input.</returns>
        public static IEnumerable<TOutput> ParallelSelect<TInput, TOutput>(IEnumerable<TInput> enumerable, Func<TInput, IEnumerable<TOutput>> selector)
        {
            return ParallelSelect(enumerable, Settings.GetInt("degreeOfParallelism", 4), CancellationToken.None, selector);
        }

        /// <summary>
        /// Executes a "select" operation in parallel, invoking selector using the ProxyOperationContext's "CancellationToken" as the cancellation token.
        /// </summary>
        /// <typeparam name="TInput">Input datum type</typeparam>
        /// <typeparam name="TOutput">Output datum type</typeparam>
        /// <param name="enumerable">Collection of data</param>
        /// <param name="maxDegreeOfParallelism">Maximum degree of parallelism</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="selector">Function that is invoked for each datum.</param>
        /// <returns>An enumerable of all the outputs, as produced by the selector.  Note that the ordering of the output is NOT the same as the order of the input.</returns>
        public static IEnumerable<TOutput> ParallelSelect<TInput, TOutput>(IEnumerable<TInput> enumerable, int maxDegreeOfParallelism, CancellationToken cancelToken, Func<TInput, IEnumerable<TOutput>> selector)
        {
            ProxyOperationContext currentContext = ProxyOperationContext.Current;
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(currentContext.CancellationToken, cancelToken);

            IEnumerable<TOutput> aggregateOutput;
            if (ProxyOperationContext.RunOnSingleThread(maxDegreeOfParallelism))  // running on single thread
            {
                // On a single thread the selector runs lazily as the results are enumerated, with
                // the caller's own context.
                aggregateOutput = enumerable.SelectMany(selector);
            }
            else
            {
                // NotBuffered hands each result over as soon as it is produced instead of waiting
                // for a batch.
                aggregateOutput = enumerable
                    .AsParallel()
                    .WithMergeOptions(ParallelMergeOptions.NotBuffered) // no large buffer - just process directly
                    .WithDegreeOfParallelism(maxDegreeOfParallelism)
                    .WithCancellation(cts.Token)
                    .SelectMany(value =>
                    {
                        IEnumerable<TOutput> outputs = null;
                        // The selector runs under the caller's context, and its result is
                        // enumerated there too before being returned.
                        currentContext.Run(() => { outputs = selector(value).ToList(); }, cts.Token);
                        return outputs;
                    });
            }

            // The method is an iterator, so none of this runs until the caller enumerates it, and
            // cancellation is checked before each yielded item.
            foreach (TOutput aggregate in aggregateOutput)
            {
                cts.Token.ThrowIfCancellationRequested();
                yield return aggregate;
            }
        }

        #region internal methods

        /// <summary>
        /// Initialize a proxy context with default settings
        /// </summary>
        public ProxyOperationContext()
        {
            this.CancellationToken = CancellationToken.None;
            this.ExpiryTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Installs a temporary context on this thread that shares this one's expiry and uses the
        /// given token, and always restores the previous context, even when the action throws.
        /// </summary>
        private void Run(Action action, CancellationToken cancelToken)
        {
            ProxyOperationContext previousContext = ProxyOperationContext.Current;

            ProxyOperationContext tempContext = new ProxyOperationContext();
            tempContext.CancellationToken = cancelToken;
            tempContext.ExpiryTime = ExpiryTime;
            tempContext.AllowedTimeToRun = AllowedTimeToRun;
            ThreadContext.Set(CURRENT_KEY, tempContext);

            try
            {
                action();
            }
            finally
            {
                ThreadContext.Set(CURRENT_KEY, previousContext);
            }
        }

        /// <summary>
        /// Sets the expiry time of each operation to a given number of seconds after the current time
        /// </summary>
        /// <param name="timeoutSeconds">Timeout in seconds, or 0 for infinite timeout.</param>
        public void SetExpiryTimeout(int timeoutSeconds)
        {
            // Zero or a negative value means no timeout: an uncancelled token and a MaxValue
            // expiry. For example, 30 gives a token that cancels itself after 30 s and an expiry
            // of now plus 30 s.
            if (timeoutSeconds > 0)
            {
                TimeSpan timeout = TimeSpan.FromSeconds(timeoutSeconds);
                // This source is not disposed; its timer fires once after the timeout.
                CancellationTokenSource cts = new CancellationTokenSource(timeout);
                this.CancellationToken = cts.Token;
                this.ExpiryTime = DateTime.UtcNow + timeout;
            }
            else
            {
                this.CancellationToken = CancellationToken.None;
                this.ExpiryTime = DateTime.MaxValue;
            }
        }

        #endregion

        #region internal fields

        /// <summary>
        /// CancellationToken that indicates operations should be cancelled.
        /// </summary>
        public CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// Absolute time after which the operation should terminate.
        /// </summary>
        private DateTime m_expiryTime;
        public DateTime ExpiryTime
        {
            get => m_expiryTime;
            private set
            {
                m_expiryTime = value;
                // Snapshots the full budget when the expiry is set; RemainingTimeToRun then
                // shrinks against it.
                AllowedTimeToRun = RemainingTimeToRun;
            }
        }
        public TimeSpan AllowedTimeToRun { get; private set; }
        public TimeSpan RemainingTimeToRun => ExpiryTime - DateTime.UtcNow;

        /// <summary>
        /// Returns the time elapsed since the ExpiryTime was set, as a percentage of AllowedTimeToRun.
        /// </summary>
        public static int PercentageTimeRan()
        {
            double remainingTimeToRun = Current.RemainingTimeToRun.TotalSeconds;
            double allowedTimeToRun = Current.AllowedTimeToRun.TotalSeconds;
            // Example: 60 s allowed and 15 s left gives (60-15)/60*100 = 75. When no timeout is
            // set, both values come from DateTime.MaxValue, so the result is about 0 and no
            // threshold is passed.
            return (int)(((allowedTimeToRun - remainingTimeToRun) / allowedTimeToRun) * 100);
        }
        /// <summary>
        /// True only when the elapsed share is strictly greater than the threshold; the warning is
        /// logged only then.
        /// </summary>
        public static bool TimeThresholdPassed(int percentageTimeThreshold)
        {
            int percentageTimeRan = PercentageTimeRan();
            if (percentageTimeRan > percentageTimeThreshold)
            {
                s_logger.WarnFormat("TimeThresholdPassed: AllowedTimeToRun={0}, RemainingTimeToRun={1}, percentageTimeRan={2}, percentageTimeThreshold={3}",
                    Current.AllowedTimeToRun.TotalSeconds, Current.RemainingTimeToRun.TotalSeconds, percentageTimeRan, percentageTimeThreshold);
                return true;
            }
            return false;
        }

        private const string CURRENT_KEY = "zalmevik:thread";
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(ProxyOperationContext).Name);

        #endregion
    }
}
