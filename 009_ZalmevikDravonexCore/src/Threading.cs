using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Named work items on the thread pool. Each item starts and ends with a clear
    /// <see cref="ThreadContext"/>, and an exception that escapes it is logged with its name
    /// instead of taking the process down.
    /// </summary>
    public static class Threading
    {
        private static readonly ILogger s_logger = CoreLogger.GetLogger("Threading");

        public static void QueueUserWorkItem(Action action, string name)
        {
            ThreadPool.QueueUserWorkItem(state => RunNamed(action, name));
        }

        public static Task StartTask(Action action, TaskCreationOptions options, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => RunNamed(action, null), cancellationToken, options, TaskScheduler.Default);
        }

        public static void ParallelForEach<T>(IEnumerable<T> source, ParallelOptions options, Action<T> body)
        {
            Parallel.ForEach(source, options, item =>
            {
                try
                {
                    body(item);
                }
                finally
                {
                    ThreadContext.Clear();
                }
            });
        }

        /// <summary>
        /// Waits on the locked <paramref name="mutex"/> until <paramref name="condition"/> holds;
        /// the caller holds the lock, and whoever changes the state pulses it.
        /// </summary>
        public static void WaitForCondition(object mutex, Func<bool> condition)
        {
            while (!condition())
            {
                Monitor.Wait(mutex, 1000);
            }
        }

        private static void RunNamed(Action action, string name)
        {
            try
            {
                ThreadContext.Clear();
                action();
            }
            catch (Exception ex)
            {
                s_logger.ErrorFormat("Unhandled exception in work item {0}: {1}", name ?? "(task)", ex);
                if (name == null)
                    throw;
            }
            finally
            {
                ThreadContext.Clear();
            }
        }
    }
}
