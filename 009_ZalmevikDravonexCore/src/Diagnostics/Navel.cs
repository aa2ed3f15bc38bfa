using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Core.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace Zalmevik.Dravonex.Core.Diagnostics
{
    [DebuggerStepThrough]
    public static class Navel
    {
        // used for ultimate flushing and termination
        private static Thread s_contemplationThread = null;

        #region sample func, sample type and sample status
        /// <summary>
        /// Replaced in Gaze with a name that includes the service logger name. Until then, warnings
        /// go to this generic logger.
        /// </summary>
        private static ILogger s_logger = CoreLogger.GetLogger("Cfw2.Core.Diagnostics.Navel");
        private static ConcurrentDictionary<string, LintBall> s_lintBalls = new ConcurrentDictionary<string, LintBall>();
        private static ConcurrentDictionary<string, LintBall> s_perfmonBalls = new ConcurrentDictionary<string, LintBall>();
        private static Func<string, LintCounterItem, string> s_evalAction = null;
        private static Action<SampleType, SampleFrequency, ConcurrentQueue<string>> s_sampleAction = null;
        private static Func<string> s_txIdFunc = null;
        private static Func<string> s_currBucketFunc = null;
        private static string s_name = null;
        private const int SAMPLE_TIME_DEFAULT = 5;

        public static string GetTxId ()
        {
            if (s_txIdFunc == null)
                return null;
            else
                return s_txIdFunc();
        }

        #endregion

        #region feature control switches

        static object s_mutex = new object();
        static bool s_running = false;

        /// <summary>
        /// Gets or sets whether Navel is running or not.
        /// </summary>
        private static bool Running
        {
            get
            {
                lock (s_mutex)
                    return s_running;
            }
            set
            {
                lock (s_mutex)
                    s_running = value;
            }
        }

        /// <summary>
        /// Gets or Sets whether Navel Transactions tracking feature should track this thread.
        /// </summary>
        private static bool TxTrackingEnabled
        {
            get
            {
                // Per-thread state defaults to false. Tracking applies only when AllowTxTracking
                // is on, a tx id function was supplied to Gaze, and this thread opted in.
                if (Navel.AllowTxTracking && s_txIdFunc != null)
                    return ThreadContext.Value("C.C.C.D.Navel.TxTrack", () => false);
                else
                    return false;
            }
            set
            {
                ThreadContext.Set("C.C.C.D.Navel.TxTrack", value);
            }
        }

        /// <summary>
        /// This method should be invoked to track this thread's transaction level statistics. 
        /// Invoking this method will enable transaction level tracking statistics for Navel but only for the 
        /// invoking thread. 
        /// This method has no impact on any of the other threads the are not the same as the Invoking thread. 
        /// 
        /// Note: It is expected that once the feature is enabled on a thread it will remain enabled for 
        /// the execution duration of the thread.
        /// </summary>
        public static void EnableTxTrackingFromThisThread ()
        {
            if (GazingEnabled && AllowTxTracking)
                TxTrackingEnabled = true;
        }

        /// <summary>
        /// This method should be invoked to disable the tracking of transaction level statistics by Navel on the Current
        /// thread. 
        /// This method should rarely be used.
        /// </summary>
        public static void DisableTxTrackingFromThisThread()
        {
            TxTrackingEnabled = false;
        }

        /// <summary>
        /// This method should be invoked to check whether Transaction level tracking by Navel has been turned on by
        /// using the <see cref="Navel.EnableTxTrackingFromThisThread"/> method.
        /// </summary>
        /// <returns></returns>
        public static bool IsTxTrackingEnabledOnThisThread ()
        {
            return GazingEnabled && TxTrackingEnabled;
        }

        public static bool GazingEnabled { get; set; }
        public static int PerfCounterIntervalSeconds { get; set; }
        public static int StandardSampleIntervalMinutes { get; set; }
        public static int EvalOutterThreadParallelism { get; set; }
        public static int EvalInnerThreadParallelism { get; set; }
        public static bool VerboseLogging { get; set; }
        public static bool AllowTxTracking { get; set; }

        static Navel()
        {
            GazingEnabled = CoreSettingsManager.GetSetting("Navel.GazingEnabled", true);
            PerfCounterIntervalSeconds = CoreSettingsManager.GetSetting("NavelPerfDropIncrementSeconds", 15);
            StandardSampleIntervalMinutes = CoreSettingsManager.GetSetting("NavelGazerTime", SAMPLE_TIME_DEFAULT);
            EvalOutterThreadParallelism = CoreSettingsManager.GetSetting("Cfw2.Navel.MaxOutterThreads", 2);
            EvalInnerThreadParallelism = CoreSettingsManager.GetSetting("Cfw2.Navel.MaxInnerThreads", 2);
            VerboseLogging = CoreSettingsManager.GetSetting("Navel.VerboseLogging", false);
            AllowTxTracking = CoreSettingsManager.GetSetting("Navel.AllowTxTracking", true);
        }
        #endregion

        #region contemplation management
        /// <summary>
        /// Called by the Services to by Navel to gather and handle all the lint snapshots and ship them to the server
        /// </summary>
        /// <param name="loggerName">Name of the Logger that Navel should use for all logging</param>
        /// <param name="sampleAction">
        /// An action that should handle each type of NavelSampleType. The Servcies are encouraged to re-evaluate
        /// which statistics of a Navel type to include in a particular sample.
        /// For Example: 
        ///     Normal Type Navel Statistics can be included every minute to gather intra-minute samples 
        /// and Perfmon Type Navel statistics can be included only at the end of the 5 minutes sample periods, because
        /// perf monitor data need not be sampled at too high a frequency.
        /// </param>
        /// <param name="evalAction">
        /// An Action method that Navel can use to evaluate each Statistic item as desired by the Services.
        /// This is typically a Serilization of the snapshot results, that Navel will then use to gather them together
        /// into a Lint Sample.
        /// </param>
        /// <param name="txIdFunc">
        /// A Func delegate that Navel can use to obtain Transaction Ids. This is typically a call to 
        /// TransactionTagger.GetAsyncTag() method. 
        /// Passing in a method that returns a null Tag means that Navel will not do per Transaction level tracking.
        /// All statistics would be accumlated in a global bucket, instead.
        /// </param>
        /// <param name="curBucketFunc">
        /// A Func delegate tha Navel can use to obtain the current Transaction Bucket that Navel should use for recording
        /// statistics at the Transaction level to which the current thread belongs.
        /// This function will be called by Navel only on the Caller thread.
        /// Passing in a method that returns a null string Tag or does not supply this method will essentially turn off
        /// transaction level statistics tracking from the Lint method invocations.
        /// Tranasction Level tracking is not on by default for either the Normal or Perfmon Lint Balls.
        /// Services can turn on Transaction tracking independently by calling on the Navel.EnableTxTrackingFromThisThread()
        /// </param>
        public static void Gaze (string loggerName, Action<SampleType, SampleFrequency, ConcurrentQueue<string>> sampleAction, Func<string, LintCounterItem, string> evalAction)
        {
            Gaze(loggerName, sampleAction, evalAction, null);
        }

        public static void Gaze(string loggerName, Action<SampleType, SampleFrequency, ConcurrentQueue<string>> sampleAction, Func<string, LintCounterItem, string> evalAction, Func<string> txIdFunc)
        {
            Gaze(loggerName, sampleAction, evalAction, txIdFunc, null);
        }

        public static void Gaze(string loggerName, Action<SampleType, SampleFrequency, ConcurrentQueue<string>> sampleAction, Func<string, LintCounterItem, string> evalAction, Func<string> txIdFunc, Func<string> curBucketFunc)
        {
            s_logger = CoreLogger.GetLogger("Cfw2.Core.Diagnostics.Navel");
            // Only the first successful call starts the thread, and later calls keep the original
            // delegates. This check is not locked, so concurrent first calls can both start a
            // thread. Nothing here checks sampleAction or evalAction for null.
            if (GazingEnabled && s_contemplationThread == null)
            {
                // Running is set before the thread starts, so the loop in Contemplate does not
                // exit on its first check.
                Running = true;
                s_sampleAction = sampleAction;
                s_evalAction = evalAction;
                s_txIdFunc = txIdFunc;
                s_currBucketFunc = curBucketFunc;
                s_name = loggerName;
                s_logger = CoreLogger.GetLogger(string.Format(@"Cfw2.Core.Diagnostics.Navel[{0}]", s_name));
                s_contemplationThread = new Thread(Contemplate);
                s_contemplationThread.Name = @"Zalmevik.Cfw2.Core.Diagnostics.NavelGazerThread";
                s_contemplationThread.IsBackground = true;
                s_contemplationThread.Start();
                s_logger.DebugFormat("Gazing started");
            }
        }

        /// <summary>
        /// Called by the Services to stop the navel gazing thread and delete all counters. Used only from within
        /// test harnesses to ensure a clean start. NEVER call this in production.
        /// </summary>
        public static void Nirvana ()
        {
            if (s_contemplationThread != null)
            {
                Running = false;
                // Blocks until the sampler finishes any in-progress sample, which can take up to a
                // full 5 s sleep.
                s_contemplationThread.Join();
                s_contemplationThread = null;
            }
        }

        /// <summary>
        /// Helps clear all the counters gathered so far. A practice for Services to follow will be to get an accurate
        /// periodic snaphot and then clear all lint counters after the snapshot has been taken.
        /// </summary>
        public static void Clear ()
        {
            // Only normal lints are cleared. Perfmon lints and the delta baselines are left
            // untouched.
            ClearLintBalls(s_lintBalls);
        }


        #region sample management
        /// <summary>
        /// used Only for Sample Mode - DO NOT CALL in Gaze Mode !!!
        /// </summary>
        public static void Sample()
        {
            // Samples run on the caller's thread with Demand frequency. They touch the same
            // counters as the sampler thread, so calling this while gazing would split per-sample
            // values between the two.
            Sample (s_lintBalls, SampleType.Normal, SampleFrequency.Demand);
            Sample (s_perfmonBalls, SampleType.Perfmon, SampleFrequency.Demand);
        }
        #endregion
        #endregion


        public static void HookupStandardProcessCounters()
        {
            if (GazingEnabled)
            {
                AddLintPerfmonCounter(@"CPU", @"Processor", @"% Processor Time", @"_Total", (pc) =>
                {
                    // "% Processor Time" is a rate counter, and its first NextValue call only
                    // primes it. The 500 ms sleep gives the second call an interval to measure.
                    // This blocks the sampling worker for half a second each time.
                    pc.NextValue();
                    Thread.Sleep(500);

                    return (long)pc.NextValue();
                });

                AddLintPerfmonCounter(@"AvailableMemory", @"Memory", @"Available MBytes");


                AddLintPerfmonCounter(@"TCPv4/ConnectionsEstablished", @"TCPv4", @"Connections Established");

                AddLintPerfmonCounter(@"WFPv4/ActiveOutboundConnections", @"WFPv4", @"Active Outbound Connections");
                AddLintPerfmonCounter(@"WFPv4/ActiveInboundConnections", @"WFPv4", @"Active Inbound Connections");

                AddMultiInstancePerfmonCounter(@"Network/BytesRecvdSec", @"Network Interface", @"Bytes Received/sec");
                AddMultiInstancePerfmonCounter(@"Network/BytesSentSec", @"Network Interface", @"Bytes Sent/sec");

                AddLintPerfmonCounterForMe(@"ProcessMemory", @"Process", @"Working Set", (pc) =>
                {
                    // Working Set is in bytes. Dividing by 1024 twice gives whole megabytes, so
                    // 157286400 bytes becomes 150.
                    return (long)(pc.NextValue() / 1024f / 1024f);
                });

                AddLintPerfmonCounterForMe(@"Threads/LogicalThreads", @".NET CLR LocksAndThreads", @"# of current logical Threads");
                AddLintPerfmonCounterForMe(@"Threads/PhysicalThreads", @".NET CLR LocksAndThreads", @"# of current physical Threads");
                AddLintPerfmonCounterForMe(@"Exceptions Thrown per sec", @".NET CLR Exceptions", @"# of Exceps Thrown / sec");
                AddLintPerfmonCounterForMe(@"Exceptions Filters per sec", @".NET CLR Exceptions", @"# of Filters / sec");
                AddLintPerfmonCounterForMe(@"Exceptions Throw to Catch Depth per sec", @".NET CLR Exceptions", @"Throw To Catch Depth / sec");
                AddLintPerfmonCounterForMe(@"Locks Contention Rate per sec", @".NET CLR LocksAndThreads", @"Contention Rate / sec");
                AddLintPerfmonCounterForMe(@"Locks Current Queue Length", @".NET CLR LocksAndThreads", @"Current Queue Length");
                AddLintPerfmonCounterForMe(@"Locks Total Contentions", @".NET CLR LocksAndThreads", @"Total # of Contentions");
            }
        }

        public static void HookupDiskCounters()
        {
            foreach (var drive in Environment.GetLogicalDrives())
            {
                // Should not monitor floppy drives via perfmon - they will pop in user's face.
                if (!drive.Trim('\\').EqualsIgnoreCase("A:") && !drive.Trim('\\').EqualsIgnoreCase("B:"))
                    AddLintPerfmonCounter($@"Free Diskspace Percent - {drive.Trim('\\')}", @"LogicalDisk", @"% Free Space", drive.Trim('\\'));
            }
        }

        public static void AddLintPerfmonCounterForMe(string lintNameBase, string category, string name)
        {
            // Process-level counters use the process name as their instance. Stripping ".exe"
            // matches that naming. When several processes share a name, perfmon gives the others
            // suffixed instances, so the counter may read a different process.
            var me = Process.GetCurrentProcess().ProcessName.Replace(@".exe", @"");
            AddLintPerfmonCounter(lintNameBase, category, name, me);
        }

        public static void AddLintPerfmonCounterForMe(string lintNameBase, string category, string name, Func<PerformanceCounter, long> eval)
        {
            if (GazingEnabled)
            {
                try
                {
                    var me = Process.GetCurrentProcess().ProcessName.Replace(@".exe", @"");
                    AddLintPerfmonCounter(lintNameBase, category, name, me, eval);
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Unable to add perfmon counter for me: {0} for lint inspection, skipping it => {1}", lintNameBase, ex);
                }
            }
        }

        public static void AddMultiInstancePerfmonCounter(string lintNameBase, string category, string name)
        {
            AddMultiInstancePerfmonCounter(lintNameBase, category, name, null);
        }

        public static void AddMultiInstancePerfmonCounter(string lintNameBase, string category, string name, string[] instances)
        {
            if (instances == null)
            {
                try
                {
                    PerformanceCounterCategory pcc = new PerformanceCounterCategory(category);
                    // Instance names are read once at registration. Interfaces that appear later
                    // are not tracked, and a missing category registers nothing.
                    instances = pcc.GetInstanceNames();               
                }
                catch (Exception) 
                {
                    s_logger.DebugFormat("Unable to get counter instances for {0} - skipping", category);
                    return;
                }
            }
            
            foreach (var instance in instances)
            {
                AddLintPerfmonCounter($@"{lintNameBase}/{instance}", category, name, instance);
            }
        }

        public static void AddLintPerfmonCounter(string lintName, string category, string name)
        {
            AddLintPerfmonCounter(lintName, category, name, null);
        }

        public static void AddLintPerfmonCounter(string lintName, string category, string name, string instance)
        {
            AddLintPerfmonCounter(lintName, category, name, instance, (pc) =>
            {
                float value = pc.NextValue();
                // Some counters report negative values when unavailable. These are recorded as 0,
                // and the fraction is truncated by the long cast.
                if (value < 0)
                {
                    return 0;
                }

                return (long)value;
            });
        }

        public static void AddLintDeltaTotalPerfmonCounter(string lintName, string category, string name)
        {
            AddLintDeltaTotalPerfmonCounter(lintName, category, name, null);
        }

        public static void AddLintDeltaTotalPerfmonCounter(string lintName, string category, string name, string instance)
        {
            // Just add the real total counter
            AddLintPerfmonCounter(lintName, category, name, instance);
            // Then add a delta total
            AddLintPerfmonCounter($"{lintName} (Delta)", category, name, instance, (pc) =>
            {
                var counterKey = $"{lintName}|{category}|{name}|{instance}";
                // The key joins lint name, category, counter name and instance, so the same
                // counter under different lint names keeps separate baselines. The first call
                // seeds 0, so the first delta equals the whole current total. For example, a total
                // of 1200 reports 1200 and the next reading of 1250 reports 50.
                var lastValue = s_diffCounterSamples.GetOrAdd(counterKey, 0);
                var currentValue = (long)pc.NextValue();
                // Perfmon totals can drop, for example after a counter resets. Clamping to the
                // last value makes the delta 0 for that sample instead of negative, and the stored
                // baseline then stays at the higher value.
                if (currentValue < lastValue)
                    currentValue = lastValue;
                var diff = currentValue - lastValue;
                s_diffCounterSamples.AddOrUpdate(counterKey, currentValue);
                return diff;
            });
        }

        static ConcurrentDictionary<string, long> s_diffCounterSamples = new ConcurrentDictionary<string, long>();

        public static void AddLintPerfmonCounter(string lintName, string category, string name, string instance, Func<PerformanceCounter, long> eval)
        {
            if (GazingEnabled)
            {
                try
                {
                    // The counter is opened read-only and captured by the consider closure, so it
                    // lives as long as the lint. A bad category, counter or instance throws here
                    // and the counter is skipped with a warning.
                    var pc = new PerformanceCounter(category, name, instance, true);
                    // Perfmon balls are keyed by the counter name, not the category. Counters that
                    // share a name, such as "Connections Established", share one ball, and their
                    // lints are told apart only by lintName. The name "Perfmon" is what the eval
                    // function receives.
                    s_perfmonBalls.GetOrAdd(name, (n) => new LintBall(@"Perfmon"))
                                  .Get(lintName, Lint.Style.Counter, (de) =>
                                  {
                                      // The eval delegate runs each time the lint is considered on
                                      // the sampler thread, not here. Exceptions from a counter
                                      // surface later and are caught per lint in
                                      // ContemplateLintBalls.
                                      de.C = eval(pc);
                                  });
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Unable to add perfmon counter: {0} for lint inspection, skipping it => {1}", lintName, ex);
                }
            }
        }

        /// <summary>
        /// Extract counter items that correspond to the specified Tx from the Lints hidden under LintBalls
        /// Also ensure that they are cleared from the counters
        /// Only intended for use in transaction log.
        /// DO NOT use for perfmon or normal periodic gathering of stats
        /// </summary>
        /// <param name="renderFunc"></param>
        /// <returns></returns>
        public static IEnumerable<string> RenderTxBalls(Func<string, LintCounterItem, string> renderFunc)
        {
            return RenderTxBalls(renderFunc, out var _, out var _);
        }

        /// <summary>
        /// Extract counter items that correspond to the specified Tx from the Lints hidden under LintBalls
        /// Also ensure that they are cleared from the counters
        /// Only intended for use in transaction log.
        /// DO NOT use for perfmon or normal periodic gathering of stats
        /// </summary>
        /// <param name="renderFunc"></param>
        /// <param name="numLint"></param>
        /// <param name="numValid"></param>
        /// <returns></returns>
        public static IEnumerable<string> RenderTxBalls (Func<string, LintCounterItem, string> renderFunc, out long numLint, out long numValid)
        {
            List<string> messages = new List<string>();
            numLint = 0;
            numValid = 0;
            // Returns an empty list with both counts at 0 when gazing or tx tracking is off on
            // this thread.
            if (!IsTxTrackingEnabledOnThisThread())
                return messages;

            // txId is not checked for null. The ConcurrentDictionary lookups in ConsiderTxConcrete
            // throw on a null key, and the inner catch logs that only when VerboseLogging is set.
            string txId = s_txIdFunc();

            try
            {
                // Enumerates every ball and lint even when this transaction touched only a few.
                // The cost grows with the total number of lints.
                foreach (var lintball in s_lintBalls.Values)
                {
                    foreach (var lint in lintball.Lints)
                    {
                        try
                        {
                            numLint++;
                            LintCounterItem lci = lint.ConsiderTxConcrete(txId);
                            if (lci != null)
                            {
                                string message = renderFunc(lintball.Name, lci);
                                if (message != null)
                                {
                                    numValid++;
                                    messages.Add(message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (VerboseLogging)
                                s_logger.WarnFormat("Encountered unhandled exception when considering lint ball {0} => {1}", lintball.Name, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Encountered unhandled exception when contemplating lint balls: {0}", ex);
            }

            return messages;
        }

        #region Contemplation
        /// <summary>
        /// Iterate over all the balls and lints and collect the messages for eventual rendering of the Lints
        /// </summary>
        /// <param name="balls"></param>
        /// <returns></returns>
        static ConcurrentQueue<string> ContemplateLintBalls(ConcurrentDictionary<String, LintBall> balls)
        {
            ConcurrentQueue<string> messages = new ConcurrentQueue<string>();

            try
            {
                // there are going to upto 2 levels of parallelism
                Threading.ParallelForEach(balls.Values, 
                                          new ParallelOptions() { MaxDegreeOfParallelism = EvalOutterThreadParallelism },
                                          (lintball) =>
                                          {
                                              Threading.ParallelForEach(lintball.Lints, 
                                                                        new ParallelOptions() { MaxDegreeOfParallelism = EvalInnerThreadParallelism },
                                                                        (lint) =>
                                                                        {
                                                                            try
                                                                            {
                                                                                // Consider resets per-sample fields (C, MCC, ST) on
                                                                                // the counter objects, so each sample reports what
                                                                                // has happened since the previous consider of that
                                                                                // lint, not since the last clear.
                                                                                foreach (var lci in lint.Consider())
                                                                                {
                                                                                    // Inner iterations enqueue concurrently, so message
                                                                                    // order across lints and balls is not deterministic.
                                                                                    // A null eval result is still enqueued.
                                                                                    messages.Enqueue(s_evalAction(lintball.Name, lci));
                                                                                }
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                if (VerboseLogging)
                                                                                    s_logger.WarnFormat("Encountered unhandled exception when considering lint ball {0} => {1}", lintball.Name, ex);
                                                                            }
                                                                        });
                                          });
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Encountered unhandled exception when contemplating lint balls: {0}", ex);
            }

            return messages;
        }

        static void ClearLintBalls (ConcurrentDictionary<String, LintBall> balls)
        {
            try
            {
                // there are going to upto 2 levels of parallelism
                Threading.ParallelForEach(balls.Values, 
                    new ParallelOptions() { MaxDegreeOfParallelism = EvalOutterThreadParallelism },
                    (lintball) =>
                    {
                        Threading.ParallelForEach(lintball.Lints,
                            new ParallelOptions() { MaxDegreeOfParallelism = EvalInnerThreadParallelism },
                            (lint) =>
                            {
                                try
                                {
                                    lint.ClearCounters();
                                }
                                catch (Exception ex)
                                {
                                    if (VerboseLogging)
                                        s_logger.WarnFormat("Encountered unhandled exception when clearing lint ball {0} => {1}", lintball.Name, ex);
                                }
                            });
                    });
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Encountered unhandled exception when contemplating lint balls: {0}", ex);
            }
        }
        #endregion

        #region sample management
        static void Sample(ConcurrentDictionary<String, LintBall> balls, SampleType type, SampleFrequency freq)
        {
            // Extract out all messages to end of GC and then gather them all together. This is to ensure that the 
            // Services that provide their own eval function don't have to block if the Transport is blocked.
            var messages = ContemplateLintBalls(balls);

            try
            {
                s_sampleAction(type, freq, messages);
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Encountered unhandled exception when sampling type {0} => {1}", type, ex);
            }
        }
        #endregion

        #region sampler thread stuff
        static void Contemplate()
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            // The perf interval is never below SAMPLE_TIME_DEFAULT seconds (5). Because the loop
            // wakes only every 5 s, drops occur on 5 s boundaries at or after the due time. For
            // example, an interval of 12 s drops roughly every 15 s.
            TimeSpan nextPerfMonDropTime = stopWatch.Elapsed + TimeSpan.FromSeconds(Math.Max(PerfCounterIntervalSeconds, SAMPLE_TIME_DEFAULT));
            TimeSpan nextFullDropTime = stopWatch.Elapsed + TimeSpan.FromMinutes(StandardSampleIntervalMinutes);

            while (Running)
            {
                // Stopping takes up to 5 s, because Nirvana's Join waits out this sleep before
                // Running is seen as false.
                Thread.Sleep(5000);

                if (!Running)
                    return;

                // A full drop also samples perfmon, and it resets the perfmon deadline so both are
                // not sent back to back. The else-if skips a high-frequency drop in the same pass.
                if (stopWatch.Elapsed >= nextFullDropTime)
                {
                    Sample(s_lintBalls, SampleType.Normal, SampleFrequency.Low);
                    Sample(s_perfmonBalls, SampleType.Perfmon, SampleFrequency.Low);

                    // Deadlines are taken from the time after sampling finishes, so slow sampling
                    // pushes the next drop later rather than causing catch-up drops.
                    nextFullDropTime = stopWatch.Elapsed + TimeSpan.FromMinutes(StandardSampleIntervalMinutes);
                    nextPerfMonDropTime = stopWatch.Elapsed + TimeSpan.FromSeconds(Math.Max(PerfCounterIntervalSeconds, SAMPLE_TIME_DEFAULT));
                }
                else if (stopWatch.Elapsed >= nextPerfMonDropTime)
                {
                    Sample(s_perfmonBalls, SampleType.Perfmon, SampleFrequency.High);
                    nextPerfMonDropTime = stopWatch.Elapsed + TimeSpan.FromSeconds(Math.Max(PerfCounterIntervalSeconds, SAMPLE_TIME_DEFAULT));
                }
            }
        }
        #endregion

        #region Help Structs
        public enum SampleType { Normal, Perfmon };
        public enum SampleFrequency { High, Low, Demand, Med };
        public enum LintFields { N = 0, TC, C, CC, MCC, AT, ATM, TT, ST, TTT, V, Bu, TDL };

        public class LintCounterItem
        {
            public string N;
            public long TC;
            public long C;
            public long CC;
            public long MCC;
            public long AT;
            public long ATM;
            public long TT;
            public long ST;
            public long TTT;
            public long V;
            public string Bu;
            public ConcurrentDictionary<string, long> TDL;
        }
        #endregion

        #region Lint
        public class Lint
        {
            [Flags]
            public enum Style { Counter = 1, Concurrent = 2, Times = 4, TimerList = 8, All = 255, Count = Counter, Latency = Counter | Times, TimerDict = TimerList, Event = Counter, Completion = Counter, Cavity = Counter, INCREMENTING = Counter, TotalDelta = Counter }

            string m_name;
            Action<LintCounterItem> m_considerAction;
            string m_tlsEnterName;
            string m_tlsLeaveName;

            private long m_stopwatchEnterTime {
                get
                {
                    return Zalmevik.Dravonex.Core.ThreadContext.Value(m_tlsEnterName, () => 0L);
                }
                set
                {
                    Zalmevik.Dravonex.Core.ThreadContext.Set(m_tlsEnterName, value);
                }
            }
            private long m_stopwatchLeaveTime
            {
                get
                {
                    return Zalmevik.Dravonex.Core.ThreadContext.Value(m_tlsLeaveName, () => 0L);
                }
                set
                {
                    Zalmevik.Dravonex.Core.ThreadContext.Set(m_tlsLeaveName, value);
                }
            }

            private bool ShouldTrackAtTransactionLevel
            {
                get
                {
                    // Lints with a consider action hold no counters of their own, so they never
                    // create tx instances.
                    return (m_considerAction == null) && Navel.TxTrackingEnabled && (s_txIdFunc() != null);
                }
            }

            protected Style m_flags = Style.Counter;

            public Lint(string name)
            {
                m_name = name;
                m_tlsEnterName = string.Format(@"C.C.C.D.Navel.Lint.Enter.{0}", m_name);
                m_tlsLeaveName = string.Format(@"C.C.C.D.Navel.Lint.Leave.{0}", m_name);
            }

            public Lint(string name, Style flags)
                : this(name)
            {
                m_flags = flags;
            }

            public Lint(string name, Style flags, Action<LintCounterItem> considerAction)
                : this(name, flags)
            {
                m_considerAction = considerAction;
            }

            ConcurrentDictionary<string, CountersInstanceObject> m_bucketedInstances = new ConcurrentDictionary<string, CountersInstanceObject> ();
            CountersInstanceObject m_globalCounters = new CountersInstanceObject();

            private class CountersInstanceObject
            {
                public long Count = 0;
                public long TotalCount = 0;
                public long Concurrent = 0;
                public long MaxConcurrent = 0;
                public long SampleTimeTicks = 0;
                public long TotalTimeTicks = 0;
                public bool IsTxInstances = false;
                public ConcurrentDictionary<string, long> TimerDict = null;

                public long Increment (long inc, Style flags)
                {
                    Interlocked.Add(ref TotalCount, inc);
                    if ((flags & Style.Counter) != 0)
                        Interlocked.Add(ref Count, inc);

                    if ((flags & Style.Concurrent) != 0)
                        Interlocked.Increment(ref Concurrent);

                    return Timing.Now();
                }

                public void Decrement(long ticksDelta, Style flags)
                {
                    // Non-positive deltas add no time but still release concurrency. This keeps
                    // Concurrent balanced when a clock goes backwards or the delta is 0.
                    if (((flags & Style.Times) != 0) && (ticksDelta > 0))
                    {
                        Interlocked.Add(ref TotalTimeTicks, ticksDelta);
                        Interlocked.Add(ref SampleTimeTicks, ticksDelta);
                    }

                    if ((flags & Style.Concurrent) != 0)
                    {
                        // The peak is taken before decrementing, so it includes this call.
                        // Example: three overlapping calls leave MaxConcurrent at 3.
                        MathUtils.InterlockedMax(ref MaxConcurrent, Interlocked.Read(ref Concurrent));
                        Interlocked.Decrement(ref Concurrent);
                    }
                }

                public void DropTimerDict (ConcurrentDictionary<string, long> timers)
                {
                    TimerDict = timers;
                }

                public void Consider (Dictionary<LintFields, Object> de, Style flags)
                {
                    de[LintFields.TC] = Interlocked.Read(ref TotalCount);

                    if ((flags & Style.Counter) != 0)
                    {
                        // Exchange resets the per-sample count while TotalCount keeps growing
                        // until Clear. C is therefore calls since the last consider, and TC is
                        // calls since the last clear.
                        de[LintFields.C] = Interlocked.Exchange(ref Count, 0L);
                    }

                    if ((flags & Style.Concurrent) != 0)
                    {
                        de[LintFields.CC] = Interlocked.Read(ref Concurrent);
                        de[LintFields.MCC] = Interlocked.Exchange(ref MaxConcurrent, 0L);
                    }

                    if ((flags & Style.Times) != 0)
                    {
                        long total = Interlocked.Read(ref TotalTimeTicks);
                        long intraSample = Interlocked.Exchange(ref SampleTimeTicks, 0L);

                        de[LintFields.TT] = Timing.TicksToMs(total);
                        de[LintFields.TTT] = total;

                        long count = Interlocked.Read(ref TotalCount);
                        if (count > 0)
                        {
                            // Averages lifetime time over lifetime count, not over this sample.
                            // Example: 50000 total ticks and TotalCount 5 give 10000 ticks. Count
                            // 0 skips AT and ATM entirely, so the fields are absent rather than
                            // zero.
                            long averageTimeTicksByCount = total / count;
                            de[LintFields.AT] = Timing.TicksToMs(averageTimeTicksByCount);
                            de[LintFields.ATM] = Timing.TicksToMicros(averageTimeTicksByCount);
                        }

                        de[LintFields.ST] = Timing.TicksToMs(intraSample);
                    }

                    if ((flags & Style.TimerList) != 0)
                    {
                        de[LintFields.TDL] = TimerDict;
                    }
                }

                internal LintCounterItem ConsiderConcrete(Style flags, bool abbreviatedForTxMode)
                {
                    var lci = new LintCounterItem();
                    if ((flags & Style.Counter) != 0)
                    {
                        lci.C = Interlocked.Exchange(ref Count, 0L);
                    }

                    if (!abbreviatedForTxMode)
                    {
                        lci.TC = Interlocked.Read(ref TotalCount);

                        if ((flags & Style.Concurrent) != 0)
                        {
                            lci.CC = Interlocked.Read(ref Concurrent);
                            lci.MCC = Interlocked.Exchange(ref MaxConcurrent, 0L);
                        }

                        if ((flags & Style.TimerList) != 0)
                        {
                            lci.TDL = TimerDict;
                        }
                    }
                    if ((flags & Style.Times) != 0)
                    {
                        long total = Interlocked.Read(ref TotalTimeTicks);
                        lci.TTT = total;
                        if (!abbreviatedForTxMode)
                        {
                            long intraSample = Interlocked.Exchange(ref SampleTimeTicks, 0L);
                            lci.TT = Timing.TicksToMs(total);

                            // Uses lci.TC, which is only set when abbreviatedForTxMode is false.
                            // The average is only computed in that branch, so count is never the
                            // unset zero in a reached path. Example: total 30000 ticks over TC 3
                            // gives 10000 ticks per call before conversion.
                            long count = lci.TC;
                            if (count > 0)
                            {
                                long averageTimeTicksByCount = total / count;
                                lci.AT = Timing.TicksToMs(averageTimeTicksByCount);
                                lci.ATM = Timing.TicksToMicros(averageTimeTicksByCount);
                            }

                            lci.ST = Timing.TicksToMs(intraSample);
                        }
                    }

                    return lci;
                }

                public void Clear ()
                {
                    Interlocked.Exchange(ref TotalCount, 0L);
                    Interlocked.Exchange(ref Count, 0L);
                    Interlocked.Exchange(ref Concurrent, 0L);
                    Interlocked.Exchange(ref MaxConcurrent, 0L);
                    Interlocked.Exchange(ref TotalTimeTicks, 0L);
                    Interlocked.Exchange(ref SampleTimeTicks, 0L);
                }
            }

            /// <summary>
            /// Deposit a piece of lint
            /// </summary>
            /// <returns></returns>
            public Lint Deposit()
            {
                Deposit(1, true);
                return this;
            }

            /// <summary>
            /// Deposit a piece of lint, with increment
            /// </summary>
            /// <param name="inc"></param>
            /// <returns></returns>
            public Lint Deposit (long inc)
            {
                Deposit(inc, true);
                return this;
            }

            /// <summary>
            /// Deposit a piece of lint with increment of 1 so that we can choose when to save stopwatch enter time
            /// </summary>
            /// <param name="saveStopwatchEnterTime"></param>
            /// <returns></returns>
            public long Deposit (bool saveStopwatchEnterTime)
            {
                return Deposit(1, saveStopwatchEnterTime);
            }

            /// <summary>
            /// Deposit a piece of lint - to the concrete lint requires to have set incremented by the inc amount
            /// </summary>
            /// <param name="inc"></param>
            /// <returns></returns>
            public long Deposit (long inc, bool saveStopwatchEnterTime)
            {
                // Returns 0 when no counters were taken, so Pick(0) later measures from time zero.
                // For such lints DeltaTicksPick also returns early, so nothing is recorded.
                if ((m_considerAction != null) || (!Navel.GazingEnabled))
                    return 0L;

                // The timestamp comes from Timing.Now even when the Times flag is off, so callers
                // always get a usable start time.
                var now = m_globalCounters.Increment(inc, m_flags);

                if (saveStopwatchEnterTime)
                    m_stopwatchEnterTime = now;

                if (ShouldTrackAtTransactionLevel)
                {
                    // The tx id and bucket names share one dictionary. IsTxInstances keeps tx
                    // entries out of Consider, but a bucket named like a tx id would share its
                    // counters. A null tx id skips tx tracking.
                    m_bucketedInstances.GetOrAdd(s_txIdFunc(), (key) => new CountersInstanceObject() { IsTxInstances = true })
                                       .Increment(inc, m_flags);
                }

                if (s_currBucketFunc != null)
                {
                    // let bucketing happen even if we are not tracking transaction level stats.
                    var bucket = s_currBucketFunc();
                    // A null bucket skips bucketing for this call only. The global counters were
                    // already incremented.
                    if (bucket != null)
                        m_bucketedInstances.GetOrAdd(bucket, (key) => new CountersInstanceObject()).Increment(inc, m_flags);
                }

                return now;
            }

            public void DeferredBucketDeposit(string bucket)
            {
                if ((m_considerAction == null) && (s_currBucketFunc != null))
                {
                    // Does not check GazingEnabled, and it uses the caller's bucket instead of
                    // s_currBucketFunc, for work that is attributed after it happened.
                    m_bucketedInstances.GetOrAdd(bucket, (key) => new CountersInstanceObject()).Increment(1, m_flags);
                }
            }

            /// <summary>
            /// Complete the lint with a delta previously returned from a paired Deposit call.
            /// </summary>
            /// <returns></returns>
            public void Pick()
            {
                Pick(m_stopwatchEnterTime);
            }

            /// <summary>
            /// Complete the lint with a delta calculated from the stopwatchEnterTime to the current time
            /// </summary>
            /// <param name="stopwatchEnterTime"></param>
            /// <returns></returns>
            public void Pick(long stopwatchEnterTime)
            {
                Pick(stopwatchEnterTime, false);
            }

            /// <summary>
            /// Complete the lint with a delta calculated from the specified stopwatchEnterTime to the specified stopwatchLeaveTime
            /// </summary>
            /// <param name="stopwatchEnterTime"></param>
            /// <param name="stopwatchLeaveTime"></param>
            /// <returns></returns>
            public void Pick(long stopwatchEnterTime, long stopwatchLeaveTime)
            {
                DeltaTicksPick(stopwatchLeaveTime - stopwatchEnterTime);
            }

            /// <summary>
            /// Complete the lint with a delta calculated from the specified stopwatchEnterTime to the current time
            /// </summary>
            /// <param name="stopwatchEnterTime"></param>
            /// <param name="useDateTicks"> If true, then use UTC Ticks instead of Stopwatch Ticks</param>
            /// <returns></returns>
            public void Pick(long stopwatchEnterTime, bool useDateTicks)
            {
                // Without the Times flag the leave time is not refreshed and keeps this thread's
                // previous value, or 0. The resulting delta is still passed on, but Decrement
                // ignores time when Times is off.
                if ((m_flags & Style.Times) == Style.Times)
                {
                    if (!useDateTicks)
                        m_stopwatchLeaveTime = Timing.Now();
                    else
                        m_stopwatchLeaveTime = DateTime.UtcNow.Ticks;
                }

                Pick(stopwatchEnterTime, m_stopwatchLeaveTime);
            }

            /// <summary>
            /// Complete the lint with a long delta calculated by the caller that represents the difference in ticks between start and end
            /// </summary>
            /// <param name="ticksDelta"></param>
            /// <returns></returns>
            public void DeltaTicksPick(long ticksDelta)
            {
                if ((m_considerAction != null) || (!Navel.GazingEnabled))
                    return;

                m_globalCounters.Decrement(ticksDelta, m_flags);

                if (ShouldTrackAtTransactionLevel)
                {
                    m_bucketedInstances.GetOrAdd(s_txIdFunc(), (key) => new CountersInstanceObject() { IsTxInstances = true })
                                       .Decrement(ticksDelta, m_flags);
                }

                if (s_currBucketFunc != null)
                {
                    // always do bucketing even if we are not doing tx level tracking
                    var bucket = s_currBucketFunc();
                    if (bucket != null)
                    {
                        m_bucketedInstances.GetOrAdd(bucket, (key) => new CountersInstanceObject()).Decrement(ticksDelta, m_flags);
                    }
                }
            }

            public void DeferredPick (string bucket)
            {
                if ((m_considerAction == null) && (s_currBucketFunc != null))
                {
                    // Uses the enter and leave times last stored on this thread. It is only
                    // meaningful after a Deposit that saved the enter time and a Pick that
                    // refreshed the leave time.
                    m_bucketedInstances.GetOrAdd(bucket, (key) => new CountersInstanceObject()).Decrement(m_stopwatchLeaveTime - m_stopwatchEnterTime, m_flags);
                }
            }

            /// <summary>
            /// Record a latency number based on how long an operation took since a particular request was made
            /// </summary>
            public void Latency(long fromWhenTimeTicks)
            {
                Deposit(1, false);
                Pick(fromWhenTimeTicks);
            }

            /// <summary>
            /// Record a latency number based on an operation triggered two distinct values of utc time
            /// </summary>
            public void Latency(long fromWhenTimeTicks, long toWhenTimeTicks)
            {
                Deposit(1, false);
                Pick(fromWhenTimeTicks, toWhenTimeTicks);
            }

            /// <summary>
            /// Record a latency number based on an given latency value that was collected from a source that does not share the same clock as our Stopwatch or our DateTime.UTC class. 
            /// An example would be PerfMon. 
            /// This method records the counter overhead by pretending that one call has already been made to the Deposit, and then
            /// invoking the Delta method with the input value.
            /// </summary>
            /// <param name="latencyTimeInTicks"></param>
            public void KnownLatency(long latencyTimeInTicks)
            {
                Deposit(1, false);
                DeltaTicksPick(latencyTimeInTicks);
            }

            public void DropTimerDict(Dictionary<string, long> timers)
            {
                if (Navel.GazingEnabled)
                {
                    // The timers are copied, so later changes to the caller's dictionary are not
                    // reported. Each drop replaces the previous timer dictionary rather than
                    // merging into it.
                    ConcurrentDictionary<string, long> timersDict = new ConcurrentDictionary<string, long>(timers);

                    long start = Deposit(1, false);
                    m_globalCounters.DropTimerDict(timersDict);
                    if (ShouldTrackAtTransactionLevel)
                        m_bucketedInstances.GetOrAdd(s_txIdFunc(), (key) => new CountersInstanceObject() { IsTxInstances = true })
                                           .DropTimerDict(timersDict);

                    Pick(start);
                }
            }

            public void Drop(Action action)
            {
                if (Navel.GazingEnabled)
                {
                    long start = 0;
                    try
                    {
                        // A false save flag keeps this call from overwriting a thread-stored enter
                        // time in use by an outer Deposit and Pick pair.
                        start = Deposit(false);

                        action();
                    }
                    finally
                    {
                        // Runs even if the action throws, so failed calls are still counted and
                        // timed and Concurrent is released.
                        Pick(start);
                    }
                }
                else
                {
                    action();
                }
            }

            public T Drop<T>(Func<T> func)
            {
                if (Navel.GazingEnabled)
                {
                    long start = 0;
                    try
                    {
                        start = Deposit(false);

                        return func();
                    }
                    finally
                    {
                        Pick(start);
                    }
                }
                else
                {
                    return func();
                }
            }

            public IEnumerable<T> DeferredDrop<T>(IEnumerable<T> evalMe)
            {
                // increment the count on obtaining enumerator
                Deposit(false);
                long totalTicksSoFar = 0;

                long itemMoveTicksStart;
                long enumeratorGetStart = Timing.Now();

                try
                {
                    // measure time only for collecting the enumerator
                    using (var enumerator = evalMe.GetEnumerator())
                    {
                        long enumeratorGetEnd = Timing.Now();
                        totalTicksSoFar += enumeratorGetEnd - enumeratorGetStart;

                        bool itemFound = false;
                        // measure time to get to the next item only. Don't measure the while clause or the yield time, to be Pick()ed next
                        do
                        {
                            itemMoveTicksStart = Timing.Now();
                            itemFound = enumerator.MoveNext();
                            long itemMoveTicksEnd = Timing.Now();

                            if (itemFound)
                                yield return enumerator.Current;

                            // increment the time for measuring the MoveNext() call
                            totalTicksSoFar += itemMoveTicksEnd - itemMoveTicksStart;

                        } while (itemFound);
                    }
                }
                finally
                {
                    // finally, pick the total time
                    DeltaTicksPick(totalTicksSoFar);
                }
            }

            public IEnumerable<LintCounterItem> Consider()
            {
                if (m_considerAction != null)
                {
                    var lci = new LintCounterItem();
                    if (s_currBucketFunc != null)
                    {
                        // "AG" marks the aggregate row when bucketing is on. Bucket rows carry the
                        // bucket name, and tx rows carry "TX".
                        lci.Bu = @"AG";
                    }
                    lci.N = m_name;
                    lci.V = 1; // value for the row - always 1
                    m_considerAction(lci);
                    yield return lci;
                }
                else
                {
                    // acquire the lci from the global counters
                    LintCounterItem lci = m_globalCounters.ConsiderConcrete(m_flags, false);
                    lci.N = m_name;
                    lci.V = 1; // value for the row - always 1
                    if (s_currBucketFunc != null)
                    {
                        lci.Bu = @"AG";
                    }

                    // populate the values in the lci object and return it
                    yield return lci;

                    // also do all the buckets
                    foreach (var item in m_bucketedInstances)
                    {
                        if (!item.Value.IsTxInstances)
                        {
                            var ilci = item.Value.ConsiderConcrete(m_flags, false);
                            ilci.Bu = item.Key;
                            ilci.N = m_name;
                            ilci.V = 1; // value for the row - always 1
                            yield return ilci;
                        }
                    }
                }
            }

            /// <summary>
            /// This is called for transaction tracking. For efficiency reasons, only the Counter, Concurrency and Total Counts 
            /// are extracted for Tx reporting. The Timing numbers are not considered to require Tx reporting.
            /// </summary>
            /// <param name="txId"></param>
            /// <returns></returns>
            public LintCounterItem ConsiderTxConcrete(string txId)
            {
                CountersInstanceObject txInstance = null;
                if (m_bucketedInstances.TryGetValue(txId, out txInstance))
                {
                    // Populate the Counters - but only if the Counter and time values are not zero
                    LintCounterItem lci = null;
                    // Reads TotalCount and TotalTimeTicks without Interlocked, so the pair may be
                    // torn against a concurrent Deposit or Pick. A tx instance with counts but no
                    // recorded time is dropped and removed without being reported, so only
                    // completed timed operations reach the transaction log.
                    if (txInstance.TotalCount > 0 && txInstance.TotalTimeTicks > 0)
                    {
                        // Abbreviated mode fills only C and TTT here (plus N, V and Bu below). TC,
                        // CC, MCC, AT, ATM, TT, ST and TDL stay at their defaults, and
                        // SampleTimeTicks and MaxConcurrent are not reset by this call.
                        lci = txInstance.ConsiderConcrete(m_flags, true);

                        if (s_currBucketFunc != null)
                        {
                            lci.Bu = @"TX";
                        }
                        lci.N = m_name;
                        lci.V = 1; // value for the row - always 1

                        // The tx instance is removed after it is rendered, so each transaction id
                        // is reported at most once. A later Deposit with the same id starts a
                        // fresh instance from zero.
                        ClearTxCountersInternal(txId);
                    }
                    else
                    {
                        // Even if we are ignoring these values, ensure we are handling a case where
                        // we are tracking counters at a transaction level but someone has sneaked in a Timer Start outside
                        // the Tx Timer Start and
                        //        that Timer End has ended the Tx Tracking 
                        //   but 
                        //        that Timer Start has still be measuring a counter overhead at a transaction level. 
                        //        The next time the Tx Start occurs, we will happily start tracking Tx Timings from there on
                        ClearTxCountersInternal(txId);
                    }

                    return lci;
                }
                else
                {
                    return null;
                }
            }

            private void ClearTxCountersInternal (string txId)
            {
                CountersInstanceObject txInstance = null;
                if (m_bucketedInstances.TryRemove(txId, out txInstance))
                {
                    if (txInstance != null)
                        txInstance.Clear();
                }
            }

            public void ClearCounters()
            {
                m_globalCounters.Clear();
                // Counters are zeroed before the dictionary is cleared, so objects still held by
                // in-flight calls stop reporting stale totals. Concurrent can still go negative
                // when such calls later decrement.
                foreach(var val in m_bucketedInstances.Values)
                {
                    val.Clear();
                }
                m_bucketedInstances.Clear();
            }

            public long CurrentTotal()
            {
                return Interlocked.Read(ref m_globalCounters.TotalCount);
            }

            public long TotalTimeTicks()
            {
                return Interlocked.Read(ref m_globalCounters.TotalTimeTicks);
            }

            public string Name()
            {
                return m_name;
            }
        }
        #endregion

        #region LintBall
        public class LintBall
        {
            public static LintBall Build(string ballName)
            {
                if (Navel.GazingEnabled)
                    return s_lintBalls.GetOrAdd(ballName, n => new LintBall(n));
                else
                    return s_noopLintBall;
            }

            /// <summary>
            /// DEPRECATED - DON'T USE - use the other overload specifying the Flag explicitly
            /// </summary>
            /// <returns></returns>
            public Lint Get(string name)
            {
                return Get(name, Lint.Style.All);
            }

            public Lint Get(string name, Lint.Style flags)
            {
                return Get(name, flags, null);
            }

            public Lint Get(string name, Lint.Style flags, Action<LintCounterItem> action)
            {
                // With gazing off, every Get returns the same shared "GazingDisabled" lint, whose
                // own checks for GazingEnabled make its operations do nothing.
                if (this == s_noopLintBall)
                    return s_noopLint;
                else
                    return m_lint.GetOrAdd(name, n => new Lint(name, flags, action));
            }

            public void Remove(string name)
            {
                Lint outVal;
                if (this != s_noopLintBall)
                    m_lint.TryRemove(name, out outVal);
            }

            public void Clear()
            {
                if (this != s_noopLintBall)
                    m_lint.Clear();
            }

            ConcurrentDictionary<string, Lint> m_lint = new ConcurrentDictionary<string, Lint>();
            string m_name;
            static LintBall s_noopLintBall = new LintBall("NoOp-Ball");
            static Lint s_noopLint = new Lint("GazingDisabled");

            internal LintBall(string ballName)
            {
                m_name = ballName;
            }

            public IEnumerable<Lint> Lints
            {
                get
                {
                    return m_lint.Values;
                }
            }

            internal string Name
            {
                get
                {
                    return m_name;
                }
            }
        }
        #endregion
    }
}
