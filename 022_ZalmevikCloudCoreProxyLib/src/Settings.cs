using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// The connector's settings, kept as values of the machine-wide registry key
    /// HKLM\Software\Zalmevik\Cloud. A value that is absent, or that the key cannot be opened
    /// for, reads as the caller's default.
    /// </summary>
    public static class Settings
    {
        const string KEY_LOCATION = "Software\\Zalmevik\\Cloud";

        // Value names shared with the mobile proxy client's settings (074).
        const string PROXY_ID = "proxyId";
        const string INTERNAL_PROXY_PORT = "internalProxyPort";
        const string CONNECTOR_CLIENT_LOG_FOLDER_PATHS = "connectorClientLogFolderPaths";
        const int INTERNAL_PROXY_PORT_DEFAULT = 9521;

        /// <summary>
        /// The value name of MaxLdapPoolSize, named in the LDAP pool's warning.
        /// </summary>
        public const string MAX_LDAP_POOL_SIZE = "LDAP.MaxPoolSize";

        #region registration and cloud endpoint

        /// <summary>
        /// The tenant (customer) id this connector is registered to; null before registration.
        /// </summary>
        public static string ProxyId { get { return GetString(PROXY_ID, null); } set { SetString(PROXY_ID, value); } }

        /// <summary>
        /// This connector's own id; Guid.Empty before registration.
        /// </summary>
        public static Guid ProxyGuid { get { return GetGuid("proxyGuid", Guid.Empty); } set { SetGuid("proxyGuid", value); } }

        /// <summary>
        /// The cloud's RPC endpoint (secure_rpc.svc of the tenant's pod).
        /// </summary>
        public static string CoreUrl { get { return GetString("coreUrl", null); } set { SetString("coreUrl", value); } }
        public static string CloudLoc { get { return GetString("cloudLocation", null); } set { SetString("cloudLocation", value); } }
        public static string InitialTenantAlias { get { return GetString("initialTenantAlias", null); } set { SetString("initialTenantAlias", value); } }
        public static string ClientCertThumbprint { get { return GetString("clientCertThumbprint", null); } set { SetString("clientCertThumbprint", value); } }
        public static string ServerCertThumbprint { get { return GetString("serverCertThumbprint", null); } set { SetString("serverCertThumbprint", value); } }
        public static string RootCertThumbprint { get { return GetString("rootCertThumbprint", null); } set { SetString("rootCertThumbprint", value); } }
        public static string HostCertThumbprint { get { return GetString("hostCertThumbprint", null); } set { SetString("hostCertThumbprint", value); } }
        public static bool UpdateCoreUrl { get { return GetBool("UpdateCoreUrl", true); } }
        public static bool UseRestRPC { get { return GetBool("UseRestRPC", false); } }
        public static bool SkipServerCertCheck { get { return GetBool("SkipServerCertCheck", false); } }
        public static bool CheckCRLs { get { return GetBool("CheckCRLs", true); } }
        public static int ConnectionLimit { get { return GetInt("ConnectionLimit", 100); } }
        public static string ConnectorProtocolBypassList { get { return GetString("ConnectorProtocolBypassList", string.Empty); } }

        /// <summary>
        /// The cloud pipes this connector offers, in order of preference.
        /// </summary>
        public static string[] SupportedRpcMechs { get { return GetStrings("SupportedRpcMechs", new[] { "TcpRelay", "DirectTcp", "DirectTcp.Transport", "DeadLetter" }); } }
        public static int ProxyMaxConnectionAttempts { get { return GetInt("ProxyMaxConnectionAttempts", 3); } }
        public static int SbInfoInterval { get { return GetInt("SbInfoInterval", 300); } }
        public static bool ProxyPingLogEnabled { get { return GetBool("ProxyPingLogEnabled", false); } }
        public static bool DisallowRemoteExit { get { return GetBool("DisallowRemoteExit", false); } }
        public static bool NavelGazingEnabled { get { return GetBool("NavelGazingEnabled", false); } }

        // WCF endpoint timeouts, in seconds.
        public static int EndpointTimeoutOpen { get { return GetInt("EndpointTimeoutOpen", 60); } set { SetInt("EndpointTimeoutOpen", value); } }
        public static int EndpointTimeoutClose { get { return GetInt("EndpointTimeoutClose", 60); } set { SetInt("EndpointTimeoutClose", value); } }
        public static int EndpointTimeoutRecv { get { return GetInt("EndpointTimeoutRecv", 600); } set { SetInt("EndpointTimeoutRecv", value); } }
        public static int EndpointTimeoutSend { get { return GetInt("EndpointTimeoutSend", 60); } set { SetInt("EndpointTimeoutSend", value); } }

        // RPC (de)serialization type lists, used until the cloud sends its own.
        public static bool RpcWhitelistTypesSend { get { return GetBool("Rpc.WhitelistTypesSend", false); } }
        public static bool RpcBlacklistTypesSend { get { return GetBool("Rpc.BlacklistTypesSend", false); } }
        public static bool RpcBlacklistTypesRecv { get { return GetBool("Rpc.BlacklistTypesRecv", false); } }
        public static string[] RpcBlacklistedTypesSend { get { return GetStrings("Rpc.BlacklistedTypesSend", new string[0]); } }
        public static string[] RpcBlacklistedTypesRecv { get { return GetStrings("Rpc.BlacklistedTypesRecv", new string[0]); } }

        #endregion

        #region the on-premises host

        public static int InternalProxyPort { get { return GetInt(INTERNAL_PROXY_PORT, INTERNAL_PROXY_PORT_DEFAULT); } set { SetInt(INTERNAL_PROXY_PORT, value); } }

        /// <summary>
        /// The address other machines reach this connector's on-premises RPC host at.
        /// </summary>
        public static string InternalProxyUri
        {
            get
            {
                var properties = IPGlobalProperties.GetIPGlobalProperties();
                var fqdn = string.IsNullOrEmpty(properties.DomainName) ? properties.HostName : properties.HostName + "." + properties.DomainName;
                return string.Format("net.tcp://{0}:{1}/OnPremRpc", fqdn, InternalProxyPort);
            }
        }
        public static string ProxyRpcServicePrincipalNamePrefix { get { return GetString("ProxyRpcServicePrincipalNamePrefix", "ZalmevikProxyRpc/"); } }
        public static int OnPremiseTcpHostRetryInterval { get { return GetInt("OnPremiseTcpHostRetryInterval", 60); } }
        public static bool AddFirewallExceptions { get { return GetBool("AddFirewallExceptions", true); } }
        public static string[] ConnectorClientLogFolderPaths { get { return GetStrings(CONNECTOR_CLIENT_LOG_FOLDER_PATHS, new string[0]); } set { SetStrings(CONNECTOR_CLIENT_LOG_FOLDER_PATHS, value); } }
        public static bool AllowLogPullsToCloud { get { return GetBool("AllowLogPullsToCloud", true); } }
        public static bool WindowsAuthServiceListenOnHttpAlso { get { return GetBool("WindowsAuthServiceListenOnHttpAlso", false); } }
        public static string WindowsAuthServiceClientCredType { get { return GetString("WindowsAuthServiceClientCredType", null); } }
        public static string SignalRTransport { get { return GetString("SignalRTransport", null); } }
        public static int KmipConnectionTimeoutMilliSecs { get { return GetInt("KmipConnectionTimeoutMilliSecs", 30000); } }
        public static int NumRadiusWorkerThreads { get { return GetInt("Radius.NumWorkerThreads", 4); } }
        public static int RadiusWorkerPullTimeoutMS { get { return GetInt("Radius.WorkerPullTimeoutMS", 1000); } }
        public static bool RemoveBOMFromTrustCallback { get { return GetBool("RemoveBOMFromTrustCallback", true); } }
        public static bool TrustControllerSsoTokenCacheEnabled { get { return GetBool("TrustController.SsoTokenCacheEnabled", true); } }
        public static int TrustControllerSsoTokenCacheMaxLimit { get { return GetInt("TrustController.SsoTokenCacheMaxLimit", 1000); } }
        public static int TrustControllerSsoTokenCacheEntryTtlMinutes { get { return GetInt("TrustController.SsoTokenCacheEntryTtlMinutes", 5); } }

        #endregion

        #region background jobs (intervals in seconds)

        public static int SettingsUpdateInterval { get { return GetInt("SettingsUpdateInterval", 3600); } }
        public static int LogEnvironmentInfoInterval { get { return GetInt("LogEnvironmentInfoInterval", 24 * 3600); } }
        public static int SetupInternalProxyUriInterval { get { return GetInt("SetupInternalProxyUriInterval", 3600); } }
        public static int NotifyDomainInfoInterval { get { return GetInt("NotifyDomainInfoInterval", 3600); } }
        public static int UserChangeCheckInterval { get { return GetInt("UserChangeCheckInterval", 300); } }
        public static int UserChangesBatchUpdate { get { return GetInt("UserChangesBatchUpdate", 100); } }
        public static TimeSpan GroupsEnumerationErrorEventNotifierInterval { get { return TimeSpan.FromSeconds(GetInt("AD.GroupsEnumerationErrorEventNotifierInterval", 3600)); } }

        public static bool AutoUpdateEnabled { get { return GetBool("AutoUpdateEnabled", true); } }
        public static bool AutoUpdatePrevented { get { return GetBool("AutoUpdatePrevented", false); } }
        public static int AutoUpdateIntervalMin { get { return GetInt("AutoUpdateIntervalMin", 3600); } }
        public static int AutoUpdateIntervalMax { get { return GetInt("AutoUpdateIntervalMax", 4 * 3600); } }

        /// <summary>
        /// The hours auto-update may run in (REG_BINARY); null runs it at random intervals.
        /// </summary>
        public static byte[] AutoUpdateSchedule { get { return GetBinary("AutoUpdateSchedule", null); } }
        public static string DefaultAutoUpdateLocation { get { return GetString("DefaultAutoUpdateLocation", null); } }

        #endregion

        #region Active Directory

        /// <summary>
        /// The domain this machine is joined to, unless set.
        /// </summary>
        public static string DomainName { get { return GetString("domainName", IPGlobalProperties.GetIPGlobalProperties().DomainName); } }
        /// <summary>
        /// The joined domain as a DN (DC=corp,DC=example,DC=com).
        /// </summary>
        public static string DomainDn { get { return "DC=" + string.Join(",DC=", DomainName.Split('.')); } }
        /// <summary>
        /// Longest LDAP filter the connector builds in one search.
        /// </summary>
        public static int LdapSearchFilterLengthLimit { get { return GetInt("LdapSearchFilterLengthLimit", 10240); } }
        public static int MaxDegreeOfParallelism { get { return GetInt("degreeOfParallelism", 4); } }
        public static string ActiveDirectoryGroupsLookupMode { get { return GetString("AD.GroupsLookupMode", null); } }
        public static bool UseOldGetGroupMethod { get { return GetBool("AD.UseOldGetGroupMethod", false); } }
        public static bool UseAllUserGroupDetectMethods { get { return GetBool("AD.UseAllUserGroupDetectMethods", false); } }
        public static bool SkipDnExpansionForTokenGroups { get { return GetBool("AD.SkipDnExpansionForTokenGroups", false); } }
        public static bool EnableWhenUACMissing { get { return GetBool("AD.EnableWhenUACMissing", false); } }
        public static bool AllowResetPasswordToCheckPasswordPolicy { get { return GetBool("AD.AllowResetPasswordToCheckPasswordPolicy", false); } }
        public static bool ActiveDirectoryDiscoverForeignForests { get { return GetBool("AD.DiscoverForeignForests", true); } }
        public static bool ActiveDirectorySearchUndiscoveredDomains { get { return GetBool("AD.SearchUndiscoveredDomains", true); } }
        public static bool ActiveDirectoryGetSiteInfo { get { return GetBool("AD.GetSiteInfo", true); } }
        public static bool ActiveDirectoryGetSiteServers { get { return GetBool("AD.GetSiteServers", true); } }
        public static bool ActiveDirectoryFindSiteInfoFromForeignForests { get { return GetBool("AD.FindSiteInfoFromForeignForests", false); } }
        public static bool ActiveDirectoryCompleteInfoForUnwhitelisted { get { return GetBool("AD.CompleteInfoForUnwhitelisted", false); } }
        public static string[] ActiveDirectoryWhiteListedDomainControllers { get { return GetStrings("AD.WhiteListedDomainControllers", new string[0]); } }
        public static int GCAttributeCacheDuration { get { return GetInt("AD.GCAttributeCacheDuration", 3600); } }
        public static bool UseTokenGroupsCache { get { return GetBool("AD.UseTokenGroupsCache", true); } }
        public static bool UseTokenGroupsCacheForNotFoundSids { get { return GetBool("AD.UseTokenGroupsCacheForNotFoundSids", true); } }
        public static TimeSpan TokenGroupsResolvedSidsTtl { get { return TimeSpan.FromSeconds(GetInt("AD.TokenGroupsResolvedSidsTtl", 3600)); } }
        public static TimeSpan TokenGroupsNotFoundSidsTtl { get { return TimeSpan.FromSeconds(GetInt("AD.TokenGroupsNotFoundSidsTtl", 600)); } }
        public static int CredCacheTTL { get { return GetInt("CredCacheTTL", 10); } }
        public static int CredCacheSweep { get { return GetInt("CredCacheSweep", 60); } }

        /// <summary>
        /// The user attributes whose change the cloud wants to hear of; null until the cloud sent them.
        /// </summary>
        public static string[] UserMonitorAttributes { get { return GetStrings("ADUserMonitor.Attributes", null); } }
        public static string[] UserMonitorAdditionalAttributes { get { return GetStrings("ADUserMonitor.AdditionalAttributes", new string[0]); } }

        #endregion

        #region LDAP directories

        public static int MaxLdapPoolSize { get { return GetInt(MAX_LDAP_POOL_SIZE, 20); } }
        public static bool IsPooledLdapConnectedTestEnabled { get { return GetBool("LDAP.PooledConnectedTestEnabled", true); } }
        public static int IbmSdsShadowExpireDays { get { return GetInt("LDAP.IbmSdsShadowExpireDays", 90); } }
        public static string IbmSdsPwAlgorithm { get { return GetString("LDAP.IbmSdsPwAlgorithm", "SSHA"); } }

        #endregion

        #region web proxy

        /// <summary>
        /// The cloud hosts the forward web proxy lets requests through to: those set, else the
        /// host of CoreUrl.
        /// </summary>
        public static string[] WebProxyHosts
        {
            get
            {
                Uri core;
                var hosts = Uri.TryCreate(CoreUrl ?? string.Empty, UriKind.Absolute, out core) ? new[] { core.Host } : new string[0];
                return GetStrings("WebProxy.Hosts", hosts);
            }
        }

        /// <summary>
        /// Sets the web proxy this process's HTTP calls go through: the given address and bypass
        /// list (';'-separated), or else those set under WebProxy.Url / WebProxy.BypassList. With
        /// no address the system's proxy stays. An address that is no URL calls onInvalidUrl.
        /// </summary>
        /// <summary>
        /// A web proxy is set by hand (WebProxy.Url), optionally with its own account.
        /// </summary>
        public static bool UseManualWebProxy { get { return !string.IsNullOrEmpty(GetString("WebProxy.Url", null)); } }
        public static string WebProxyUsername { get { return GetString("WebProxy.Username", null); } }
        public static string WebProxyPassword { get { return GetString("WebProxy.Password", string.Empty); } }

        public static void RefreshWebProxySettings(string proxyUrl, string bypassList, Action onInvalidUrl)
        {
            proxyUrl = proxyUrl ?? GetString("WebProxy.Url", null);
            bypassList = bypassList ?? GetString("WebProxy.BypassList", null);
            if (string.IsNullOrWhiteSpace(proxyUrl))
                return;
            Uri address;
            if (!Uri.TryCreate(proxyUrl, UriKind.Absolute, out address))
            {
                if (onInvalidUrl != null)
                    onInvalidUrl();
                return;
            }
            var bypass = (bypassList ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(b => b.Trim()).ToArray();
            WebRequest.DefaultWebProxy = new WebProxy(address, GetBool("WebProxy.BypassOnLocal", true), bypass) { UseDefaultCredentials = true };
        }

        #endregion

        /// <summary>
        /// Every value under the settings key, one "name = value" a line.
        /// </summary>
        public static string DumpAllSetttings()
        {
            GetValue(string.Empty);
            var sb = new StringBuilder();
            if (m_readerKey != null)
            {
                foreach (var name in m_readerKey.GetValueNames())
                {
                    var value = m_readerKey.GetValue(name);
                    sb.AppendFormat("{0} = {1}", name, value is string[] ? string.Join("|", (string[])value) : value is byte[] ? BitConverter.ToString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture)).AppendLine();
                }
            }
            return sb.ToString();
        }

        static RegistryKey m_writerKey;
        static RegistryKey m_readerKey;

        static void OpenKeyForWrite()
        {
            if (m_writerKey == null)
            {
                m_writerKey = Registry.LocalMachine.CreateSubKey(KEY_LOCATION, RegistryKeyPermissionCheck.ReadWriteSubTree);
                m_readerKey = m_writerKey;
            }
        }

        static object GetValue(string name)
        {
            if (m_readerKey == null)
            {
                try
                {
                    m_readerKey = Registry.LocalMachine.OpenSubKey(KEY_LOCATION, false);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return m_readerKey == null ? null : m_readerKey.GetValue(name);
        }

        public static string GetString(string name, string defaultValue)
        {
            object value = GetValue(name);
            return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string GetString(string name)
        {
            return GetString(name, null);
        }

        public static void SetString(string name, string value)
        {
            OpenKeyForWrite();
            m_writerKey.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
        }

        /// <summary>
        /// A REG_DWORD, or a string holding a number.
        /// </summary>
        public static int GetInt(string name, int defaultValue)
        {
            object value = GetValue(name);
            if (value is int)
                return (int)value;
            int parsed;
            if (value is string && int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                return parsed;
            return defaultValue;
        }

        /// <summary>
        /// The number set under the name, or null when none is.
        /// </summary>
        public static int? GetInt(string name)
        {
            object value = GetValue(name);
            if (value is int)
                return (int)value;
            int parsed;
            if (value is string && int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                return parsed;
            return null;
        }

        public static void SetInt(string name, int value)
        {
            OpenKeyForWrite();
            m_writerKey.SetValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// A REG_DWORD (0 is false), or a string "true"/"false" (or a number).
        /// </summary>
        public static bool GetBool(string name, bool defaultValue)
        {
            object value = GetValue(name);
            if (value is int)
                return (int)value != 0;
            if (value is string)
            {
                bool parsed;
                if (bool.TryParse((string)value, out parsed))
                    return parsed;
                int number;
                if (int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return number != 0;
            }
            return defaultValue;
        }

        public static void SetBool(string name, bool value)
        {
            SetInt(name, value ? 1 : 0);
        }

        public static bool GetBool(string name)
        {
            return GetBool(name, false);
        }

        /// <summary>
        /// A string kept protected for this machine (DPAPI, machine scope) as base64; null when
        /// none is set.
        /// </summary>
        public static string GetSecureString(string name)
        {
            return GetSecureString(name, null);
        }

        public static string GetSecureString(string name, string defaultValue)
        {
            string stored = GetString(name);
            if (stored == null)
                return defaultValue;
            byte[] value = System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(stored), null,
                System.Security.Cryptography.DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(value);
        }

        public static void SetSecureString(string name, string value)
        {
            byte[] protectedValue = System.Security.Cryptography.ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null,
                System.Security.Cryptography.DataProtectionScope.LocalMachine);
            SetString(name, Convert.ToBase64String(protectedValue));
        }

        /// <summary>
        /// A REG_MULTI_SZ.
        /// </summary>
        public static string[] GetStrings(string name, string[] defaultValue)
        {
            return GetValue(name) as string[] ?? defaultValue;
        }

        public static string[] GetStrings(string name)
        {
            return GetStrings(name, null);
        }

        public static Guid GetGuid(string name, Guid defaultValue)
        {
            Guid parsed;
            return Guid.TryParse(GetString(name, null), out parsed) ? parsed : defaultValue;
        }

        public static void SetGuid(string name, Guid value)
        {
            SetString(name, value.ToString());
        }

        /// <summary>
        /// A REG_BINARY.
        /// </summary>
        public static byte[] GetBinary(string name, byte[] defaultValue)
        {
            return GetValue(name) as byte[] ?? defaultValue;
        }

        public static void SetBinary(string name, byte[] value)
        {
            OpenKeyForWrite();
            m_writerKey.SetValue(name, value ?? new byte[0], RegistryValueKind.Binary);
        }

        /// <summary>
        /// A DataEntity kept as its JSON text.
        /// </summary>
        public static DataEntity GetDataEntity(string name, DataEntity defaultValue)
        {
            var json = GetString(name, null);
            return json == null ? defaultValue : JsonConvert.DeserializeObject<DataEntity>(json);
        }

        public static void SetDataEntity(string name, DataEntity value)
        {
            SetString(name, JsonConvert.SerializeObject(value));
        }

        public static void SetStrings(string name, string[] values)
        {
            OpenKeyForWrite();
            m_writerKey.SetValue(name, values, RegistryValueKind.MultiString);
        }
    }
}
