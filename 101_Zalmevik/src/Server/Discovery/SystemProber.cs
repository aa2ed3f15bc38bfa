/*
 * Probes a batch of systems in parallel with the connector script. Probe copies the list into a
 * queue and starts up to the configured number of pool work items. Each work item runs a
 * ProberWorkerThread that pulls systems through GetNextSystem and returns them through AddResult,
 * then calls WorkerDone when it ends. The queue, the results list and the worker count are shared
 * under one lock, and Probe blocks until the count reaches zero before returning the collected
 * results.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Server.Common;
using Zalmevik.Server.Common.Discovery;
using Zalmevik.Server.Interface;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using LoggingLevel = Zalmevik.Garratia.LoggingLevel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using static Zalmevik.Dravonex.Core.Threading;

namespace Zalmevik.Server.Discovery
{
    public class SystemProber
    {
        private readonly string m_script;
        private readonly DataEntity m_options;
        private readonly Logger m_logger;

        public SystemProber(string script, DataEntity options, List<LogEntry> logEntries)
        {
            Contract.IsNotNullOrWhitespace(script, nameof(script));
            Contract.IsNotNull(options, nameof(options));
            Contract.IsNotNull(logEntries, nameof(logEntries));

            m_script = script;
            m_options = options;

            // The VerboseLoggingEnabled option picks Verbose over Debug for the logger that writes
            // into the caller's logEntries list.
            bool debug = options.Get(DiscoveryOption.VerboseLoggingEnabled, false);
            var loggingLevel = debug ? LoggingLevel.Verbose : LoggingLevel.Debug;
            m_logger = new Logger("SystemProber", loggingLevel, logEntries);
        }

        /// <summary>
        /// Probe the given systems, returning an updated version of each one.
        /// </summary>
        /// <param name="systemInfoList">the systems to probe</param>
        /// <returns>a version of each system info entity for each system that was successfully probed</returns>
        public List<DataEntity> Probe(List<DataEntity> systemInfoList)
        {
            Contract.IsNotNull(systemInfoList, "systemInfoList");

            DebugFormat("Probe: starting work on {0} systems", systemInfoList.Count);

            // spin up a number of worker threads, each of which will run the connector script
            // and update the system entity as necessary
            int? numThreads = m_options.Get<int?>(DiscoveryOption.PortScanThreadCount);
            // The thread count option has no default, so a missing value fails here before any
            // work starts.
            Contract.IsTrue(numThreads != null, DiscoveryOption.PortScanThreadCount.ToString());

            // Capped at the bucket size: with 3 systems and a count of 8, only 3 workers start. An
            // empty list gives zero workers, so the wait below ends at once and an empty list is
            // returned.
            if (numThreads > systemInfoList.Count)
            {
                numThreads = systemInfoList.Count;
                DebugFormat("Small bucket, only need {0} threads", numThreads);
            }

            // Set before any work item is queued, so a worker that finishes quickly cannot push
            // the count out of step with the number still running.
            m_activeWorkers = numThreads.Value;
            m_systemInfoQueue = new Queue<DataEntity>(systemInfoList);
            m_results = new List<DataEntity>();

            for (int i = 0; i < numThreads; i++)
            {
                // Copied into a local so each lambda captures its own id rather than the shared
                // loop variable.
                int workerId = i;
                QueueUserWorkItem(() =>
                {
                    try
                    {
                        new ProberWorkerThread(this, m_script, m_options, workerId, m_logger);
                    }
                    catch (Exception e)
                    {
                        DebugFormat("Caught worker thread {0} exception: {1}", workerId, e);
                    }
                    // Runs whether the worker ended normally or threw, so every started worker is
                    // subtracted from the count.
                    WorkerDone();
                }, "PortSearcher");
            }

            // wait until all workers are finished
            lock (m_mutex)
            {
                // WorkerDone pulses the mutex after each decrement, which lets this wait check the
                // count again.
                WaitForCondition(m_mutex, () => m_activeWorkers == 0);
            }

            if (m_systemInfoQueue.Count > 0)
            {
                DebugFormat("Internal error: {0} systems not probed", m_systemInfoQueue.Count);
            }

            return m_results;
        }

        public DataEntity GetNextSystem()
        {
            lock (m_mutex)
            {
                if (m_systemInfoQueue.Count == 0)
                {
                    return null;
                }

                return m_systemInfoQueue.Dequeue();
            }
        }

        public void AddResult(DataEntity systemInfo)
        {
            lock (m_mutex)
            {
                m_results.Add(systemInfo);
                Monitor.PulseAll(m_mutex);
            }
        }

        private void WorkerDone()
        {
            lock (m_mutex)
            {
                m_activeWorkers--;
                Monitor.PulseAll(m_mutex);
            }
        }

        private void DebugFormat(string format, params object[] args)
        {
            m_logger.DebugFormat(format, args);
        }

        private readonly object m_mutex = new object();

        private Queue<DataEntity> m_systemInfoQueue;
        private int m_activeWorkers;
        private List<DataEntity> m_results;
    }
}
