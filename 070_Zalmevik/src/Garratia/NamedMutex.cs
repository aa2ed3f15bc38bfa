using System;
using System.Threading;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A system-wide mutex known by name; global puts it in the Global\ namespace, shared by
    /// all sessions. Scope holds it for a using block.
    /// </summary>
    public class NamedMutex : IDisposable
    {
        private readonly Mutex m_mutex;

        public NamedMutex(string name, bool global)
        {
            m_mutex = new Mutex(false, (global ? @"Global\" : string.Empty) + name);
        }

        /// <summary>
        /// Holds the mutex until disposed. TimeoutException when it cannot be had in time.
        /// </summary>
        public sealed class Scope : IDisposable
        {
            private NamedMutex m_owner;

            public Scope(NamedMutex mutex)
                : this(mutex, Timeout.InfiniteTimeSpan)
            {
            }

            public Scope(NamedMutex mutex, TimeSpan timeout)
            {
                bool acquired;
                try
                {
                    acquired = mutex.m_mutex.WaitOne(timeout);
                }
                catch (AbandonedMutexException)
                {
                    // The last owner died holding it; the mutex is ours now.
                    acquired = true;
                }
                if (!acquired)
                {
                    throw new TimeoutException("The named mutex is held by another process");
                }
                m_owner = mutex;
            }

            public void Dispose()
            {
                if (m_owner != null)
                {
                    m_owner.m_mutex.ReleaseMutex();
                    m_owner = null;
                }
            }
        }

        public void Dispose()
        {
            m_mutex.Close();
        }
    }
}
