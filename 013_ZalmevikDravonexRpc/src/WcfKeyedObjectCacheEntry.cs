/*
 * Wraps a WCF client channel as a cache entry that carries its creation time and a time to live.
 * Invalidate releases the channel by disposing it, falls back to Abort if disposal throws, and
 * then clears the stored reference.
 */
using System;
using System.ServiceModel;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;

namespace Zalmevik.Dravonex.Rpc
{
    public class WcfKeyedObjectCacheEntry<T> : IKeyedObjectCacheEntry where T : IClientChannel
    {
        private static readonly ILog s_logger = LogManager.GetLogger("WcfKeyedObjectCacheEntry");
        public TimeSpan TimeToLive { get; set; }
        public DateTime Timestamp { get; set; }
        public T Value { get; set; }

        public WcfKeyedObjectCacheEntry(T obj, TimeSpan ttl)
        {
            Value = obj;
            TimeToLive = ttl;
            // Timestamp records local time, not UTC.
            Timestamp = System.DateTime.Now;
        }

        public void Invalidate()
        {
            if (Value != null)
            {
                try
                {
                    s_logger.VerboseDebug($"Invalidate: Disposing the WcfClient for - {Value.RemoteAddress} and state is - {Value.State}. TimeToLive is {TimeToLive}. TimeStamp is {Timestamp}. Value Name: {typeof(T).AssemblyQualifiedName}");
                    Value.Dispose();
                }
                catch (Exception)
                {
                    // Dispose can throw on a faulted channel, so Abort is tried next; its own
                    // failures are swallowed, so Invalidate does not pass them on.
                    try
                    {
                        s_logger.Warn($"Invalidate: Aborting the WcfClient for - {Value.RemoteAddress} and state is - {Value.State}. TimeToLive is {TimeToLive}. TimeStamp is {Timestamp}. Value Name: {typeof(T).AssemblyQualifiedName}");
                        Value.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            Value = default(T);
        }
    }
}
