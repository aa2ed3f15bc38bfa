using Quartz;
using System.Threading;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Dravonex.Helpers.Quartz
{
    /// <summary>
    /// Quartz never starts a second run of this job while one is still executing, so a slow
    /// callback delays the next firing rather than overlapping it.
    /// </summary>
    [DisallowConcurrentExecution]
    class NoOpJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            // Cleared here too, so the callback starts clean even when this listener is not
            // registered.
            ThreadContext.Clear();

            //
            // Quartz canceling a job doesn't actually stop the job -- that seems like a broken design since it has
            // CancellationToken as an option which would allow for actually being able to cancel jobs.  But that would
            // have had consequences for all other existing cases expecting the behavior to be that all scheduled jobs
            // actually run -- so they had to keep the existing behavior of just ignoring the cancellation and always
            // running the job callback.  Instead, there is a separate method to cancel that allows us to wait opportunistically
            // for the callback to exit.
            //
            // The way to get around this in quartz is wrapping the target callback's desire to be cancellable (optional)
            // in our own NoOpJob which doesn't promise to be cancellable at all.  That of course means that we won't know
            // if the wrapped callback can/not be cancelled from Quartz's perspective, so we plumb the knowledge on through
            // JobDataMap.
            //
            var cancellableDelegate = context.MergedJobDataMap["TimedJobCallback"] as BackgroundJobManager.TimedCancellableJobDelegate;
            // Both casts read the same key; a callback of neither delegate type leaves both null
            // and the run does nothing.
            var timedDelegate = context.MergedJobDataMap["TimedJobCallback"] as BackgroundJobManager.TimedJobDelegate;
            if (cancellableDelegate != null)
            {
                // The token is only read for the cancellable form, so a job with a plain callback
                // needs no token entry in the map.
                CancellationToken ct = (CancellationToken)context.MergedJobDataMap["TimedJobCancellationToken"];
                cancellableDelegate(ct);
            }
            else if (timedDelegate != null)
            {
                timedDelegate();
            }
        }
    }
}
