/*
 * Carries RDP packets from the proxy to the client. Start must run first. It reads the connection
 * id and jump description from the context and creates an AsyncProducerConsumer, which hands
 * queued packets in batches of up to 100 to DequeueDataForClient on its own thread. Each batch
 * gets the next sequence number and is sent through the SignalR "RdpHub" when that is enabled and
 * connected, otherwise through cloud RPC. RPC also serves as the fallback when a SignalR send
 * throws. A "serverClose" packet also removes the session and may log a disconnect event, then is
 * queued like any other packet.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.ProxySignalR;
using Zalmevik.Server.Common.RDP;
using Zalmevik.Server.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zalmevik.Server.RDP
{
    class RdpShuffler : IRdpNetworkSender
    {
        private static readonly ILog s_logger = LogManager.GetLogger("RdpShuffler");
        public string ConnectionId { get; set; }

        private DataEntity m_rdpContext;
        private JumpSessionDescription m_sessionDescriptor;
        /// <summary>
        /// Incremented once per batch with Interlocked, so the first batch carries 1.
        /// </summary>
        private long m_sequenceNumber;
        private AsyncProducerConsumer<DataEntity> m_asyncSender;

        public void Close()
        {
            m_asyncSender.Stop();
        }

        /// <summary>
        /// Must precede SendPacket and Close, because it creates m_asyncSender.
        /// </summary>
        public void Start(DataEntity context)
        {
            m_rdpContext = context;
            // Used both as the key for Service.TryRemoveSession and as the target id of every
            // send.
            ConnectionId = m_rdpContext.Get(RdpConnectionInstance.RdpContextFields.ConnectionId);
            m_sessionDescriptor = m_rdpContext.Get<JumpSessionDescription>(RdpConnectionInstance.RdpContextFields.JumpSessionDescriptor);
            m_asyncSender = new AsyncProducerConsumer<DataEntity>("RdpSend", DequeueDataForClient);
            m_asyncSender.MaximumBatchSize = 100;
        }

        public void SendPacket(DataEntity packet)
        {
            // Only a Type of exactly "serverClose" (culture-invariant, case-sensitive comparison)
            // triggers session removal.
            if (String.Equals(packet.Get("Type"), "serverClose", StringComparison.InvariantCulture))
            {
                var closed = Service.TryRemoveSession(ConnectionId);
                var cloudUser = m_rdpContext.Get(RdpConnectionInstance.RdpContextFields.CallerEmail);
                // The disconnect event is logged only if removal reported success, a caller email
                // is present and a descriptor exists.
                if (closed && !string.IsNullOrEmpty(cloudUser) && m_sessionDescriptor != null)
                {

                    DataEntity eventData = new DataEntity();
                    eventData.Set("JumpType", JumpType.RDP.ToString());
                    eventData.Set("AccountId", m_sessionDescriptor.AccountID);
                    eventData.Set("ComputerName", m_sessionDescriptor.HostName);
                    eventData.Set("ComputerID", m_sessionDescriptor.HostID);
                    eventData.Set("ComputerFQDN", m_sessionDescriptor.Host);
                    eventData.Set("AccountName", m_sessionDescriptor.UserName);
                    eventData.Set("CloudUser", cloudUser);
                    eventData.Set("State", SessionState.Success);
                    ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel => { channel.LogDisconnectSessionEvent(eventData); });
                }
            }
            // The close packet is still queued, so the client receives it after the session is
            // removed.
            QueueDataForClient(packet);
        }

        /// <summary>
        /// Reads Service.Config on each call; a null config or a false flag selects the synchronous
        /// RdpDataToClientSync.
        /// </summary>
        private void SendDataViaRPC(IEnumerable<DataEntity> data, long sequenceNumber)
        {
            ServiceCallHelper.ExecuteCloudRpc<IRdpProxyToCloud>(channel =>
            {
                var useFireForgetRpc = Service.Config != null && Service.Config.UseFireForgetRPCBehavior;

                s_logger.DebugFormat("win -> js via RPC: {0} - seq: {1}. UseFireForgetRPCBehavior: {2}", ConnectionId, sequenceNumber, useFireForgetRpc);

                if (useFireForgetRpc)
                {
                    channel.RdpDataToClient(ConnectionId, data.ToArray(), sequenceNumber);
                }
                else
                {
                    channel.RdpDataToClientSync(ConnectionId, data.ToArray(), sequenceNumber);
                }
            });
        }

        // Note: This runs on a different thread than QueueDataForClient()
        private void DequeueDataForClient(IEnumerable<DataEntity> data)
        {
            var packets = data.ToList();

            // One number per batch, not per packet: three batches of 100, 100 and 7 packets carry
            // 1, 2 and 3.
            var sequenceNumber = Interlocked.Increment(ref m_sequenceNumber);

            // SignalR needs a non-null config with UseSignalR set, a connected hub, and
            // ProtocolOptions "proxySigr" true, which is the default when the option is absent.
            if (Service.Config != null &&
                Service.Config.UseSignalR &&
                HubManager.Connected &&
                m_sessionDescriptor.ProtocolOptions.Get<bool>("proxySigr", true))
            {
                try
                {
                    s_logger.DebugFormat("win -> sigr: {0} - seq: {1}. HubManager.Connected: {4}, (packets.Count={2}, m_asyncSender.QueueLength={3})", ConnectionId, sequenceNumber, packets.Count, m_asyncSender.QueueLength, HubManager.Connected);
                    var hubProxy = HubManager.GetHubProxyOutgoing("RdpHub");
                    // With SyncSend the hub call is waited on, so its failure lands in the catch
                    // below; the non-synchronous Invoke is not awaited, so only exceptions thrown
                    // while starting it reach the fallback.
                    if (HubManager.SyncSend)
                    {
                        hubProxy.Invoke<long>("RdpDataToClient", ConnectionId, packets, sequenceNumber).Wait();
                    }
                    else
                    {
                        hubProxy.Invoke("RdpDataToClient", ConnectionId, packets, sequenceNumber);
                    }
                }
                catch (Exception e)
                {
                    // The fallback resends the same batch with the same sequence number over RPC.
                    s_logger.WarnFormat("DequeueDataForClient - fallback to RPC: {0}", e);
                    SendDataViaRPC(packets, sequenceNumber);
                }
            }
            else
            {
                s_logger.DebugFormat("win -> rpc: {0} - seq: {1}. (packets.Count={2}, m_asyncSender.QueueLength={3})", ConnectionId, sequenceNumber, packets.Count, m_asyncSender.QueueLength);
                SendDataViaRPC(packets, sequenceNumber);
            }
        }

        /// <summary>
        /// Only enqueues; the consumer thread started in Start does the sending.
        /// </summary>
        private void QueueDataForClient(DataEntity data)
        {
            m_asyncSender.Produce(data);
        }
    }
}
