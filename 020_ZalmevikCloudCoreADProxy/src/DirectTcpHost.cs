namespace Zalmevik.Cloud.Core.ADProxy
{
    using Zalmevik.Dravonex.Rpc;
    using Zalmevik.Cloud.Core.Interfaces;
    using Zalmevik.Cloud.Core.ProxyLib;
    using System;
    using System.ServiceModel;

    class DirectTcpHost : CloudPipeHostBase
    {
        ServiceHost m_tcpCloudRpcHost;
        string m_listenAddress = null;
        string m_listenPort = null;

        SecurityMode m_tcpSecurityMode;

        /// <summary>
        /// The security mode is part of the pipe name, so hosts built with different modes have
        /// different names.
        /// </summary>
        internal override string PipeName => "DirectTcp." + m_tcpSecurityMode.ToString();
        
        public DirectTcpHost(SecurityMode tcpSecurityMode)
        {
            m_tcpSecurityMode = tcpSecurityMode;
        }

        protected override void InternalInit()
        {
            m_logger.DebugFormat("Establishing TCP host object for cloud RPC");

            m_listenAddress = m_settings.PipeConfig.Get("listenAddress", "0.0.0.0");
            m_listenPort = m_settings.PipeConfig.Get("listenPort", "30001");

            m_tcpCloudRpcHost = TcpWcfHost.GetCertificateSecureServiceHost(
                m_tcpSecurityMode,
                $"net.tcp://{m_listenAddress}:{m_listenPort}/DirectTcpRpc",
                ServiceCallHelper.GetClientCertificate(),
                new BlessedClientCertValidator()
            );

        }

        internal override bool NeedsReconnect(CloudPipeData settings)
        {
            string listenAddress = settings.PipeConfig.Get("listenAddress", "0.0.0.0");
            string listenPort = settings.PipeConfig.Get("listenPort", "30001");

            // Compares against the values captured in InternalInit. For example, changing
            // listenPort from 30001 to 30002 returns true even while the host is open.
            if (listenAddress != m_listenAddress || listenPort != m_listenPort)
            {
                m_logger.DebugFormat("Port changed to: {0}, address changed to: {1}", listenPort, listenAddress);
                return true;
            }
            return !IsOnline();
        }

        internal override string Dump()
        {
            return $"DirectTcp => Address: {m_listenAddress} Port: {m_listenPort} State: {m_tcpCloudRpcHost?.State.ToString()??"<none>"}";
        }

        internal override void Connect()
        {
            m_tcpCloudRpcHost.Open(TimeSpan.FromSeconds(Settings.EndpointTimeoutOpen));
        }

        internal override bool IsOnline()
        {
            // The Created, Opening and Opened states all count as online, and a null host does
            // not.
            return m_tcpCloudRpcHost != null &&
                m_tcpCloudRpcHost.State != CommunicationState.Closed &&
                m_tcpCloudRpcHost.State != CommunicationState.Closing &&
                m_tcpCloudRpcHost.State != CommunicationState.Faulted;
        }

        internal override void Disconnect()
        {
            if (m_tcpCloudRpcHost != null)
            {
                // Abort ends the host at once. Errors from both calls are swallowed so that
                // teardown always reaches the line that clears the field.
                try { m_tcpCloudRpcHost.Abort(); } catch { }
                try { m_tcpCloudRpcHost.Close(); } catch { }
                m_tcpCloudRpcHost = null;
            }
        }
    }
}
