/*
 * Keeps one stopwatch per key and answers whether that key is still within a grace period. The
 * period length is read from a delegate on each check and held between a minimum and a maximum.
 * Callers feed events through Action, which creates a stopwatch for an unseen key, passes the
 * event to it, and drops the key when the stopwatch asks for removal. Every access to the
 * dictionary is serialized by locking on it. The global stopwatch only supplies tick values for
 * trace messages.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    //
    // gracePeriodSetting - A delegate to provide grace period in seconds.
    // StopwatchType - A class that implements IStatefulStopwatchType class
    // ActionType - A change type
    //
    public class GracePeriodHandler<KeyType, StopWatchType, ActionType> where StopWatchType : IStatefulStopwatchType<ActionType>, new()
    {
        public delegate TimeSpan GetGracePeriodSettingHandler();
        static readonly TimeSpan PendingStopLimit = TimeSpan.FromSeconds(1);
        Dictionary<KeyType, StopWatchType> m_sessionContainers;
        GetGracePeriodSettingHandler m_gracePeriodSetting = null;
        TimeSpan m_maxGracePeriod;
        TimeSpan m_minGracePeriod;
        Stopwatch m_globalStopwatch = new Stopwatch();
        public GracePeriodHandler(GetGracePeriodSettingHandler gracePeriodSetting, TimeSpan maxGracePeriod, TimeSpan minGracePeriod)
        {
            m_sessionContainers = new Dictionary<KeyType, StopWatchType>();
            m_gracePeriodSetting = gracePeriodSetting;
            m_maxGracePeriod = maxGracePeriod;
            m_minGracePeriod = minGracePeriod;
            m_globalStopwatch.Start();
        }
        private TimeSpan GracePeriod
        {
            get
            {
                // The setting is clamped: with a 10s setting, a 5s maximum and a 1s minimum, the
                // period is 5s. Without a delegate the period is zero, and since Elapsed is never
                // negative, no key is ever in grace.
                if (null != m_gracePeriodSetting)
                {
                    var time = m_gracePeriodSetting();
                    if (time > m_maxGracePeriod)
                        return m_maxGracePeriod;
                    else if (time < m_minGracePeriod)
                        return m_minGracePeriod;
                    return time;
                }
                else
                    return TimeSpan.FromSeconds(0.0);
            }
        }

        public TimeSpan GetRemainingGracePeriod(KeyType key)
        {
            lock (m_sessionContainers)
            {
                if (m_sessionContainers.ContainsKey(key))
                {
                    // The result goes negative once the period has passed: a 30s period with 45s
                    // elapsed gives -15s.
                    return GracePeriod - m_sessionContainers[key].Elapsed;
                }
            }
            return TimeSpan.FromMilliseconds(0);
        }

        public TimeSpan GetRemainingGracePeriod(Func<KeyType, bool> select)
        {
            lock (m_sessionContainers)
            {
                // Returns the largest remaining time among matching keys. The zero seed means the
                // result is never below zero, and it is zero when no key matches.
                return m_sessionContainers.Where(key => select(key.Key)).Select(x => GracePeriod - x.Value.Elapsed).Aggregate(TimeSpan.FromMilliseconds(0), (a, b) => (a > b ? a : b));
            }
        }

        public bool IsInGracePeriod(KeyType key)
        {
            bool ret = false;
            lock (m_sessionContainers)
            {
                if (m_sessionContainers.ContainsKey(key))
                {
                    // A stopped stopwatch reports TimeSpan.MaxValue, which is never below the
                    // period, so such a key counts as out of grace.
                    ret = (m_sessionContainers[key].Elapsed < GracePeriod);
                }
            }
            TraceLog("Check: Is In Grace Period for key {0}, Current Tick {1}, Grace Period {2}, result {3}", key, m_globalStopwatch.ElapsedMilliseconds, GracePeriod, ret);
            return ret;
        }

        //
        // Start/Update/Remove a grace period
        //
        public void Action(KeyType key, ActionType action)
        {
            lock (m_sessionContainers)
            {
                // An unseen key gets a fresh stopwatch before the event is applied. Even an event
                // that makes the stopwatch ask for removal therefore creates the entry and then
                // drops it.
                if (false == m_sessionContainers.ContainsKey(key))
                {
                    m_sessionContainers.Add(key, new StopWatchType());
                }
                TraceLog("Action: key {0} on action: {1}, current tick {2}", key, action, m_globalStopwatch.ElapsedMilliseconds);
                if (m_sessionContainers[key].Action(action) == IStatefulStopwatchType<ActionType>.ActionResult.RemoveTimer)
                {
                    TraceLog("Action: key {0}, timer removed.", key);
                    m_sessionContainers.Remove(key);
                }
            }
        }

        public void Action(Func<KeyType, bool> select, ActionType action)
        {
            lock (m_sessionContainers)
            {
                // Matching keys are copied to a list first so entries can be removed inside the
                // loop. Unlike the single-key overload, no new entries are created here.
                var keys = m_sessionContainers.Select(x => x.Key).Where(select).ToList();
                foreach (var key in keys)
                {
                    TraceLog("Action: key {0} on action: {1}, current tick {2}", key, action, m_globalStopwatch.ElapsedMilliseconds);
                    if (m_sessionContainers[key].Action(action) == IStatefulStopwatchType<ActionType>.ActionResult.RemoveTimer)
                    {
                        TraceLog("Action: key {0}, timer removed.", key);
                        m_sessionContainers.Remove(key);
                    }
                }
            }
        }

        //
        // two shot of actions:
        //      if key is in gracePeriod then take action 1
        //      otherwise, take action 2
        //
        public bool CheckAndAction(KeyType key, ActionType actionIfCheckSuccess, ActionType actionIfCheckFailure)
        {
            // The check and the action take the lock separately, so another thread's action can
            // run between them.
            var ret = IsInGracePeriod(key);
            if (ret)
            {
                Action(key, actionIfCheckSuccess);
            }
            else
            {
                Action(key, actionIfCheckFailure);
            }
            return ret;
        }

        public void RemoveAll()
        {
            lock (m_sessionContainers)
            {
                m_sessionContainers.Clear();
            }
            TraceLog("Remove all timers.");
        }

        public void Remove(KeyType key)
        {
            lock (m_sessionContainers)
            {
                if (m_sessionContainers.ContainsKey(key))
                {
                    m_sessionContainers.Remove(key);
                }
            }
            TraceLog("Remove: Key {0}", key);
        }
        public void Remove(Func<KeyType, bool> select)
        {
            lock (m_sessionContainers)
            {
                var removedList = m_sessionContainers.Select(x => x.Key).Where(select).ToList();
                foreach (var key in removedList)
                {
                    m_sessionContainers.Remove(key);
                }
                TraceLog("Remove: Cnt {0}", removedList.Count());
            }
        }

        private void TraceLog(string format, params object[] param)
        {
            // Each message is prefixed with the runtime type's full name, so traces from different
            // handler instantiations can be told apart.
            Zalmevik.Garratia.Log.Trace("{0}:{1}", this.GetType().FullName, String.Format(format, param));
        }
    }
}
