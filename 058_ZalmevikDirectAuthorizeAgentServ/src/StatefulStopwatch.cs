/*
 * Defines stopwatches that turn a stream of events into an elapsed time for the grace period
 * handler. They report TimeSpan.MaxValue while no grace period runs, so the key is treated as out
 * of grace. Each Action call returns whether the owner should keep the stopwatch or drop it. One
 * implementation starts, restarts or stops on request. The other follows lock and screensaver
 * events through a small state machine, using a second stopwatch to hold back the reading for a
 * short window after the screensaver ends.
 */
using System;
using System.Diagnostics;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Base for the stopwatch types: the handler reads Elapsed and applies Action while it holds
    /// its own lock.
    /// </summary>
    public abstract class IStatefulStopwatchType<ActionType>
    {
        public abstract TimeSpan Elapsed { get; }

        public enum ActionResult
        {
            NoAction,
            // keep this
            ResetTimer,
            // remove timer
            RemoveTimer
        }

        public abstract ActionResult Action(ActionType a);
    }

    public class NonStatefulStopwatch : IStatefulStopwatchType<NonStatefulStopwatch.Actions>
    {
        Stopwatch m_stopWatch = new Stopwatch();
        public NonStatefulStopwatch()
        {
            m_stopWatch.Stop();
        }

        public override TimeSpan Elapsed
        {
            get
            {
                lock (m_stopWatch)
                {
                    if (m_stopWatch.IsRunning)
                    {
                        return m_stopWatch.Elapsed;
                    }
                    else
                    {
                        // Returns MaxValue while stopped, so an entry whose timer was never
                        // started is never in grace.
                        return TimeSpan.MaxValue;
                    }
                }
            }
        }

        public enum Actions
        {
            StartTimer,
            RestartTimerIfRunning,
            StopTimer
        }

        public override ActionResult Action(Actions a)
        {
            switch (a)
            {
                // Restarts from zero only when the timer is running. A stopped timer stays
                // stopped, so this action cannot begin a grace period.
                case Actions.RestartTimerIfRunning:
                    lock (m_stopWatch)
                    {
                        if (m_stopWatch.IsRunning)
                        {
                            m_stopWatch.Reset();
                            m_stopWatch.Start();
                        }
                    }
                    return ActionResult.NoAction;

                case Actions.StartTimer:
                    lock (m_stopWatch)
                    {
                        // Starting an already running stopwatch has no effect, so repeated
                        // StartTimer calls keep the original start point.
                        m_stopWatch.Start();
                    }
                    return ActionResult.NoAction;

                case Actions.StopTimer:
                    lock (m_stopWatch)
                    {
                        // Reset clears the reading, and returning RemoveTimer lets the handler
                        // drop the entry.
                        m_stopWatch.Stop();
                        m_stopWatch.Reset();
                    }
                    return ActionResult.RemoveTimer;

                default:
                    return ActionResult.NoAction;
            }
        }
    }

    public class LockScreenStatefulStopwatch : IStatefulStopwatchType<LockScreenStatefulStopwatch.Actions>
    {
        public enum Actions
        {
            MachineLocked,
            MachineUnlocked,
            Screensaveractivated,
            Screensaverdeactivated
        }
        public enum State
        {
            UserLogOn,
            UserLocked,
            UserScreensaverOn,
            UserScreensaverOff
        }

        Stopwatch m_GracePeriodTimer = new Stopwatch();
        Stopwatch m_PendingstopGracePeriodTimer = new Stopwatch();
        /// <summary>
        /// Length of the window after the screensaver ends during which Elapsed reports MaxValue.
        /// </summary>
        TimeSpan m_PendingStopLimit = TimeSpan.FromSeconds(1);
        State m_CurrentState = State.UserLocked;
        object m_locker = new object();

        public LockScreenStatefulStopwatch()
        {
            // The field starts as UserLocked, but the constructor overrides it, so each new
            // instance begins in UserLogOn.
            this.m_CurrentState = State.UserLogOn;
        }

        // Property used for test
        public State CurrentState
        {
            get
            {
                return m_CurrentState;
            }
        }

        public override TimeSpan Elapsed
        {
            get
            {
                lock (m_locker)
                {
                    var ret = TimeSpan.MaxValue;
                    if (m_GracePeriodTimer.IsRunning) //m_GracePeriodTimer started by locked and screensaver
                    {
                        // With no pending stop running, for example after MachineLocked has
                        // stopped it, the grace timer reading is returned directly.
                        if (!m_PendingstopGracePeriodTimer.IsRunning)
                        {
                            ret = m_GracePeriodTimer.Elapsed;
                        }
                        else
                        {
                            // Example: screensaver on at 0s and off at 10s. From 10s to 11s
                            // Elapsed is MaxValue; after 11s it returns the still-running grace
                            // timer again, such as 12s at the 12s mark.
                            if (m_PendingstopGracePeriodTimer.Elapsed > m_PendingStopLimit)
                            {
                                ret = m_GracePeriodTimer.Elapsed;
                            }
                        }
                    }
                    return ret;
                }
            }
        }

        //
        // elapsed time always increase.
        //
        public override ActionResult Action(Actions act)
        {
            ActionResult ret = ActionResult.NoAction;
            lock (m_locker)
            {
                switch (act)
                {
                    case Actions.MachineLocked:
                        {
                            // A timer already started by the screensaver keeps counting, so
                            // locking during the screensaver continues the same grace period
                            // instead of restarting it.
                            if (!m_GracePeriodTimer.IsRunning) // A start point grace period
                            {
                                m_GracePeriodTimer.Reset();
                                m_GracePeriodTimer.Start();
                            }
                            // Stopping the pending-stop timer cancels the short window begun by
                            // screensaver deactivation, so the grace reading is visible again.
                            m_PendingstopGracePeriodTimer.Stop();
                            this.m_CurrentState = State.UserLocked;

                        }
                        break;
                    case Actions.MachineUnlocked:
                        {
                            // stop timer
                            {
                                // Stopping both timers makes Elapsed report MaxValue, and
                                // RemoveTimer below also lets the handler drop the entry.
                                m_PendingstopGracePeriodTimer.Stop();
                                m_GracePeriodTimer.Stop();
                            }
                            this.m_CurrentState = State.UserLogOn;
                            ret = ActionResult.RemoveTimer;
                        }
                        break;
                    case Actions.Screensaveractivated:
                        {
                            switch (this.m_CurrentState)
                            {
                                // Activation while locked or while the screensaver is already on
                                // is ignored, so a running grace period is not reset.
                                case State.UserLogOn:
                                case State.UserScreensaverOff:
                                    {
                                        // start grace period if CurrentState == LogOn
                                        //                    or CurrentState == ScreensaverOff
                                        {
                                            m_GracePeriodTimer.Reset();
                                            m_GracePeriodTimer.Start();
                                        }
                                        this.m_CurrentState = State.UserScreensaverOn;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case Actions.Screensaverdeactivated:
                        {
                            switch (this.m_CurrentState)
                            {
                                case State.UserScreensaverOn:
                                    {
                                        // omit this case if LogOut/Locked after screensaver is deactivate.
                                        {
                                            // The grace timer keeps running; only the pending-stop
                                            // window begins, counting from zero.
                                            m_PendingstopGracePeriodTimer.Reset();
                                            m_PendingstopGracePeriodTimer.Start();
                                        }
                                        this.m_CurrentState = State.UserScreensaverOff;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            return ret;
        }
    }
}
