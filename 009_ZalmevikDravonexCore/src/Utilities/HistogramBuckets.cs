using System.Collections.Generic;
using System.Threading;

namespace Zalmevik.Dravonex.Core.Utilities
{
    /// <summary>
    /// Class for enabling scale-out histograms for instrumentation such as "Package startup time by socket activated upstream proxy command"
    /// </summary>
    public class HistogramBuckets
    {
        /// <summary>
        /// Buckets are m_bucketSize wide from m_min, with the last bucket absorbing the remainder
        /// up to m_max.
        /// </summary>
        int m_bucketSize;
        long m_min, m_max;
        int m_numberOfBuckets;
        long[] m_counters;

        public HistogramBuckets(int bucketSize, long min, long max)
        {
            m_bucketSize = bucketSize;
            m_min = min;
            m_max = max;

            Init();
        }

        public void Add(long value)
        {
            // Values outside [min, max] are dropped, not clamped.
            if (value > m_max)
                return;
            if (value < m_min)
                return;

            // For example min 0, size 10, value 25 gives bin 2.
            int bin = (int)((value - m_min) / m_bucketSize);

            if (bin > m_numberOfBuckets - 1)
                bin = m_numberOfBuckets - 1;
            if (bin < 0)
                bin = 0;

            // Interlocked lets concurrent Add calls proceed without a lock. Reads in Get and
            // GetSparse are per-bucket, not a consistent snapshot across buckets.
            Interlocked.Increment(ref m_counters[bin]);
        }

        public void Reset()
        {
            for (int i = 0; i < m_numberOfBuckets; i++)
            {
                Interlocked.Exchange(ref m_counters[i], 0);
            }
        }

        public List<long> Get()
        {
            var list = new List<long>();
            for (int i = 0; i < m_numberOfBuckets; i++)
            {
                list.Add(Interlocked.Read(ref m_counters[i]));
            }
            return list;
        }

        /// <summary>
        /// Return a sparse list of buckets that contain at least one value.
        /// </summary>
        /// <returns>Dictionary mapping bucket index to count that contain at least one value</returns>
        public Dictionary<int, long> GetSparse()
        {
            var dict = new Dictionary<int,long>();
            for (var i = 0; i < m_numberOfBuckets; i++)
            {
                var value = Interlocked.Read(ref m_counters[i]);
                if (value > 0)
                    dict.Add(i, value);
            }
            return dict;
        }

        private void Init()
        {
            // With min 0, max 100 and size 10 this gives 11 buckets, the last holding only 100. A
            // bucketSize of 0 throws DivideByZeroException.
            m_numberOfBuckets = (int)((m_max - m_min) / m_bucketSize) + 1;
            m_counters = new long[m_numberOfBuckets];

            for (int i = 0; i < m_numberOfBuckets; i++)
            {
                m_counters[i] = 0;
            }
        }
    }
}
