using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.TcpRelay.Common;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Cloud.Core.ADProxy
{
    class TcpRelayHostPipe : CloudPipeHostBase
    {
        object m_lock = new object();
        /// <summary>
        /// 443 is the default port used when the pipe config gives no "port".
        /// </summary>
        private int m_targetServicePort = 443;

        X509Certificate2 m_serverCert;
        private SimpleRelayHost m_relayHost;

        private string m_targetServiceHost;
        private string m_targetServiceHostId;
        private string m_targetServiceHostKey;
        private string m_targetServiceCertificateHash;

        internal override string PipeName => "TcpRelay";

        protected override void InternalInit()
        {
            m_logger.DebugFormat("Configuring TcpRelayHost host object for cloud RPC");
            ParseOptions();
        }

        /// <summary>
        /// Needs a reconnect only if something has gone wrong
        /// Note that the TcpRelay configuration connot change once the pipe has been created, but there may be an 
        ///     alternate in the future. 
        ///     HaveOptionsChanged() needs to return true if the configuration *has* changed, in which case we
        ///     need to disconnect, change settings, and reconnect
        /// </summary>
        internal override bool NeedsReconnect(CloudPipeData settings)
        {
            // Any missing piece or a configuration change makes the pipe unhealthy without a ping.
            bool pipeUnhealthy =
                m_serverCert == null ||
                m_relayHost == null || !m_relayHost.Connected() ||
                HaveOptionsChanged(settings);

            bool relayPinged = true;
            // A ping is sent only when the pipe otherwise looks healthy, to avoid a timeout wait
            // on a known-bad connection.
            if (!pipeUnhealthy && m_relayHost != null)
            {
                relayPinged = m_relayHost.Ping(Settings.GetInt("TcpRelay.PingTimeout", 2000));
            }

            m_logger.DebugFormat("Service: {0}, Connected: {1} Options Delta: {2} Ping: {3} Delta: {4}",
                m_targetServiceHost ?? "<none>",
                m_relayHost != null ? m_relayHost.Connected() : false,
                HaveOptionsChanged(settings),
                relayPinged,
                pipeUnhealthy);

            // When asking TcpRelay host over cloud, if ping returned, 
            // it mean the TcpRelay host is still alive instead of request 'gone'
            return (pipeUnhealthy || !relayPinged);
        }

        internal override string Dump()
        {
            return String.Format("TcpRelay => Host: {0} ID: {1} Connected: {2}",
                m_targetServiceHost, m_targetServiceHostId, m_relayHost != null && m_relayHost.Connected());
        }

        internal override bool IsOnline()
        {
            if (m_relayHost == null || !m_relayHost.Connected()) return false;

            return m_relayHost.Ping(Settings.GetInt("TcpRelay.PingTimeout", 2000));
        }

        // Options for the TcpRelay host have been added to the PipeConfig by the Cloudrunner
        private bool HaveOptionsChanged(CloudPipeData newData)
        {
            // Options that defines the relay host connection
            string newTargetServiceHost = newData.PipeConfig.Get("host");
            // A missing port is compared as the current port, so leaving it out does not count as
            // a change.
            int newTargetServicePort = newData.PipeConfig.Get("port", m_targetServicePort);
            string newTargetServiceHostId = newData.PipeConfig.Get("id");
            string newTargetServiceCertificateHash = newData.PipeConfig.Get("cert");

            // Compare
            return (
                newTargetServiceHost != m_targetServiceHost ||
                newTargetServicePort != m_targetServicePort ||
                newTargetServiceHostId != m_targetServiceHostId ||
                newTargetServiceCertificateHash != m_targetServiceCertificateHash);
        }

        private void ParseOptions()
        {
            m_targetServiceHost = m_settings.PipeConfig.Get("host");
            m_targetServicePort = m_settings.PipeConfig.Get("port", m_targetServicePort);
            m_targetServiceHostId = m_settings.PipeConfig.Get("id");
            m_targetServiceHostKey = m_settings.PipeConfig.Get("key");
            m_targetServiceCertificateHash = m_settings.PipeConfig.Get("cert");
            // The cert hash may be absent; host, id and key are required to connect.
            if (m_targetServiceHost == null || m_targetServiceHostId == null || m_targetServiceHostKey == null)
            {
                // The key is left out of the message so the access key is not logged.
                throw new Exception(String.Format("Invalid connection options: host={0}, id={1}",
                    m_targetServiceHost ?? "<none>", m_targetServiceHostId ?? "<none>"));
            }
        }

        internal override void Connect()
        {
            // Options are reparsed on each connect so a reconnect picks up changed configuration.
            ParseOptions();

            // Get the cloud certificate that we are going to send to the end proxy so we know it's from the cloud
            if (!this.IsTesting)
            {
                // The cloud certificate is fetched before the relay host starts so every incoming
                // call carries it; in test mode it stays null.
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(core =>
                {
                    string b64cert = core.GetDeadLetterCert();
                    m_serverCert = new X509Certificate2(Convert.FromBase64String(b64cert));
                });
            }

            m_relayHost = new SimpleRelayHost(m_targetServiceHost,
                                              m_targetServicePort,
                                              m_targetServiceHostId,
                                              m_targetServiceHostKey,
                                              m_targetServiceCertificateHash);

            m_relayHost.SuppressLogging = Settings.GetBool("TcpRelay.SuppressLogging", true);
            // A null certificate means no certificate is added to the security context for
            // incoming calls.
            m_relayHost.RpcClientCertificate = m_serverCert;
            m_relayHost.Start();
        }

        internal override void Disconnect()
        {
            m_logger.DebugFormat("Disconnecting");
            if (m_relayHost != null)
            {
                try
                {
                    m_logger.DebugFormat("Relay host online: {0}, pulling the plug", m_relayHost.Connected());
                    // Dispose errors are swallowed so a broken connection can still be cleared and
                    // reconnected.
                    m_relayHost.Dispose();
                }
                catch { }
                m_relayHost = null;
            }
        }
    }
}
