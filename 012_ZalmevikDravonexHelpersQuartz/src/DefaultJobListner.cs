using Zalmevik.Dravonex.Core;
using Quartz;

namespace Zalmevik.Dravonex.Helpers.Quartz
{
    sealed class DefaultJobListner : IJobListener
    {
        internal static readonly string ListnerName = "DefaultBackgroundWorkerJobListener";
        public string Name { get { return ListnerName; } }

        /// <summary>
        /// A vetoed job never runs, so there is no thread context to clear.
        /// </summary>
        public void JobExecutionVetoed(IJobExecutionContext context)
        {
        }

        /// <summary>
        /// Clearing both before and after keeps state from one job out of the next job run on the
        /// same pooled thread.
        /// </summary>
        public void JobToBeExecuted(IJobExecutionContext context)
        {
            //
            // Jobs may run on any scheduler thread, so for all of our internal background jobs we clear out the
            // thread context before the job runs.
            //
            ThreadContext.Clear();
        }

        public void JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException)
        {
            ThreadContext.Clear();
        }
    }
}
