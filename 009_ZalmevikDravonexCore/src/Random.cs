using System;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// One process-wide random source, safe to call from any thread.
    /// </summary>
    public sealed class Random
    {
        private static readonly Random s_instance = new Random();
        private readonly System.Random m_random = new System.Random();

        public static Random Instance
        {
            get { return s_instance; }
        }

        public int Next(int minValue, int maxValue)
        {
            lock (m_random)
            {
                return m_random.Next(minValue, maxValue);
            }
        }

        public int Next(int maxValue)
        {
            lock (m_random)
            {
                return m_random.Next(maxValue);
            }
        }
    }
}
