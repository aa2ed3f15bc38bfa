using System;
using System.Threading;
using Zalmevik.Dravonex.Core.Interfaces;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Runs an action again while it throws an exception the strategy calls transient, up to
    /// retryCount more times, waiting retryInterval between tries (the first retry at once when
    /// FastFirstRetry). A non-transient exception, or the last one, goes to the caller.
    /// </summary>
    public class RetryPolicy<T> where T : ITransientErrorDetectionStrategy, new()
    {
        private readonly T m_strategy = new T();
        private readonly int m_retryCount;
        private readonly TimeSpan m_retryInterval;

        public RetryPolicy(int retryCount) : this(retryCount, TimeSpan.FromSeconds(1))
        {
        }

        public RetryPolicy(int retryCount, TimeSpan retryInterval)
        {
            m_retryCount = retryCount;
            m_retryInterval = retryInterval;
            FastFirstRetry = true;
        }

        public bool FastFirstRetry { get; set; }

        /// <summary>
        /// Raised before each retry with the retry number (from 1), the exception and the delay.
        /// </summary>
        public event Action<int, Exception, TimeSpan> RetryOccurred;

        public void ExecuteAction(Action action)
        {
            ExecuteAction<object>(() => { action(); return null; });
        }

        public TResult ExecuteAction<TResult>(Func<TResult> func)
        {
            for (int retry = 0; ; retry++)
            {
                try
                {
                    return func();
                }
                catch (Exception ex) when (retry < m_retryCount && m_strategy.IsTransient(ex))
                {
                    var delay = retry == 0 && FastFirstRetry ? TimeSpan.Zero : m_retryInterval;
                    var handler = RetryOccurred;
                    if (handler != null)
                        handler(retry + 1, ex, delay);
                    if (delay > TimeSpan.Zero)
                        Thread.Sleep(delay);
                }
            }
        }
    }
}
