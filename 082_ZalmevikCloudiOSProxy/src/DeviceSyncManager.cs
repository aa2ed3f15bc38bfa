/*
 * Queues batches of device records and drains them on a background task, passing each record to
 * iOSProxy.SyncDevice in order. StartSyncDevices sends InitiateSyncDeviceData to the cloud over
 * RPC, but only while this node is master for "mobile.stateSync" and no drain is running.
 * PostSyncDeviceData enqueues a batch and starts a drain task when the IsSyncing flag is clear.
 * Each drain task runs until the queue is empty.
 */
using System;
using log4net;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;

namespace Zalmevik.Cloud.iOS.Proxy
{
    internal class DeviceSyncManager
    {
        private static readonly ILog s_logger = LogManager.GetLogger("DeviceSyncManager");

        private readonly iOSProxy m_proxy;
        private object m_isSyncingLock;
        /// <summary>
        /// Set for the lifetime of a DoSyncWork run. Read only through IsSyncing, which takes
        /// m_isSyncingLock.
        /// </summary>
        private bool m_isSyncing;

        private readonly ConcurrentQueue<List<DeviceInfoBasic>> m_workitemQueue;

        private bool IsSyncing
        {
            get
            {
                lock (m_isSyncingLock)
                {
                    return m_isSyncing;
                }
            }
            set
            {
                lock (m_isSyncingLock)
                {
                    m_isSyncing = value;
                }
            }
        }

        public DeviceSyncManager(iOSProxy proxy)
        {
            m_proxy = proxy;
            m_isSyncingLock = new object();
            IsSyncing = false;
            m_workitemQueue = new ConcurrentQueue<List<DeviceInfoBasic>>();
        }

        public void StartSyncDevices()
        {
            if (!ServiceCallHelper.IsMaster("mobile.stateSync"))
            {
                s_logger.Debug("Skipping syncing device state from the cloud, not currently master");
                return;
            }

            if (IsSyncing)
            {
                s_logger.Debug("DeviceSyncManager already syncing");
                return;
            }

            s_logger.Debug("Syncing device state from the cloud");
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<Interfaces.IiOSService>(channel => channel.InitiateSyncDeviceData());
            }
            catch (RemoteProcedureNotFoundException)
            {
                // This just means the cloud is older and doesn't support this stateSync function (older cloud code).
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Unable to sync device state from the cloud: exception={0}", ex);
            }
        }

        public void PostSyncDeviceData(List<DeviceInfoBasic> workitem)
        {
            m_workitemQueue.Enqueue(workitem);
            if (!IsSyncing)
            {
                // A drain already running will pick this batch up, because it keeps dequeuing
                // until the queue is empty.
                Task.Factory.StartNew(DoSyncWork);
            }
        }

        private void DoSyncWork()
        {
            try
            {
                IsSyncing = true;
                try
                {
                    List<DeviceInfoBasic> workitem;
                    // Items enqueued during the loop are also processed before it exits.
                    while (m_workitemQueue.TryDequeue(out workitem))
                    {
                        foreach (var deviceInfo in workitem)
                        {
                            // If SyncDevice throws, the rest of this batch is dropped. Batches
                            // still queued are handled by the restart in the finally block.
                            m_proxy.SyncDevice(deviceInfo);
                        }
                    }
                }
                finally
                {
                    // The flag is cleared before the emptiness check. A batch posted after the
                    // last TryDequeue failed but before this line saw IsSyncing true and started
                    // no task, so this check restarts the drain for it.
                    IsSyncing = false;
                    if (!m_workitemQueue.IsEmpty)
                    {
                        Task.Factory.StartNew(DoSyncWork);
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.ErrorFormat("Unexpected exception caught and swallowed in DoSyncWork, exception={0}", ex);
            }
        }

    }
}
