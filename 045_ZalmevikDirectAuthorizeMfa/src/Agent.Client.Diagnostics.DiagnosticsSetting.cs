using Zalmevik.DirectAuthorize.Common;
using System;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Implement the ICisSettingSource interface.
    /// </summary>
    public class DiagnosticsSetting : ICisSettingSource
    {
        private readonly string m_webProxySpecific;
        private readonly Func<string, Credential> m_proxyCredential;

        /// <summary>
        /// The constructor which specifies the web proxy server and credential.
        /// </summary>
        /// <param name="webProxySpecific">The given web proxy override to override other settings.</param>
        /// <param name="proxyCredential">The given web proxy credential to override other settings.</param>
        public DiagnosticsSetting(string webProxySpecific = null, Func<string, Credential> proxyCredential = null)
        {
            m_webProxySpecific = webProxySpecific;
            m_proxyCredential = proxyCredential;
        }

        /// <summary>
        /// The given tenant override to override other settings.
        /// </summary>
        public string TenantOverride { get { return AgentSettings.TenantUrlOveride; } }

        /// <summary>
        /// The given connector override to override other settings.
        /// </summary>
        public string ConnectorOverride { get { return AgentSettings.ConnectorUrlOveride; } }

        /// <summary>
        /// Indicate if cloud proxy should be disabled.
        /// </summary>
        public bool DisableCloudProxy { get { return AgentSettings.DisableCloudProxy; } }

        /// <summary>
        /// Indicate if ignoring IWA certificate in case of error.
        /// </summary>
        public bool IgnoreIwaCertError { get { return AgentSettings.IgnoreIwaCertError; } }

        /// <summary>
        /// Cloud polling interval.
        /// </summary>
        public TimeSpan CloudPollingInterval { get { return AgentSettings.CloudPollingInterval; } }
        /// <summary>
        /// Connector persistent timeout.
        /// </summary>
        public TimeSpan ConnectorPersistentTimeout { get { return AgentSettings.ConnectorPersistentTimout; } }

        /// <summary>
        /// Connection timeout for invalid connector.
        /// </summary>
        public TimeSpan InvalidConnectorTimeout { get { return AgentSettings.InvalidConnectorTimout; } }

        /// <summary>
        /// Web proxy override.
        /// </summary>
        public string WebProxyOverride
        {
            // Precedence is: the proxy given to the constructor, then the configured proxy URL,
            // then the proxy override setting. An empty string at any level counts as unset.
            get
            {
                if (!string.IsNullOrEmpty(m_webProxySpecific))
                    return m_webProxySpecific;

                return string.IsNullOrEmpty(AgentSettings.WebProxyUrl) ? AgentSettings.WebProxyUrlOveride : AgentSettings.WebProxyUrl;
            }
        }

        /// <summary>
        /// Get the proxy crendential.
        /// </summary>
        /// <param name="webProxyString">The proxy.</param>
        /// <returns>The crendential.</returns>
        public Credential GetProxyCredential(string webProxyString)
        {
            if (m_proxyCredential != null)
            {
                Credential credential = m_proxyCredential.Invoke(webProxyString);
                if (credential != null)
                    return credential;
            }
            return CredentialManager.ReadCredential(webProxyString);
        }
    }
}
