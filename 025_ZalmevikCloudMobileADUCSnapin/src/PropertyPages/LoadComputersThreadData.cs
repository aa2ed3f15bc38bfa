/*
 * Holds the computers that the worker thread finds until the UI thread takes them. The worker
 * calls Add, and the reader polls Get until it returns false.
 */
using System.Collections.Concurrent;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    /// <summary>
    /// Data class to store data shared between the worker thread and main thread.
    /// </summary>
    internal class LoadComputersThreadData : WorkerThreadData
    {
        private readonly ConcurrentQueue<Computer> m_itemQueue;

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadComputersThreadData()
        {
            m_itemQueue = new ConcurrentQueue<Computer>();
        }

        public bool Get(out Computer computer)
        {
            // The count check and the dequeue happen under the same lock, and Get is the only
            // method here that dequeues. So once Count is above zero, TryDequeue finds an item.
            using (WriteLock)
            {
                if (m_itemQueue.Count > 0)
                {
                    m_itemQueue.TryDequeue(out computer);
                    return true;
                }
            }
            // When the queue is empty, computer is null and the method returns false.
            computer = null;
            return false;
        }

        public void Add(Computer computer)
        {
            using (WriteLock)
            {
                m_itemQueue.Enqueue(computer);
            }
        }
    }
}
