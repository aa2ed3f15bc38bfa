/*
 * Drains a SystemProber's shared queue on one thread. The constructor checks its arguments and
 * builds a connector-script runner from the script and options. It then loops: it takes systems
 * with GetNextSystem, probes each one with its System and Credential entities, and hands each
 * successful result back through AddResult. The loop stops when GetNextSystem returns null.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using System;

namespace Zalmevik.Server.Discovery
{
    public class ProberWorkerThread
    {
        #region Conctructor and destructor.

        public ProberWorkerThread(SystemProber systemProber, string script, DataEntity options, int workerId, Logger logger)
        {
            Contract.IsNotNull(systemProber, nameof(systemProber));
            Contract.IsNotNull(options, nameof(options));
            Contract.IsNotNullOrWhitespace(script, nameof(script));
            Contract.IsNotNull(logger, nameof(logger));

            m_systemProber = systemProber;
            m_options = options;
            // Wraps the caller's logger under a per-worker name, so log lines from parallel
            // workers can be told apart.
            m_logger = new Logger($"WorkerThread {workerId}", logger);

            DebugFormat("Starting");

            m_jint = new ConnectorDiscoveryJint(script, options, m_logger);

            // The whole probing loop runs inside the constructor, so the call returns only after
            // the queue is empty. Exceptions from the argument checks or from building the script
            // runner reach the caller instead.
            StartWorking();
        }

        /// <summary>
        /// Main loop run in the worker thread. Grabs systems to probe until the queue is empty,
        /// then exits.
        /// </summary>
        private void StartWorking()
        {
            while (true)
            {
                // Restarted for each system, so the elapsed time in the debug line covers one
                // dequeue and one probe.
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();

                DataEntity systemInfo = m_systemProber.GetNextSystem();
                if (systemInfo == null)
                {
                    DebugFormat("Exiting -- no more work to do");
                    break;
                }

                DebugFormat("Probing {0}", systemInfo);

                string systemName = systemInfo
                    .Get<DataEntity>("System", null)?
                    .Get("Name") ?? "<none>";

                try
                {
                    var system = systemInfo.Get<DataEntity>("System");
                    var credential = systemInfo.Get<DataEntity>("Credential");
                    var result = m_jint.ProbeSystem(system, credential);

                    DebugFormat("Probed {0} in {1}: {2}",
                        systemInfo
                            .Get<DataEntity>("System", null)?
                            .Get("Name") ?? "<none>",
                        stopwatch.Elapsed,
                        new EntityDumper(systemInfo, new string[] { "Password" }));

                    // Only systems that probed without throwing reach the results list.
                    m_systemProber.AddResult(result);

                }
                catch (Exception e)
                {
                    // A failure is logged and the loop moves on to the next system, so one bad
                    // system does not stop this worker.
                    DebugFormat("Unable to probe {0}: {1}", systemName, e);
                }
            }
        }

        #endregion

        #region utils
        private void DebugFormat(string format, params object[] args)
        {
            m_logger.DebugFormat(format, args);
        }
        #endregion

        #region Member variables
        private SystemProber m_systemProber;
        private DataEntity m_options;
        private readonly Logger m_logger;
        private readonly ConnectorDiscoveryJint m_jint;
        #endregion
    }
}
