namespace Zalmevik.Dravonex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Provides producer/consumer pattern synchronization. This class is completely thread safe.
    ///
    /// This is an async method that ensures that there is a single thread responsible for processing the input queue. This thread
    /// is requested via a Producer call to the provided Consumer method. The method will idle processing the queue in an active
    /// loop until the queue is exhausted. Once the queue is exhausted or no concumer delegate exists to process the queue the method
    /// will exit and destroy its thread. This enables the minimum overhead per Producer request (one to determine that an existing Consumer thread
    /// is outstanding) while not incurring any additional resources when not in use (no background thread).
    /// </summary>
    public class AsyncProducerConsumerSlim<T>
    {
        private static readonly ILogger s_logger = CoreLogger.GetLogger("AsyncProducerConsumerSlim");

        private readonly Action<T> m_consumerDelegate;
        private bool m_running = false;
        private readonly Queue<T> m_queue = new Queue<T>();
        private readonly object m_mutex = new object();
        /// <summary>
        /// The instance starts stopped, so Produce only queues items until Start is called.
        /// </summary>
        private bool m_stopped = true;

        public AsyncProducerConsumerSlim(Action<T> consumerDelegate)
        {
            m_consumerDelegate = consumerDelegate;
        }

        /// <summary>
        /// Start processing the queue if events are present
        /// </summary>
        public void Start()
        {
            lock (m_mutex)
            {
                if (m_stopped)
                {
                    m_stopped = false;
                    if (!m_running && m_queue.Count > 0)
                    {
                        // m_running is set under the lock before scheduling, so at most one
                        // Consume runs at a time.
                        m_running = true;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(Consume));
                    }
                }
            } // lock
        }

        /// <summary>
        /// Stops processing the event queue
        /// </summary>
        public void Stop()
        {
            lock (m_mutex)
            {
                // Stop does not wait. A running Consume finishes its current item, then exits and
                // leaves the rest queued.
                m_stopped = true;
            } // lock
        }

        /// <summary>
        /// Add an event to the queue and schedule a consumer thread if needed
        /// </summary>
        /// <param name="obj"></param>
        public void Produce(T obj)
        {
            lock (m_mutex)
            {
                m_queue.Enqueue(obj);
                if (!m_running && !m_stopped)
                {
                    m_running = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Consume));
                }
            } // lock
        }

        /// <summary>
        /// This flushes the specified number of milliseconds
        /// </summary>
        /// <param name="timeout">Number of milliseconds to wait for the queue to flush</param>
        /// <returns>True if the queue flushed, false if the timeout expired</returns>
        public bool Flush(TimeSpan timeout)
        {
            lock (m_mutex)
            {
                if (m_stopped)
                    throw new Exception("Queue is stopped");
            } // lock
            DateTime start = DateTime.UtcNow;
            // Polls every 100 ms. A zero or negative timeout returns false without checking the
            // queue. Items are removed only after their consumer returns, so a count of zero means
            // everything was consumed.
            while ((DateTime.UtcNow - start) < timeout)
            {
                lock (m_mutex)
                {
                    if (m_queue.Count == 0)
                        return true;
                } // lock
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Thread that is used to consume the event queue, There is a single thread
        /// associated with this queue instance. When the queue is depleted or
        /// the system is entirely idle the consumer thread is destroyed.
        /// </summary>
        /// <param name="state"></param>
        private void Consume(object state)
        {
            while (true)
            {
                T obj;
                lock (m_mutex)
                {
                    if (m_stopped || m_queue.Count == 0)
                    {
                        // m_running is cleared under the same lock as the emptiness check, so an
                        // item produced after this check schedules a new consumer.
                        m_running = false;
                        break;
                    } // if

                    // Peek, not Dequeue: the item stays queued while it is processed. Only this
                    // thread removes items, so the Dequeue below removes this same one.
                    obj = m_queue.Peek();
                } // lock

                try
                {
                    m_consumerDelegate(obj);
                }
                catch (Exception ex)
                {
                    // A failing item is logged at debug level and still removed; it is not
                    // retried.
                    s_logger.DebugFormat("Consumer threw exception: {0}", ex);
                }

                // Remove the event once we fully consume it.
                lock (m_mutex)
                {
                    m_queue.Dequeue();
                } // lock
            } // while(true)
        }
    }
}
