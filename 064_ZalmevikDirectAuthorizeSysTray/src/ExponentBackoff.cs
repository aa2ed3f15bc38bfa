using System;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// Retry intervals that double on each retry: the first Next() gives the initial interval, and
    /// after maxTimes doublings the interval stays where it is. Reset starts over.
    /// </summary>
    public class ExponentBackoff
    {
        private readonly TimeSpan m_initial;
        private readonly int m_maxTimes;
        private int m_times;

        public ExponentBackoff(TimeSpan initial, int maxTimes)
        {
            m_initial = initial;
            m_maxTimes = maxTimes;
        }

        public TimeSpan Next()
        {
            var interval = TimeSpan.FromTicks(m_initial.Ticks << m_times);
            if (m_times < m_maxTimes)
            {
                m_times++;
            }
            return interval;
        }

        public void Reset()
        {
            m_times = 0;
        }
    }
}
