/*
 * Reference-counts layout suspension, so nested or overlapping locks on the same controls suspend
 * each control once and resume it only when its last lock is released. Acquire returns a
 * disposable Controller that raises the counts when created and lowers them on Dispose. IsAcquired
 * reports whether any Controller is still held.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows
{
    public class UILock
    {
        /// <summary>
        /// Number of held Controllers, counted once per Acquire call however many controls it
        /// covers.
        /// </summary>
        private int m_counter = 0;
        /// <summary>
        /// Per-control lock count; a control is a key here only while this lock keeps its layout
        /// suspended.
        /// </summary>
        private Dictionary<Control, int> m_counters = new Dictionary<Control, int>();

        private class Controller : IDisposable
        {
            private UILock m_locker;
            private List<Control> m_containers = new List<Control>();
            private bool m_hasDisposed = false;

            public Controller(UILock locker, params Control[] controls)
            {
                m_locker = locker;
                m_containers.AddRange(controls);
                Acquire();
            }

            private void Acquire()
            {
                ++m_locker.m_counter;
                foreach (Control container in m_containers)
                {
                    if (!m_locker.m_counters.ContainsKey(container))
                    {
                        container.SuspendLayout();
                        m_locker.m_counters.Add(container, 0);
                    }
                    // Example: Acquire(panel) then Acquire(panel, grid) leaves panel at 2 and grid
                    // at 1, with SuspendLayout called once on each; disposing the first drops
                    // panel to 1 and it stays suspended.
                    ++m_locker.m_counters[container];
                }
            }

            private void Release()
            {
                foreach (Control container in m_containers)
                {
                    --m_locker.m_counters[container];
                    if (m_locker.m_counters[container] <= 0)
                    {
                        container.ResumeLayout();
                        m_locker.m_counters.Remove(container);
                    }
                }
                --m_locker.m_counter;
            }

            /// <summary>
            /// Release runs at most once, and only on an explicit Dispose; the finalizer's call
            /// with false just marks the object disposed.
            /// </summary>
            protected virtual void Dispose(bool isDisposing)
            {
                if (!m_hasDisposed)
                {
                    if (isDisposing)
                    {
                        Release();
                    }
                }
                m_hasDisposed = true;
            }

            ~Controller()
            {
                Dispose(false);
            }

            #region IDisposable Members
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            #endregion
        }

        public IDisposable Acquire(params Control[] containers)
        {
            return new UILock.Controller(this, containers);
        }

        public bool IsAcquired
        {
            get { return m_counter > 0; }
        }
    }
}
