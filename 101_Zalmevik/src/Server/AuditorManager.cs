/*
 * Holds the process-wide IAuditor in a static field and controls its lifetime. Start only queues
 * the first construction on the thread pool, so Auditor stays null until that work item runs, or
 * stays null if construction throws. The initial DAAuditor gets a delegate that asks the cloud for
 * audit settings and falls back to a disabled, nameless AuditInfo when that call fails.
 * ReinitializeAuditor and Stop stop the current auditor and replace or leave it, and every write
 * to Auditor happens under m_syncObject so these steps do not interleave.
 */
using log4net;
using Zalmevik.Server.Audit;
using Zalmevik.Cloud.Core.ProxyLib;
using System;
using Zalmevik.Server.SSH;

namespace Zalmevik.Server
{
    public static class AuditorManager
    {
        private static ILog m_logger = LogManager.GetLogger("AuditorManager");
        private static object m_syncObject = new object();
        /// <summary>
        /// Written only inside the m_syncObject lock here; null before the queued initialization
        /// finishes or after it fails.
        /// </summary>
        public static IAuditor Auditor;

        private static void InitializeAuditor()
        {
            m_logger.DebugFormat("Initializing auditor, queueing creation");
            // Queued so that Start returns at once; the cloud lookup and auditor construction
            // happen later on a pool thread.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(o =>
            {
                lock (m_syncObject)
                {
                    try
                    {
                        m_logger.DebugFormat("Initializing auditor, inner thread");
                        Auditor = new DAAuditor(() =>
                        {
                            // Disabled default that the delegate returns whenever the cloud call
                            // below throws.
                            var newAuditInfo = new Interface.AuditInfo
                            {
                                Enabled = false,
                                InstallationName = null
                            };
                            try
                            {
                                m_logger.DebugFormat("Reaching out to cloud to determine audit state");
                                // On success the cloud's answer replaces the default captured
                                // above.
                                ServiceCallHelper.ExecuteCloudRpc<Interface.IPVToCloud>(channel => newAuditInfo = channel.GetAuditInfo());
                                m_logger.DebugFormat("Audit state retrieved from cloud");
                            }
                            catch (Exception e)
                            {
                                m_logger.ErrorFormat("Unable to retrieve audit state from cloud at this time, disabling for now: {0}", e);
                            }
                            return newAuditInfo;
                        });
                    }
                    #region critical exception
                    catch (Exception e)
                    {
                        // A failed construction leaves no auditor, so Stop and ReinitializeAuditor
                        // skip stopping it.
                        AuditorManager.Auditor = null;
                        m_logger.ErrorFormat("Failed to initialize the DAAuditor, Exception: {0}", e.ToString());
                    }
                    #endregion
                }
            }));
        }

        /// <summary>
        /// Prepares the auditor for the first use, but doesn't perform any blocking activity
        /// </summary>
        internal static void Start()
        {
            InitializeAuditor();
            m_logger.DebugFormat("AuditorManager started.");
        }

        internal static void ReinitializeAuditor(Zalmevik.Server.Interface.AuditInfo newAuditInfo)
        {
            m_logger.DebugFormat("Reinitializing auditor");
            // A null argument leaves the current auditor unchanged and running.
            if (newAuditInfo == null)
            {
                m_logger.Error("Unexpected (null) value received for audit info while reinitializing auditor");
                return;
            }
            lock (m_syncObject)
            {
                if (Auditor != null)
                {
                    // The old auditor is stopped before the replacement is assigned, both under
                    // the lock.
                    Auditor.Stop();
                }
                // This delegate hands back the supplied info every time and makes no cloud call.
                Auditor = new DAAuditor(() => newAuditInfo);
            }
        }

        /// <summary>
        /// Stops the DAAuditor on the calling thread.
        /// </summary>
        internal static void Stop()
        {
            lock (m_syncObject)
            {
                if (Auditor != null)
                {
                    Auditor.Stop();
                }
            }
        }
    }
}
