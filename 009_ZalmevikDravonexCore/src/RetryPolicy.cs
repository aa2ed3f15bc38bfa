using System;
using System.Threading;
using Zalmevik.Dravonex.Core.Interfaces;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Runs an action again when it fails with an error the detection strategy calls transient,
    /// up to RetryCount more times, waiting a fixed interval or an exponential back-off between tries.
    /// </summary>
    public class RetryPolicy
    {
        public static readonly TimeSpan DefaultRetryInterval = TimeSpan.FromSeconds(1);

        private readonly ITransientErrorDetectionStrategy m_strategy;
        private readonly Func<int, TimeSpan> m_delay;

        /// <summary>
        /// (retry number starting at 1, the exception that caused it, the wait before it).
        /// </summary>
        public event Action<int, Exception, TimeSpan> RetryOccurred;

        public RetryPolicy(ITransientErrorDetectionStrategy strategy, int retryCount)
            : this(strategy, retryCount, DefaultRetryInterval)
        {
        }

        public RetryPolicy(ITransientErrorDetectionStrategy strategy, int retryCount, TimeSpan retryInterval)
            : this(strategy, retryCount, n => retryInterval)
        {
        }

        /// <summary>
        /// Exponential back-off: minBackoff + (2^(n-1) - 1) * deltaBackoff, at most maxBackoff.
        /// </summary>
        public RetryPolicy(ITransientErrorDetectionStrategy strategy, int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff)
            : this(strategy, retryCount, n => TimeSpan.FromMilliseconds(Math.Min(maxBackoff.TotalMilliseconds, minBackoff.TotalMilliseconds + (Math.Pow(2, n - 1) - 1) * deltaBackoff.TotalMilliseconds)))
        {
        }

        private RetryPolicy(ITransientErrorDetectionStrategy strategy, int retryCount, Func<int, TimeSpan> delay)
        {
            if (retryCount < 0)
                throw new ArgumentOutOfRangeException(nameof(retryCount));
            m_strategy = strategy ?? throw new ArgumentNullException(nameof(strategy));
            RetryCount = retryCount;
            m_delay = delay;
            FastFirstRetry = true;
        }

        public int RetryCount { get; private set; }

        /// <summary>
        /// When true (the default) the first retry runs at once, without waiting.
        /// </summary>
        public bool FastFirstRetry { get; set; }

        public void ExecuteAction(Action action)
        {
            ExecuteAction<object>(() => { action(); return null; });
        }

        public TResult ExecuteAction<TResult>(Func<TResult> func)
        {
            int retry = 0;
            while (true)
            {
                try
                {
                    return func();
                }
                catch (Exception ex)
                {
                    if (retry >= RetryCount || !m_strategy.IsTransient(ex))
                        throw;
                    retry++;
                    TimeSpan delay = (retry == 1 && FastFirstRetry) ? TimeSpan.Zero : m_delay(retry);
                    RetryOccurred?.Invoke(retry, ex, delay);
                    if (delay > TimeSpan.Zero)
                        Thread.Sleep(delay);
                }
            }
        }
    }

    /// <summary>
    /// A retry policy whose transient errors are those a new T calls transient.
    /// </summary>
    public class RetryPolicy<T> : RetryPolicy where T : ITransientErrorDetectionStrategy, new()
    {
        public RetryPolicy(int retryCount) : base(new T(), retryCount)
        {
        }

        public RetryPolicy(int retryCount, TimeSpan retryInterval) : base(new T(), retryCount, retryInterval)
        {
        }

        public RetryPolicy(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff) : base(new T(), retryCount, minBackoff, maxBackoff, deltaBackoff)
        {
        }
    }
}
