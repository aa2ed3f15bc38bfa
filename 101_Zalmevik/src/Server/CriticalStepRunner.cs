using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Common;
using log4net;

namespace Zalmevik.Server
{
    /// <summary>
    /// Coordinates one critical step against a deadline. The step may start only once, and only
    /// before Start stops waiting. The step's result may be set only once, and later sets are
    /// ignored. All state is guarded by m_lock.
    /// </summary>
    public class CriticalStepRunner<T> where T : class
    {
        bool m_abort = false;
        T m_result = null;
        CriticalStepState m_criticalStepStage = CriticalStepState.NotStarted;
        private static ILog s_logger = LogManager.GetLogger("CriticalStepRunner");

        public delegate T CriticalStepResultHandler(CriticalStepState state, T currentResult, Exception exceptionInRunning);
        private CriticalStepResultHandler m_resultHandler;
        private TimeSpan m_marginTime;

        private object m_lock = new object();

        public CriticalStepRunner(CriticalStepResultHandler resultHandler, TimeSpan marginTime)
        {
            this.m_resultHandler = resultHandler;
            this.m_marginTime = marginTime;
        }

        /// <summary>
        /// Called from inside the action. It returns false once Start has given up waiting, so the
        /// caller must then skip the critical work. Calling it a second time throws.
        /// </summary>
        public bool StartCriticalStep()
        {
            // Debug-only delays around the stage change, used to widen race windows in tests. An
            // empty setting parses to zero, which means no delay.
            TimeSpan startStepDelayBefore = CommonHelper.ParseTime(Settings.GetString("Debug.CPS.CriticalStep.Delay.Before", ""), TimeSpan.Zero);
            if (startStepDelayBefore > TimeSpan.Zero)
            {
                s_logger.DebugFormat("Delaying for time {0} in StartCriticalStep (before) in debug mode.", startStepDelayBefore);
                Thread.Sleep(startStepDelayBefore);
            }
            lock (m_lock)
            {
                if (this.m_abort)
                {
                    return false;
                }
                // Moving from NotStarted to Started happens exactly once, inside the lock, so it
                // cannot race with Start setting m_abort.
                if (this.m_criticalStepStage != CriticalStepState.NotStarted) throw new Exception("Internal error. m_criticalStepStage should be NotStarted");

                m_criticalStepStage = CriticalStepState.Started;
            }

            TimeSpan startStepDelayAfter = CommonHelper.ParseTime(Settings.GetString("Debug.CPS.CriticalStep.Delay.After", ""), TimeSpan.Zero);
            if (startStepDelayAfter > TimeSpan.Zero)
            {
                s_logger.DebugFormat("Delaying for time {0} in StartCriticalStep (after) in debug mode.", startStepDelayAfter);
                Thread.Sleep(startStepDelayAfter);
            }

            return true;
        }

        /// <summary>
        /// Done means the result is Set and you can get correct result
        /// </summary>
        public bool Done { get { lock (m_lock) { return m_result != null; } } }

        /// <summary>
        /// InProgress means it has started and result is not done. So the result (if any) just indicate the previous critical result
        /// </summary>
        public bool InProgress { get { lock (m_lock) { return this.m_criticalStepStage == CriticalStepState.Started; } } }

        /// <summary>
        /// May get result before Done (if the critical step is already finished and result set), so use Done to make sure the result is ready
        /// </summary>
        public T Result { get { lock(m_lock) { return m_result; } } }

        public void SetCriticalStepResult(T result)
        {
            lock (m_lock)
            {
                // First writer wins. A null result never marks the step Done, so a later non-null
                // result can still be set.
                if (m_result != null)
                {
                    s_logger.DebugFormat("Internal: SetCriticalStepResult should only be used once");
                    return ;
                }
                this.m_result = result;
                this.m_criticalStepStage = CriticalStepState.Finished;
            }
        }


        /// <summary>
        /// Start: runs <paramref name="action"/> in a task and waits for it within the remaining operation time minus the margin time.
        ///        Afterwards m_abort is set, so a critical step that has not started yet will not start any more.
        ///        The result handler then decides the outcome from the stage reached, the current result and any exception caught while waiting.
        /// </summary>
        public T Start(Action<CriticalStepRunner<T>> action)
        {
            // The margin leaves time to report a result before the surrounding operation's
            // deadline. For example, 30s remaining minus a 10s margin gives a 20s wait. If nothing
            // remains, the action never runs.
            TimeSpan effectiveTime = ProxyOperationContext.Current.RemainingTimeToRun - this.m_marginTime;
            if (effectiveTime <= TimeSpan.Zero)
            {
                return this.m_resultHandler(CriticalStepState.NotStarted, null, null);
            }

            Task action_task = ProxyOperationContext.StartTask(() => action(this), CancellationToken.None);

            Exception exceptionRunning = null;
            try
            {
                // A timeout does not cancel the task. The action may keep running, but once
                // m_abort is set it can no longer enter the critical step.
                if (action_task.Wait(effectiveTime))
                {
                    s_logger.DebugFormat("Action is waited successfully within {0}", effectiveTime);
                }
                else
                {
                    s_logger.DebugFormat("Action is timed out during waiting within {0}", effectiveTime);
                }
            }
            catch (Exception e)
            {
                // Wait wraps action failures in AggregateException. The exception is handed to the
                // handler rather than rethrown.
                exceptionRunning = e;
                s_logger.DebugFormat("Exception is caught in waiting the critical step action: {0}", e);
            }

            lock (m_lock)
            {
                // Abort and the stage snapshot are taken under one lock. The handler therefore
                // sees a stage that can no longer change from NotStarted to Started.
                this.m_abort = true;
                s_logger.DebugFormat("Critical Step runner stage: {0}, current result: {1}", m_criticalStepStage, m_result != null ? m_result.ToString() : "<None>");
                return this.m_resultHandler(this.m_criticalStepStage, this.m_result, exceptionRunning);
            }
        }
    }
}
