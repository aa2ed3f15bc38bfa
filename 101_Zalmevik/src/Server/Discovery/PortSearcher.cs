/*
 * Runs the discovery script over every address in a bucket's scopes with a pool of worker threads
 * and hands back the results one at a time. Initialize sizes the pool and starts the workers. Each
 * WorkerThread pulls addresses through GetNextIpInfo and pushes probe results through AddResult,
 * and the caller drains them with Next. m_mutex guards the shared address enumerator, the result
 * queue and the worker count, and its pulses wake FindAll when a result arrives or a worker exits.
 * Initialize must run before Next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.Discovery
{
    public class PortSearcher : ISystemSearcher
    {
        private readonly object m_mutex = new object();
        private readonly Queue<DataEntity> m_results = new Queue<DataEntity>();
        private DiscoveryBucket m_bucket;
        private Logger m_logger;
        private IEnumerator<DataEntity> m_enumerator;
        private IEnumerator<IpInfo> m_ipInfoEnumerator;
        private int m_activeWorkers;
        private bool m_ipListDone;

        public void Initialize(DiscoveryBucket bucket, Logger logger)
        {
            Contract.IsNotNull(bucket, "bucket");
            Contract.IsNotNull(bucket.Scopes, "bucket.Scopes");
            Contract.IsNotNull(bucket.Script, "bucket.Script");
            Contract.IsNotNull(logger, "logger");
            m_bucket = bucket;
            m_logger = new Logger("PortSearcher", logger);
            DebugFormat("Initialize() - bucket = {0}", bucket);

            // Flags values are stored as comma-joined names so that the options handed to each
            // worker's script carry them.
            m_bucket.Options.Set("OSType", EnumToString(m_bucket.OSType));
            m_bucket.Options.Set("ComputerType", EnumToString(m_bucket.ComputerType));

            var workerCount = m_bucket.Options.Get<int?>(Common.Discovery.DiscoveryOption.WorkerCount);
            Contract.IsTrue(workerCount != null, Common.Discovery.DiscoveryOption.WorkerCount.ToString());

            m_ipInfoEnumerator = GetIpInfo().GetEnumerator();
            var workerCountActual = 0;
            // Counts addresses up to WorkerCount so no idle threads are started; WorkerCount 8
            // over a 3-address bucket starts 3 workers. The enumerator is then recreated so the
            // workers start from the first address.
            for (var i = 0; i < workerCount; i++)
            {
                var ipInfo = GetNextIpInfo();
                if (ipInfo == null)
                {
                    DebugFormat("Small bucket, only need {0} threads", workerCountActual);
                    break;
                }
                workerCountActual++;
            }

            m_ipInfoEnumerator = GetIpInfo().GetEnumerator();
            // Set before any worker is queued so FindAll cannot see zero active workers while
            // workers are still starting.
            m_activeWorkers = workerCountActual;

            for (var i = 0; i < workerCountActual; i++)
            {
                var workerId = i;
                Threading.QueueUserWorkItem(() =>
                {
                    try
                    {
                        new WorkerThread(this, m_bucket.Script, m_bucket.Options, workerId, m_logger);
                    }
                    catch (Exception e)
                    {
                        DebugFormat("Caught worker thread {0} exception: {1}", workerId, e);
                    }
                    // Runs whether the worker finished or threw, so the count reaches zero and
                    // FindAll can end.
                    WorkerDone();
                }, "PortSearcher");
            }
            m_enumerator = FindAll().GetEnumerator();
        }

        public DataEntity Next()
        {
            if (!m_enumerator.MoveNext())
                return null;
            return m_enumerator.Current;
        }

        public IpInfo GetNextIpInfo()
        {
            // GetIpInfo advances inside this lock, so no two workers receive the same address. The
            // lock is reentrant, which lets GetIpInfo take m_mutex again when it finishes.
            lock (m_mutex)
            {
                if (!m_ipInfoEnumerator.MoveNext())
                    return null;
                return m_ipInfoEnumerator.Current;
            }
        }

        public void AddResult(DataEntity systemInfo)
        {
            lock (m_mutex)
            {
                m_results.Enqueue(systemInfo);
                // Wakes FindAll, which waits on m_mutex; null results are queued too.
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

        private IEnumerable<DataEntity> FindAll()
        {
            var stopwatchBucket = Stopwatch.StartNew();

            while (true)
            {
                DataEntity entity = null;
                lock (m_mutex)
                {
                    // Queued results are taken before the worker count is checked, so results
                    // added just before the last worker exits are still yielded.
                    Threading.WaitForCondition(m_mutex, () => m_activeWorkers == 0 || m_results.Count > 0);
                    if (m_results.Count > 0)
                    {
                        entity = m_results.Dequeue();
                    }
                    else if (m_activeWorkers == 0)
                    {
                        if (!m_ipListDone)
                        {
                            DebugFormat("Internal error: not all IP's processed");
                        }
                        DebugFormat("Processed bucket in {0}", stopwatchBucket.Elapsed);
                        break;
                    }
                }

                // Null entries from probes that found no system are dropped here rather than
                // ending the sequence.
                if (entity != null)
                    yield return entity;
            }
        }

        private IEnumerable<IpInfo> GetIpInfo()
        {
            foreach (var scope in m_bucket.Scopes)
            {
                var scopeCriteria = scope.Get<DataEntity>("ScopeCriteria");
                var startingAddress = scopeCriteria.Get<long>("StartingAddress");
                var endingAddress = scopeCriteria.Get<long>("EndingAddress");
                var credentials = scope.Get<List<DataEntity>>("Credentials");
                // The range is inclusive: start 10 and end 12 yield three addresses, each sharing
                // the scope's one Credentials list. A scope whose end is below its start yields
                // none.
                for (var ip = startingAddress; ip <= endingAddress; ip++)
                {
                    var ipInfo = new IpInfo() { Ip = ip, Credentials = credentials };
                    DebugFormat("GetIpInfo yielding {0}", ipInfo);
                    yield return ipInfo;
                }
            }

            lock (m_mutex)
            {
                // Reached only once every scope is exhausted, which lets FindAll tell a complete
                // run from one whose workers stopped early.
                m_ipListDone = true;
            }
        }

        private string EnumToString(Enum en)
        {
            // Removes the spaces from a flags enum's text, so "A, B" becomes "A,B".
            return string.Join(",", en.ToString().Split(',').Select(e => e.Trim()));
        }

        private void DebugFormat(string format, params object[] args)
        {
            m_logger.DebugFormat(format, args);
        }
    }
}
