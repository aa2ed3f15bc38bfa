using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zalmevik.Dravonex.Core.Utilities
{
    /// <summary>
    /// A class to handle a set of captured counts and be able to service requests for the sum of the queued counts and
    /// a weighted-average of these counts. Assumes that the caller is owning the process of dequeuing counts that are
    /// older than the axed-set retention point; otherwise, the weighted average will return as though the queue is not
    /// filled, emphasizing the recent counts.
    /// 
    /// The weighted average computation creates a (x \ (x + x/2 + x/4 ... x/2^n)) weighting for the earliest
    /// accumulator where "n" is the number of accumulators in the queue.  As long as the queue is full when the weighted
    /// average is calculated, the weighting of the earliest accumulator will be equal to (x \ ((2^m)-1))) where "m"
    /// equals the maximum number of accumulators. As a result, for example with m=8, the most-recent bucket is weighted
    /// ~50%, the next bucket is weighted 25%, the next 12%, etc...; but the last accumulator placed on the queue will
    /// be weighted less than 1%. Debugging shows this weighting with the default settings of Period=1m and MaxAccumulation=15.
    /// With these settings, the most recent count is weighted more than 25% of the sum of all counts.
    /// </summary>
    public class TimeBucketedCounts : IDisposable
    {
        public const int MAX_ACCUMULATORS_DEFAULT = 15;
        public static readonly TimeSpan ACCUMULATOR_DURATION_DEFAULT = TimeSpan.FromMinutes(1);
        /// <summary>
        /// The constructor rejects any bucket duration shorter than this.
        /// </summary>
        private static readonly TimeSpan s_minAccumulatorDuration = TimeSpan.FromSeconds(1);
        private static readonly ILogger Logger = CoreLogger.GetLogger("TimeBucketCounts");
        private readonly Queue<Accumulator> m_accumulatorQueue;
        private readonly int m_maxAccumulators;
        /// <summary>
        /// Recursion support lets AccumulatorChange handlers, which run under the write lock, read
        /// Sum, Average or WeightedAverage or call Add on the same thread.
        /// </summary>
        private readonly ReaderWriterLockSlim m_completedCountQueueRWLock =
            new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// With 15 buckets this is 1 / (2 - 2^-14), just over 0.5.
        /// </summary>
        private readonly double m_startingWeightWhenMaxAccumulators;
        private readonly bool m_useAverageOfAccumulatorValues;
        private Accumulator m_currentAccumulator = new Accumulator();
        private bool m_disposed;
        private int? m_runningAverage;
        private int? m_runningSum;
        private int? m_runningWeightedAverage;
        private Timer m_trimTimer;
        /// <summary>
        /// Set the first time the queue reaches its maximum and never cleared, since every later
        /// tick leaves the queue full.
        /// </summary>
        private bool m_useFilledStartingWeight;

        /// <summary>
        /// The constructor; note that the default is to use double precision in scaling the counts in the weighted
        /// average.
        /// </summary>
        /// <param name="useAverageOfAccumulatorValues">if true, then the value in the accumulator is divided by the
        /// number of samples to get the primary value.</param>
        public TimeBucketedCounts(bool useAverageOfAccumulatorValues = false) :
            this(ACCUMULATOR_DURATION_DEFAULT, MAX_ACCUMULATORS_DEFAULT, useAverageOfAccumulatorValues)
        {
        }

        /// <summary>
        /// The constructor; note that the default is to use double precision in scaling the counts in the weighted
        /// average.
        /// </summary>
        /// <param name="useAverageOfAccumulatorValues">if true, then the value in the accumulator is divided by the
        /// number of samples to get the primary value.</param>
        public TimeBucketedCounts(int maxAccumulators, bool useAverageOfAccumulatorValues = false) :
            this(ACCUMULATOR_DURATION_DEFAULT, maxAccumulators, useAverageOfAccumulatorValues)
        {
        }

        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="useAverageOfAccumulatorValues">if true, then the value in the accumulator is divided by the
        /// number of samples to get the primary value.</param>
        public TimeBucketedCounts(TimeSpan accumulatorDuration, int maxAccumulators,
            bool useAverageOfAccumulatorValues = false)
        {
            //verify parameters -- the primary constructor is the only used entry
            if ((accumulatorDuration < s_minAccumulatorDuration) || (maxAccumulators <= 0))
            {
                throw new ArgumentException(
                    "The maximum number of accumulators must be greater than zero and the duration of each accumulator must be greater than" +
                    $" or equal to {s_minAccumulatorDuration.TotalSeconds} second{(s_minAccumulatorDuration == TimeSpan.FromSeconds(1) ? string.Empty : "s")}.");
            }

            //initialize properties
            m_useAverageOfAccumulatorValues = useAverageOfAccumulatorValues;
            m_maxAccumulators = maxAccumulators;

            //reserve space for the queued accumulator values
            m_accumulatorQueue = new Queue<Accumulator>(m_maxAccumulators);

            //compute the starting weight when the queue is filled
            m_startingWeightWhenMaxAccumulators = ComputeStartingWeight(m_maxAccumulators);

            //start the timer to enqueue newly-produced counts
            m_trimTimer = new Timer(AddCurrentToCompletedAccumulators, null,
                accumulatorDuration /* duration fifo remains unfilled */,
                accumulatorDuration /* duration between trim events */
            );
        }

        /// <summary>
        /// Only completed buckets count. The bucket still filling is left out until the timer
        /// closes it, and the result is cached until the next tick.
        /// </summary>
        public int Average =>
            DoWithReadLock(() =>
            {
                if (!m_accumulatorQueue.Any()) return 0;
                if (!m_runningAverage.HasValue)
                {
                    // With per-bucket averaging, integer division is used: Value 7 over 2 samples
                    // gives 3. A bucket with no samples gives 0 but still counts in the mean. The
                    // final cast truncates toward zero.
                    m_runningAverage = (int)m_accumulatorQueue.Average(accumulator =>
                       m_useAverageOfAccumulatorValues
                           ? (accumulator.Samples == 0) ? 0 : accumulator.Value / accumulator.Samples : accumulator.Value
                       );
                }

                return m_runningAverage.Value;
            });

        /// <summary>
        /// Totals the raw Value of each bucket even when per-bucket averaging is on.
        /// </summary>
        public int Sum =>
            DoWithReadLock(() =>
            {
                if (!m_accumulatorQueue.Any())
                {
                    return 0;
                }

                if (!m_runningSum.HasValue)
                {
                    m_runningSum = m_accumulatorQueue.Sum(accumulator => accumulator.Value);
                }

                return m_runningSum.Value;
            });

        public int WeightedAverage
        {
            get
            {
                return DoWithReadLock(() =>
                {
                    if (m_runningWeightedAverage == null)
                    {
                        if (!m_accumulatorQueue.Any())
                        {
                            return 0;
                        }


                        double weight;
                        if (m_useFilledStartingWeight)
                        {
                            weight = m_startingWeightWhenMaxAccumulators;
                        }
                        else
                        {
                            // Until the queue fills, the weights come from the buckets present, so
                            // they still add to 1; with 3 buckets they are about 0.571, 0.286 and
                            // 0.143.
                            weight = ComputeStartingWeight(m_accumulatorQueue.Count);
                        }

                        double weightedSum = 0;
                        var accumulatorQueueReverse = m_accumulatorQueue.ToList();

                        // The queue yields the oldest bucket first; reversing it gives the newest
                        // bucket the largest weight.
                        accumulatorQueueReverse.Reverse();

                        foreach (var accumulator in accumulatorQueueReverse)
                        {
                            var numberOfSamples = m_useAverageOfAccumulatorValues
                                ? (accumulator.Samples == 0) ? 0 : accumulator.Value / accumulator.Samples
                                : accumulator.Value;
                            weightedSum += numberOfSamples * weight;
                            // Each older bucket gets half the weight of the bucket after it.
                            weight /= 2;
                        }

                        m_runningWeightedAverage = (int)weightedSum;
                    }

                    return m_runningWeightedAverage.Value;
                });
            }
        }

        public event EventHandler<EventArgs> AccumulatorChange;

        /// <summary>
        /// Increment the current accumulator count.
        /// </summary>
        /// <param name="val"></param>
        public void Add(int val)
        {
            AddBase(val);
        }

        public void Add(TimeSpan val)
        {
            // Fractions of a millisecond are dropped, so 2.9 ms adds 2.
            AddBase((int) val.TotalMilliseconds);
        }

        private void AddBase(int val)
        {
            // A read lock is enough here because Interlocked keeps concurrent adds correct against
            // each other. The timer's write lock keeps adds out while the bucket is swapped, so no
            // add lands in a bucket that is already queued.
            DoWithReadLock(() =>
            {
                Interlocked.Increment(ref m_currentAccumulator.Samples);
                Interlocked.Add(ref m_currentAccumulator.Value, val);
            });
        }

        private void DoWithReadLock(Action action)
        {
            // After disposal the lock is gone, so the call does nothing and reads return default
            // values (0 for the properties).
            if (m_disposed) return;

            m_completedCountQueueRWLock.EnterReadLock();
            try
            {
                action();
            }
            finally
            {
                m_completedCountQueueRWLock.ExitReadLock();
            }
        }

        private T DoWithReadLock<T>(Func<T> func)
        {
            if (m_disposed) return default(T);

            m_completedCountQueueRWLock.EnterReadLock();
            try
            {
                return func();
            }
            finally
            {
                m_completedCountQueueRWLock.ExitReadLock();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Increment()
        {
            Add(1);
        }

        protected virtual void Dispose(bool disposing)
        {
            Logger.DebugFormat("Disposing of object: {0}", GetHashCode());

            // This check comes after the log call, so every repeat call is still logged.
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                try
                {
                    m_trimTimer.Dispose();
                }
                catch
                {
                }

                try
                {
                    m_completedCountQueueRWLock.Dispose();
                }
                catch
                {
                }
            }

            m_disposed = true;
        }

        /// <summary>
        /// Sums 1 + 1/2 + 1/4 ... over n terms and returns the reciprocal, so n weights halving
        /// from the result add up to 1: n=1 gives 1, n=2 gives 2/3, n=3 gives 4/7. Callers only
        /// pass counts above zero.
        /// </summary>
        private static double ComputeStartingWeight(int numberOfAccumulators)
        {
            double weight = 1;
            double sumOfAccumulatorWeights = 0;
            for (int accumulatorNumber = 0; accumulatorNumber < numberOfAccumulators; accumulatorNumber++)
            {
                sumOfAccumulatorWeights += weight;
                weight /= 2;
            }

            //     (1 / 2^n) / ((1 / 2^n) + (1 / 2^n-1) + ... 1 / 2^1)
            return 1 / sumOfAccumulatorWeights;
        }

        private void AddCurrentToCompletedAccumulators(object state)
        {
            if (m_disposed) return;

            // Taking the write lock waits for in-flight adds and reads, so the bucket swap and the
            // cache reset are seen together.
            try
            {
                m_completedCountQueueRWLock.EnterWriteLock();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            try
            {
                // The queue is filled before it is trimmed, so it briefly holds one bucket over
                // the maximum and drops back to exactly the maximum below.
                m_accumulatorQueue.Enqueue(m_currentAccumulator);
                m_currentAccumulator = new Accumulator();

                //reset the cached running statistics
                m_runningSum = null;
                m_runningAverage = null;
                m_runningWeightedAverage = null;

                //once the accumulator queue hits its max, write out starting weights based on that max
                if (m_accumulatorQueue.Count >= m_maxAccumulators)
                {
                    m_useFilledStartingWeight = true;
                    if (m_accumulatorQueue.Count > m_maxAccumulators)
                    {
                        m_accumulatorQueue.Dequeue();
                    }
                }

                // Raised while the write lock is held, so adds and reads from other threads wait
                // until every handler returns. The event args are null.
                AccumulatorChange?.Invoke(this, null);
            }
            finally
            {
                m_completedCountQueueRWLock.ExitWriteLock();
            }
        }

        #region Nested type: Accumulator

        private class Accumulator
        {
            public int Samples;
            public int Value;
        }

        #endregion
    }
}
