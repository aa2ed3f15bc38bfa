using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A background job for a window: Run works on its own thread and hands progress objects to
    /// ReportProgress; ProgressChanged (with the objects gathered over UpdateInterval
    /// milliseconds) and Completed (with Result, or the Error Run threw) are raised on the
    /// owner's thread. Stop asks Run to end (IsCancellationPending).
    /// </summary>
    public abstract class WorkerThread<TProgress, TResult> : IDisposable
    {
        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(IList<TProgress> progressObjects)
            {
                ProgressObjects = progressObjects;
            }

            public IList<TProgress> ProgressObjects { get; private set; }
        }

        public class CompletedEventArgs : EventArgs
        {
            public CompletedEventArgs(TResult result, Exception error, bool cancelled)
            {
                Result = result;
                Error = error;
                Cancelled = cancelled;
            }

            public TResult Result { get; private set; }

            public Exception Error { get; private set; }

            public bool Cancelled { get; private set; }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<CompletedEventArgs> Completed;

        private readonly object m_lock = new object();
        private readonly List<TProgress> m_pending = new List<TProgress>();
        private ISynchronizeInvoke m_owner;
        private Thread m_thread;
        private DateTime m_lastReport = DateTime.MinValue;
        private volatile bool m_cancel;
        private volatile bool m_busy;

        protected WorkerThread()
        {
            UpdateInterval = 250;
        }

        protected abstract string Name { get; }

        protected abstract void Run(object[] arguments);

        /// <summary>
        /// Milliseconds progress objects are gathered before ProgressChanged is raised (0: each at once).
        /// </summary>
        protected int UpdateInterval { get; set; }

        protected bool IsCancellationPending
        {
            get { return m_cancel; }
        }

        /// <summary>
        /// Set by Run when it ended because it was cancelled.
        /// </summary>
        protected bool IsCancelled { get; set; }

        protected TResult Result { get; set; }

        public bool IsBusy
        {
            get { return m_busy; }
        }

        /// <summary>
        /// Starts Run with the arguments; the owner (a control) is the thread the events are raised on.
        /// </summary>
        public void Start(ISynchronizeInvoke owner, params object[] arguments)
        {
            m_owner = owner;
            m_cancel = false;
            m_busy = true;
            m_thread = new Thread(() => ThreadProc(arguments)) { Name = "Zalmevik worker thread: " + Name, IsBackground = true };
            m_thread.Start();
        }

        public void Stop()
        {
            m_cancel = true;
        }

        protected void ReportProgress(TProgress progress)
        {
            lock (m_lock)
            {
                m_pending.Add(progress);
                if ((DateTime.Now - m_lastReport).TotalMilliseconds < UpdateInterval)
                {
                    return;
                }
            }
            FlushProgress();
        }

        private void FlushProgress()
        {
            List<TProgress> objects;
            lock (m_lock)
            {
                if (m_pending.Count == 0)
                {
                    return;
                }
                objects = new List<TProgress>(m_pending);
                m_pending.Clear();
                m_lastReport = DateTime.Now;
            }
            Raise(() =>
            {
                EventHandler<ProgressChangedEventArgs> handler = ProgressChanged;
                if (handler != null)
                {
                    handler(this, new ProgressChangedEventArgs(objects));
                }
            });
        }

        private void ThreadProc(object[] arguments)
        {
            Exception error = null;
            try
            {
                Run(arguments);
            }
            catch (Exception e)
            {
                Log.Error("{0} failed: {1}", Name, e);
                error = e;
            }
            FlushProgress();
            m_busy = false;
            TResult result = Result;
            bool cancelled = IsCancelled;
            Raise(() =>
            {
                EventHandler<CompletedEventArgs> handler = Completed;
                if (handler != null)
                {
                    handler(this, new CompletedEventArgs(result, error, cancelled));
                }
            });
        }

        private void Raise(Action action)
        {
            ISynchronizeInvoke owner = m_owner;
            try
            {
                if (owner != null && owner.InvokeRequired)
                {
                    owner.BeginInvoke(action, null);
                }
                else
                {
                    action();
                }
            }
            catch (InvalidOperationException e)
            {
                // The owner's window is gone.
                Log.Verbose("{0}: event not delivered: {1}", Name, e.Message);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            m_cancel = true;
        }
    }
}
