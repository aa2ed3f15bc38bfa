/*
 * Exposes agent-wide configuration through the ICisSettingSource interface by reading the static
 * AgentSettings values on every property access, so nothing is cached here and a changed setting
 * is seen on the next read. Proxy credentials are not kept in settings but looked up in
 * CredentialManager by the proxy string.
 */
using Zalmevik.DirectAuthorize.Common;
using System;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Cloud setting
    /// </summary>
    public class AgentCloudSettings : ICisSettingSource
    {
        public string TenantOverride
        {
            get
            {
                return AgentSettings.TenantUrlOveride;
            }
        }

        public string ConnectorOverride
        {
            get
            {
                return AgentSettings.ConnectorUrlOveride;
            }
        }

        public string WebProxyOverride
        {
            get
            {
                // A stored WebProxyUrl takes precedence; WebProxyUrlOveride is returned only when
                // WebProxyUrl is null or empty. For example, WebProxyUrl "" with an override set
                // yields the override, while both empty yields the override's empty or null value.
                return string.IsNullOrEmpty(AgentSettings.WebProxyUrl) ? AgentSettings.WebProxyUrlOveride : AgentSettings.WebProxyUrl;
            }
        }

        public bool DisableCloudProxy
        {
            get
            {
                return AgentSettings.DisableCloudProxy;
            }
        }
        
        public bool IgnoreIwaCertError
        {
            get
            {
                return AgentSettings.IgnoreIwaCertError;
            }
        }

        public TimeSpan CloudPollingInterval
        {
            get
            {
                return AgentSettings.CloudPollingInterval;
            }
        }

        public TimeSpan ConnectorPersistentTimeout
        {
            get
            {
                return AgentSettings.ConnectorPersistentTimout;
            }
        }

        public TimeSpan InvalidConnectorTimeout
        {
            get
            {
                return AgentSettings.InvalidConnectorTimout;
            }
        }

        /// <summary>
        /// The proxy string is the key under which the credential is stored, so the caller must
        /// pass it exactly as it was saved.
        /// </summary>
        public Credential GetProxyCredential(string webProxyString)
        {
            return CredentialManager.ReadCredential(webProxyString);
        }
       
    }
}
