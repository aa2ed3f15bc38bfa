using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows.Threading
{
    /// <summary>
    /// Runs Run(arguments) on a background thread for a form. Progress reported from Run and
    /// the final Completed event are raised on the owner's UI thread; progress items reported
    /// while the UI is busy arrive together in one ProgressChanged.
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
        private readonly List<TProgress> m_pendingProgress = new List<TProgress>();
        private Control m_owner;
        private Thread m_thread;
        private volatile bool m_cancellationPending;
        private volatile WorkerThreadStatusCode m_status = WorkerThreadStatusCode.Unstarted;

        /// <summary>
        /// Name of the background thread.
        /// </summary>
        protected abstract string Name { get; }

        /// <summary>
        /// The work, on the background thread, with the arguments given to Start.
        /// </summary>
        protected abstract void Run(object[] arguments);

        /// <summary>
        /// What Completed hands to its handlers; set by Run.
        /// </summary>
        protected TResult Result { get; set; }

        /// <summary>
        /// Set by Run when it stopped early because Stop was called.
        /// </summary>
        protected bool IsCancelled { get; set; }

        /// <summary>
        /// Milliseconds a progress item waits for later ones to go out with it (0: at once).
        /// </summary>
        protected int UpdateInterval { get; set; }

        protected bool IsCancellationPending
        {
            get { return m_cancellationPending; }
        }

        public WorkerThreadStatusCode Status
        {
            get { return m_status; }
        }

        public bool IsBusy
        {
            get { return m_status == WorkerThreadStatusCode.Pending || m_status == WorkerThreadStatusCode.Running; }
        }

        /// <summary>
        /// Starts Run on a new thread; events are raised on the owner's thread.
        /// </summary>
        public void Start(Control owner, params object[] arguments)
        {
            if (IsBusy)
            {
                throw new InvalidOperationException(SafeFormat.Format("{0} is already running", Name));
            }
            m_owner = owner;
            m_cancellationPending = false;
            IsCancelled = false;
            m_status = WorkerThreadStatusCode.Pending;
            m_thread = new Thread(() => Execute(arguments));
            m_thread.IsBackground = true;
            m_thread.Name = Name;
            m_thread.Start();
        }

        /// <summary>
        /// Asks Run to stop; Run sees IsCancellationPending.
        /// </summary>
        public void Stop()
        {
            m_cancellationPending = true;
        }

        protected void ReportProgress(TProgress progress)
        {
            bool first;
            lock (m_lock)
            {
                first = m_pendingProgress.Count == 0;
                m_pendingProgress.Add(progress);
            }
            if (first && UpdateInterval > 0)
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(state => { Post(DeliverProgress); timer.Dispose(); }, null, UpdateInterval, Timeout.Infinite);
            }
            else if (first)
            {
                Post(DeliverProgress);
            }
        }

        private void DeliverProgress()
        {
            List<TProgress> batch;
            lock (m_lock)
            {
                batch = new List<TProgress>(m_pendingProgress);
                m_pendingProgress.Clear();
            }
            EventHandler<ProgressChangedEventArgs> handler = ProgressChanged;
            if (handler != null && batch.Count > 0)
            {
                handler(this, new ProgressChangedEventArgs(batch));
            }
        }

        private void Execute(object[] arguments)
        {
            Exception error = null;
            m_status = WorkerThreadStatusCode.Running;
            try
            {
                Run(arguments);
                m_status = IsCancelled ? WorkerThreadStatusCode.Aborted : WorkerThreadStatusCode.Stopped;
            }
            catch (Exception e)
            {
                Log.Error("{0} failed: {1}", Name, e);
                error = e;
                m_status = WorkerThreadStatusCode.Error;
            }
            Post(() =>
            {
                DeliverProgress();
                EventHandler<CompletedEventArgs> handler = Completed;
                if (handler != null)
                {
                    handler(this, new CompletedEventArgs(Result, error, IsCancelled));
                }
            });
        }

        /// <summary>
        /// Runs the action on the owner's thread; directly when there is no live owner.
        /// </summary>
        private void Post(Action action)
        {
            Control owner = m_owner;
            if (owner != null && owner.IsHandleCreated && !owner.IsDisposed)
            {
                try
                {
                    owner.BeginInvoke(action);
                    return;
                }
                catch (InvalidOperationException)
                {
                    // The owner's handle went away meanwhile.
                }
            }
            action();
        }

        public void Dispose()
        {
            Stop();
            m_owner = null;
        }
    }
}
