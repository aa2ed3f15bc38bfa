/*
 * Runs a caller-supplied update function on a one-shot timer and reschedules it from the interval
 * the function returns. State guarded by m_stateLock records whether a run is in progress and
 * whether another was requested. A request that arrives mid-run makes the same thread loop once
 * more, so runs never overlap. RequestRun asks for a prompt run without waiting, ChangeUpdateTime
 * overrides the next delay, and Execute asks for a run and blocks until one finishes. A returned
 * zero reuses the previous interval, and an infinite interval leaves the timer unset.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalmevik.Garratia;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public class RegularUpdateHandle : IDisposable
    {
        private readonly Func<TimeSpan> m_updateFunc;
        private readonly object m_stateLock = new object();
        private Timer m_timer;
        private bool m_disposed;

        /// <summary>
        /// int.MaxValue means no run is in progress on any thread.
        /// </summary>
        private int m_timerThread = int.MaxValue;
        private bool m_isRunning = false;
        private bool m_isRequested = false;
        /// <summary>
        /// Starts infinite, so if the first run returns zero, nothing is scheduled afterwards.
        /// </summary>
        private TimeSpan m_previousInternval = Zalmevik.Garratia.Utilities.TimeSpanInfinite;
        private TimeSpan m_nextInterval = TimeSpan.Zero;
        /// <summary>
        /// Events for callers blocked in Execute. Run takes the whole list at the start of a pass
        /// and signals it after the update function returns.
        /// </summary>
        private List<ManualResetEventSlim> m_resetList = null;

        public RegularUpdateHandle(Func<TimeSpan> updateFunc)
        {
            m_updateFunc = updateFunc;
            // This constructor leaves the timer with an infinite due time, so nothing runs until
            // SetTimer is called.
            m_timer = new Timer(obj => Run());
        }

        ~RegularUpdateHandle()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;
            if (disposing)
            {
                lock (m_stateLock)
                {
                    if (m_timer != null)
                    {
                        m_timer.Dispose();
                        m_timer = null;
                    }
                }
            }

            m_disposed = true;
        }

        public void RequestRun()
        {
            lock (m_stateLock)
            {
                InternalSetInvoke(TimeSpan.Zero);
            }
        }

        public void ChangeUpdateTime(TimeSpan nextInterval)
        {
            lock (m_stateLock)
            {
                InternalSetInvoke(nextInterval);
            }
        }

        public void Execute()
        {
            // if the same thread as timer thread, no need to run it
            if (m_timerThread == Thread.CurrentThread.ManagedThreadId)
                return;

            var reset = new ManualResetEventSlim(false);
            lock (m_stateLock)
            {
                if (m_resetList == null)
                    m_resetList = new List<ManualResetEventSlim>();
                // The event is registered under the lock before the run is requested, so the run
                // that picks up the list is guaranteed to see it.
                m_resetList.Add(reset);

                InternalSetInvoke(TimeSpan.Zero);
            }

            reset.Wait();
            reset.Dispose();
        }

        /// <summary>
        /// The caller must hold m_stateLock. During a run, a zero delay marks a rerun and a nonzero
        /// delay replaces the next interval. When idle, a nonzero delay sets the timer, and a zero
        /// delay sets it only once until the run starts.
        /// </summary>
        private void InternalSetInvoke(TimeSpan defer)
        {
            if (m_isRunning && defer == TimeSpan.Zero)
            {
                m_isRequested = true;
            }
            else if (m_isRunning)
            {
                m_nextInterval = defer;
            }
            else if (defer != TimeSpan.Zero)
            {
                SetTimer(defer);
            }
            else if (!m_isRequested)
            {
                m_isRequested = true;
                SetTimer(defer);
            }
        }

        private void Run()
        {
            m_timerThread = Thread.CurrentThread.ManagedThreadId;

            bool isRetry = true;
            while (isRetry)
            {
                List<ManualResetEventSlim> resetList = null;
                lock (m_stateLock)
                {
                    resetList = m_resetList;
                    m_isRunning = true;
                    // The request flag is cleared before the function runs, so any request made
                    // during the run leads to another pass.
                    m_isRequested = false;
                    m_resetList = null;
                }

                var nextTime = TimeSpan.Zero;
                try
                {
                    nextTime = m_updateFunc();
                }
                catch (Exception e)
                {
                    // An exception leaves nextTime at zero, which CheckRetry treats as reusing the
                    // previous interval.
                    Cfw.Log.Verbose("Throw exception in update function {0}", e);
                }

                if (resetList != null)
                    resetList.ForEach(x => x.Set());

                isRetry = CheckRetry(nextTime);
            }

            m_timerThread = int.MaxValue;
        }

        /// <summary>
        /// Returning true keeps m_isRunning set and loops Run immediately. For example, a function
        /// returning zero with no override and a previous interval of 30 s reschedules at 30 s.
        /// </summary>
        private bool CheckRetry(TimeSpan nextTime)
        {
            lock (m_stateLock)
            {
                if (m_isRequested)
                    return true;

                // An interval from ChangeUpdateTime during the run wins over the function's result
                // and is used only once.
                nextTime = m_nextInterval != TimeSpan.Zero ? m_nextInterval : nextTime;
                m_nextInterval = TimeSpan.Zero;

                nextTime = nextTime == TimeSpan.Zero ? m_previousInternval : nextTime;
                if (nextTime != Zalmevik.Garratia.Utilities.TimeSpanInfinite)
                {
                    m_previousInternval = nextTime;
                    SetTimer(nextTime);
                }

                m_isRunning = false;
                return false;
            }
        }

        private void SetTimer(TimeSpan next)
        {
            if (m_timer != null)
                m_timer.Change(next, Zalmevik.Garratia.Utilities.TimeSpanInfinite);
        }
    }
}
