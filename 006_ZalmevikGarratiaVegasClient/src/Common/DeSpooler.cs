using System;
using System.Collections.Generic;
using System.Threading;
using Zalmevik.Garratia.Vegas.Client;

namespace Zalmevik.Garratia.Vegas.Common
{
    /// <summary>
    /// Sends the spooled messages of every spool queue to the collector while the broker is
    /// bound: woken when a message is spooled or a binding is made, and every few seconds.
    /// </summary>
    public class DeSpooler
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

        public delegate void ErrorOccurredHandler(string errorMessage);

        public event ErrorOccurredHandler ErrorOccurredEvent;

        private readonly Broker m_broker;
        private readonly List<SpoolQueue> m_queues = new List<SpoolQueue>();
        private readonly AutoResetEvent m_wakeUp = new AutoResetEvent(false);
        private readonly Thread m_thread;
        private volatile bool m_stopping;

        public DeSpooler(Broker broker)
        {
            m_broker = broker;
            m_thread = new Thread(Run);
            m_thread.IsBackground = true;
            m_thread.Name = "Vegas despooler";
            m_thread.Start();
        }

        internal void AddQueue(SpoolQueue queue)
        {
            lock (m_queues)
            {
                m_queues.Add(queue);
            }
            WakeUp();
        }

        internal void RemoveQueue(SpoolQueue queue)
        {
            lock (m_queues)
            {
                m_queues.Remove(queue);
            }
        }

        public void WakeUp()
        {
            m_wakeUp.Set();
        }

        /// <summary>
        /// Closes the channel of every queue (the binding is going away).
        /// </summary>
        public void CloseChannels()
        {
            foreach (SpoolQueue queue in Snapshot())
            {
                queue.CloseChannel();
            }
        }

        public void Stop()
        {
            m_stopping = true;
            m_wakeUp.Set();
            m_thread.Join();
        }

        private List<SpoolQueue> Snapshot()
        {
            lock (m_queues)
            {
                return new List<SpoolQueue>(m_queues);
            }
        }

        private void Run()
        {
            while (!m_stopping)
            {
                m_wakeUp.WaitOne(Interval);
                // At most MaxFilesToDespoolInSingleBatch spool files with messages per pass (0: all).
                int batch = m_broker.MaxFilesToDespoolInSingleBatch;
                int files = 0;
                foreach (SpoolQueue queue in Snapshot())
                {
                    if (batch > 0 && !queue.IsEmpty && ++files > batch)
                    {
                        break;
                    }
                    while (!m_stopping && m_broker.IsBound && !queue.Paused)
                    {
                        if (queue.IsEmpty)
                        {
                            if (queue.IsOrphan)
                            {
                                queue.Delete();
                            }
                            break;
                        }
                        try
                        {
                            queue.SendMessage();
                        }
                        catch (Exception e)
                        {
                            ZalmevikException.RethrowTerminationException(e);
                            Log.Verbose("Despooling of {0} stopped: {1}", queue.SessionGuid, e.Message);
                            ErrorOccurredHandler handler = ErrorOccurredEvent;
                            if (handler != null)
                            {
                                handler(e.Message);
                            }
                            break;
                        }
                    }
                }
            }
        }
    }
}
