/*
 * Wraps either a lock-guarded Queue<T> signalled by a manual-reset event or a
 * BlockingCollection<T>, chosen once at construction, behind one Put, Wait, Count and Clear
 * surface. Put adds an item and wakes waiters, and Wait removes one, blocking up to a timeout and
 * returning default(T) when none arrives, so a stored default value cannot be told apart from a
 * timeout. The shutdown order is Clear then Destroy.
 */
namespace Zalmevik.Dravonex.Core
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// This class provides an unordered list that exposes queue behavior and a blocking wait.
    /// The wait will block until an item is available in the queue.
    /// </summary>
    public class AsyncQueue<T>
    {
        public enum QueueMode
        {
            StandardQueue = 0,
            BlockingCollection = 1,
        }

        private QueueMode m_mode;
        private Queue<T> m_queue;
        private BlockingCollection<T> m_collection;
        /// <summary>
        /// Set by Put and Clear, and reset only by QueueWait while it holds the queue lock, so it
        /// can stay set briefly after the queue empties; waiters always recheck Count before
        /// dequeuing.
        /// </summary>
        private EventWaitHandle m_event = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Leaves m_mode at its default value, StandardQueue (0).
        /// </summary>
        public AsyncQueue()
        {
            Init();
        }

        public AsyncQueue(QueueMode mode)
        {
            m_mode = mode;
            Init();
        }

        private void Init()
        {
            switch (m_mode)
            {
                case QueueMode.StandardQueue:
                    m_queue = new Queue<T>();
                    break;
                case QueueMode.BlockingCollection:
                    m_collection = new BlockingCollection<T>();
                    break;
            }
        }

        public T Wait()
        {
            return Wait(-1);
        }

        /// <summary>
        /// In both modes -1 waits without limit, 0 checks once without blocking, and any other
        /// value is a timeout in milliseconds.
        /// </summary>
        public T Wait(int to)
        {
            switch (m_mode)
            {
                case QueueMode.StandardQueue:
                    return QueueWait(to);

                case QueueMode.BlockingCollection:
                    return BlockingCollectionWait(to);

                default:
                    throw new NotImplementedException();
            }
        }

        private T BlockingCollectionWait(int to)
        {
            if (to == -1)
            {
                // Blocking wait
                return m_collection.Take();
            }

            if (to == 0)
            {
                // Non-block no timeout.
                T item;
                if (m_collection.TryTake(out item))
                {
                    return item;
                }
            }
            else
            {
                T item;
                if (m_collection.TryTake(out item, to))
                {
                    return item;
                }
            }

            // Reached when TryTake found nothing within the timeout, or found nothing at once when
            // to is 0.
            return default(T);
        }

        private T QueueWait(int to)
        {
            // WaitOne returns false once the timeout passes with no signal, which ends the loop.
            // Each wake that finds the queue empty starts a fresh full timeout, so the total wait
            // can exceed to.
            while (m_event.WaitOne(to, false))
            {
                lock (m_queue)
                {
                    if (m_queue.Count == 0)
                    {
                        // Resetting under the same lock that Put uses to enqueue and set means a
                        // Put cannot slip in between the empty check and the reset, so no wake-up
                        // is lost.
                        m_event.Reset();
                        continue;
                    }

                    return m_queue.Dequeue();
                }
            }

            return default(T);
        }

        public void Put(T thing)
        {
            switch (m_mode)
            {
                case QueueMode.StandardQueue:
                    lock (m_queue)
                    {
                        m_queue.Enqueue(thing);
                        m_event.Set();
                    }
                    break;

                case QueueMode.BlockingCollection:
                    m_collection.Add(thing);
                    break;
            }
        }

        public void Clear()
        {
            switch (m_mode)
            {
                case QueueMode.StandardQueue:
                    lock (m_queue)
                    {
                        m_queue.Clear();
                        // Wakes blocked waiters, which find the queue empty, reset the event and
                        // keep waiting.
                        m_event.Set();
                    }

                    break;

                case QueueMode.BlockingCollection:
                    // Drains with nonblocking TryTake until Count reads zero, so items added
                    // during the loop are taken as well.
                    while(m_collection.Count > 0)
                    {
                        T dummy;
                        m_collection.TryTake(out dummy);
                    }

                    break;
            }
        }

        public void Destroy()
        {
            if (m_mode == QueueMode.BlockingCollection)
            {
                // Dispose called to ensure no memory is being consumed even after this instance may be garbage collected.
                // This is because internal instance of the BlockingCollection class needs to be disposed
                m_collection.Dispose();
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this.Count == 0;
            }
        }

        public int Count
        {
            get
            {
                switch (m_mode)
                {
                    case QueueMode.StandardQueue:
                        lock (m_queue)
                        {
                            return m_queue.Count;
                        }
                    case QueueMode.BlockingCollection:
                        return m_collection.Count;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
    }
}
