/*
 * Base wizard page that runs its configured job on a worker task when shown and handles progress
 * and the outcome on the UI thread. Initialize stores the IWizardProgressPage config and captures
 * the UI synchronization context, and TaskStart uses both, so Initialize must run with such a
 * config before activation. Activation calls TaskStart, which replaces any live cancellation
 * source and schedules Execute; progress reports and the completion continuation both come back
 * through the captured context. A successful run marks the page completed and, unless a subclass
 * turns it off, advances the wizard.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.Garratia.Windows.Wizard;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    public partial class ProgressPageBase : PageBase
    {
        private IWizardProgressPage m_config;
        private CancellationTokenSource m_cancelTokenSource;
        private bool m_completed;
        private SyncContext m_context;

        public ProgressPageBase()
        {
            InitializeComponent();
        }

        //
        // Protected & private interfaces
        //

        protected bool Completed
        {
            get { return m_completed; }
        }

        protected virtual bool AutoSwitchPageOnSuccess
        {
            get { return true; }
        }

        /// <summary>
        /// After a successful run the page does not rerun when revisited; a faulted run leaves
        /// m_completed false, so the next activation starts the job again.
        /// </summary>
        protected virtual bool StartTaskOnActive
        {
            get 
            { 
                return !m_completed; 
            }
        }

        protected virtual bool CancelTaskOnInactive
        {
            get { return true; }
        }

        protected IWizardProgressPage PageConfig
        {
            get { return m_config; }
        }

        internal override void Initialize(IWizardPage config)
        {
            base.Initialize(config);

            // object
            m_config = config as IWizardProgressPage;
            // Without a progress-page config none of the settings below are applied and no sync
            // context is created.
            if (m_config == null)
                return;

            // title
            if (m_config.Title != null)
                Title = m_config.Title;

            // descriptoin
            if (m_config.Description != null)
                Description = m_config.Description;

            // back button
            AllowBack = m_config.AllowBack;

            // visible
            Visible = true;

            // create context
            m_context = new SyncContext();
        }

        protected override void OnPageActive(object sender, Wizard.WizardEventArgs e)
        {
            base.OnPageActive(sender, e);

            // start task on active if needed
            if (StartTaskOnActive)
                TaskStart();
        }

        protected override void OnPageInactive(object sender, Wizard.WizardEventArgs e)
        {
            base.OnPageInactive(sender, e);

            // cancel task
            if (m_cancelTokenSource != null && this.CancelTaskOnInactive)
            {
                // Cancelling only signals the token; a job already inside Execute stops only if it
                // checks the token through its context.
                m_cancelTokenSource.Cancel();
                m_cancelTokenSource.Dispose();
                m_cancelTokenSource = null;
            }
        }

        /// <summary>
        /// Each call cancels and drops the previous source first, so only one run's token is live,
        /// and the earlier task's continuation is bound to the cancelled token.
        /// </summary>
        protected virtual void TaskStart()
        {
            // reset
            m_completed = false;
            
            if (m_cancelTokenSource != null)
            {
                // cancel current task
                m_cancelTokenSource.Cancel();
                m_cancelTokenSource.Dispose();
                m_cancelTokenSource = null;
            }

            // cancel token
            m_cancelTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = m_cancelTokenSource.Token;
            
            // progress interface
            Progress<ProgressObject> progress = new Progress<ProgressObject>(this.TaskProgressUpdate);
            
            // context object
            var context = new TaskContext(cancelToken, progress);
            // The start is posted, so it runs after the current activation handling returns.
            // StartNew with the token skips the job if cancellation comes first, and ContinueWith
            // with the same token drops TaskComplete once cancelled, so a cancelled run neither
            // completes nor switches page.
            PostponeExectue(() => 
            {
                // task
                Task.Factory.StartNew(() => m_config.Execute(context), context.CancellationToken)

                    //
                    // this UI change operation synchronized in UI thread because it's located in
                    // FromCurrentSynchronizationContext function.
                    //
                    .ContinueWith(TaskComplete, context.CancellationToken, TaskContinuationOptions.ExecuteSynchronously, m_context.FromCurrentSynchronizationContext());
            });
        }

        // UI thread synchronized
        protected virtual void TaskProgressUpdate(ProgressObject progress)
        {
            // title
            if (progress.Title != null)
                Title = progress.Title;

            // description
            if (progress.Description != null)
                Description = progress.Description;
        }

        // UI thread synchronized
        protected virtual void TaskComplete(Task task)
        {
            // reset task cancel token
            m_cancelTokenSource = null;

            // ignore error
            if (task.IsFaulted)
                return;

            // set flag
            m_completed = true;

            // switch to next page
            if (AutoSwitchPageOnSuccess)
            {
                // Reached only for a run that did not fault and whose token was not cancelled; the
                // switch is posted, so Visible = false runs first and the next page appears
                // afterwards.
                SwitchToNextPage();

                // hide after swtich
                Visible = false;
            }
        }

        //
        // Private interface
        // 

        private void SwitchToNextPage()
        {
            // Pages hosted by any other wizard type stay on this page even after success.
            SetupWizard wizard = Wizard as SetupWizard;
            if (wizard != null)
                PostponeExectue(wizard.GoNextPage);
        }

        /// <summary>
        /// Post queues the action on the context captured in Initialize and returns at once, so the
        /// action runs on that thread after the caller finishes.
        /// </summary>
        private void PostponeExectue(Action action)
        {
            // UI thread synchronized
            m_context.Current.Post((o) => action(), null);
        }

        // SynchronizationContext object that capture UI thread context
        private class SyncContext
        {
            private SynchronizationContext m_context;
            private TaskScheduler m_taskScheduler;

            public SyncContext()
            {
                m_context = SynchronizationContext.Current;
                // Both values are read at construction; FromCurrentSynchronizationContext throws
                // if no synchronization context is current at that moment.
                m_taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            }

            public SynchronizationContext Current
            {
                get { return m_context; }
            }
            public TaskScheduler FromCurrentSynchronizationContext()
            {
                return m_taskScheduler;
            }
        }

        //
        // Progress & Cancel for background task
        //
        private class TaskContext : ISetupWizardWorkerContext
        {
            private readonly CancellationToken m_cancelToken;
            private readonly IProgress<ProgressObject> m_progress;

            /// <summary>
            /// Passed to Execute so the job can check cancellation and report progress without
            /// touching UI controls.
            /// </summary>
            public TaskContext(CancellationToken cancelToken, IProgress<ProgressObject> progress)
            {
                m_cancelToken = cancelToken;
                m_progress = progress;
            }

            public CancellationToken CancellationToken
            {
                get { return m_cancelToken; }
            }

            public void ThrowIfCancel()
            {
                m_cancelToken.ThrowIfCancellationRequested();
            }

            void ISetupWizardWorkerContext.ThrowIfCancel()
            {
                ThrowIfCancel();
            }

            void ISetupWizardWorkerContext.ReportProgress(ProgressObject progress)
            {
                m_progress.Report(progress);
            }
        }

        //
        // Progress object for UI thread update
        //
        private interface IProgress<T>
        {
            void Report(T value);
        }

        // UI thread synchronized
        private class Progress<T> : IProgress<T>
        {
            private readonly SynchronizationContext m_synchronizationContext;
            private readonly Action<T> m_handler;

            public Progress(Action<T> handler)
            {
                // Captures the context current at construction, which is TaskStart's thread, so
                // reports sent from the worker are marshalled back there.
                m_synchronizationContext = SynchronizationContext.Current;
                m_handler = handler;
            }

            void IProgress<T>.Report(T value)
            {
                // Without a captured context the handler runs synchronously on the reporting
                // thread.
                if (m_synchronizationContext != null)
                    m_synchronizationContext.Post(InvokeHandlers, value);
                else
                    InvokeHandlers(value);
            }

            private void InvokeHandlers(object state)
            {
                if (m_handler == null)
                    return;

                T value = (T)state;

                m_handler(value);
            }
        }
    }
}
