using System;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Delegate to be used as retry callback.
    /// </summary>
    /// <param name="currentRetryCount">Current retry count</param>
    /// <param name="lastException">last exception</param>
    /// <param name="delay">Delay times</param>
    public delegate void RetryCallbackDelegate(int currentRetryCount, Exception lastException, TimeSpan delay);

    /// <summary>
    /// Cache entry interface has to be implemented one users of cache class 
    /// </summary>
    public interface IKeyedObjectCacheEntry
    {
        /// <summary>
        /// How long an entry stays valid, measured from Timestamp.
        /// </summary>
        TimeSpan TimeToLive { get; }

        /// <summary>
        /// Settable so the cache can restamp an entry when it is refreshed.
        /// </summary>
        DateTime Timestamp { get; set; }

        /// <summary>
        /// Invalidating cache entry. User has to implement this method
        /// </summary>
        void Invalidate();
    }
}
