using System;
using System.Threading;
using Quartz;
using Quartz.Impl;
using Xunit;
using Zalmevik.Dravonex.Helpers.Quartz;

namespace Security.Tests.Dravonex
{
    /// <summary>
    /// 012 BackgroundJobManager on the process' default Quartz scheduler, as the connector's services use it.
    /// </summary>
    public class BackgroundJobTests
    {
        private static IScheduler StartedScheduler()
        {
            IScheduler scheduler = new StdSchedulerFactory().GetScheduler();
            scheduler.Start();
            return scheduler;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void InfiniteJob_RepeatsUntilStopped()
        {
            int runs = 0;
            using (var manager = new BackgroundJobManager(StartedScheduler(), "repeat-test"))
            {
                manager.AddInfiniteJob("tick", TimeSpan.FromMilliseconds(200), () => Interlocked.Increment(ref runs));

                Assert.True(WaitFor(() => runs >= 2));

                manager.StopJob("tick");
                // A fire already handed to the thread pool may still run.
                Thread.Sleep(1000);
                int afterStop = runs;
                Thread.Sleep(1000);
                Assert.Equal(afterStop, runs);
            }
        }

        [Fact]
        public void Dispose_CancelsTheTokenOfCancellableJobs()
        {
            CancellationToken seen = default(CancellationToken);
            var ran = new ManualResetEventSlim();
            var manager = new BackgroundJobManager(StartedScheduler(), "cancel-test");
            manager.AddInfiniteJob("work", TimeSpan.FromMinutes(5), DateTime.UtcNow, token =>
            {
                seen = token;
                ran.Set();
            });

            Assert.True(ran.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(seen.IsCancellationRequested);
            Assert.Contains(manager.ListScheduledJobs(), job => (string)job["Name"] == "work" && job.ContainsKey("Cancellable"));

            manager.Dispose();

            Assert.True(seen.IsCancellationRequested);
        }
    }
}
