/*
 * Receives configuration and control calls from the cloud for the on-premise connector and applies
 * them locally. ConfigConnector stores the received settings entity in a shared static field under
 * a lock, then runs a fixed sequence of updaters that each read that stored entity rather than
 * their own argument: per-tenant overrides, endpoint timeouts, log4net XML attributes, RPC
 * deserialization type lists, typed registry values, LDAP configurations and finally the web proxy
 * config. A change to any endpoint timeout makes CloudPipeHostManager tear down and rebuild the
 * cloud pipe. The static getters at the end read the same stored entity and fall back to fixed
 * defaults when a key is missing. Exit schedules a delayed process termination unless local
 * settings forbid it, and the service and feature calls forward to ServiceManagerHelper.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.ProxyLDAP;
using Zalmevik.Dravonex.Core.Net;
using System.Text;
using System.Linq;

namespace Zalmevik.Cloud.Core.ADProxy
{
    /// <summary>
    /// Cloud Proxy - starting point on the cloud for requests made by connector on-premise. We chose to implement as a service rather than using inneract runtime.
    /// Conversation initiated by connector, Cloud needs to know where the connector is that it can only call back to.
    /// </summary>
    public class CoreProxy : CloudOnlyRpcController, ICoreProxy, IConnectorConfigurator
    {
        /// <summary>
        /// One logger shared by all instances, since every settings field it reports on is static.
        /// </summary>
        private static readonly ILog s_logger = LogManager.GetLogger("CoreProxy");

        /// <summary>
        /// Latest entity pushed by the cloud; it starts empty so the getters below return their
        /// defaults until the first ConfigConnector call. Each push replaces it whole rather than
        /// merging, so a key left out of a later push is treated as absent.
        /// </summary>
        private static DataEntity s_settings = new DataEntity();

        /// <summary>
        /// Serializes ConfigConnector calls so one push's updaters all run against the same stored
        /// entity and cannot interleave with another push.
        /// </summary>
        private static readonly object s_lock = new object();

        /// <summary>
        /// Cloud decided it wants go gracefully shutdown the connector. Connector likely just sits on boot and waits for this to be restarted.
        /// Restart the boot process.
        /// </summary>
        public void Exit()
        {
            // Checked before anything is scheduled, so when remote exit is disallowed the cloud's
            // call fails with this exception and the process keeps running.
            if (Settings.DisallowRemoteExit)
            {
                throw new InvalidOperationException("Remote exit is disallowed");
            }
            
            // The exit runs on a queued work item after a 5-second sleep, so Exit itself returns
            // at once and its RPC reply can be sent back before the process ends.
            Zalmevik.Dravonex.Core.Threading.QueueUserWorkItem(() =>
            {
                System.Threading.Thread.Sleep(5 * 1000);
                // Records the restart in the System event log as a warning under the Service
                // Control Manager source, using the same number as the exit code below.
                using (var log = new EventLog("System"))
                {
                    log.Source = "Service Control Manager";
                    log.WriteEntry("Zalmevik cloud initiated connector restart", EventLogEntryType.Warning, 13579);
                }

                s_logger.DebugFormat("Exiting connector process with exit code 13579");
                // Ends the process directly; the cloud pipe is not disconnected first.
                Environment.Exit(13579);
            },"CoreProxyExit");
        }

        public void StartService(string serviceName)
        {
            ServiceManagerHelper.StartService(serviceName);
        }

        public void StopService(string serviceName)
        {
            ServiceManagerHelper.StopService(serviceName);
        }

        public ICollection<string> GetRpcInterfaces()
        {
            return ServiceManagerHelper.GetRpcInterfaces();
        }

        public ICollection<string> GetFeatures()
        {
            return ServiceManagerHelper.GetFeatures();
        }

        /// <summary>
        /// Routes to whichever registered configurator matches the type name; this class answers to
        /// the name returned by GetConnectorConfiguratorTypeName.
        /// </summary>
        public void Config(string connectorConfiguratorType, DataEntity configData)
        {
            ConnectorConfiguratorManager.Dispatch(connectorConfiguratorType, configData);
        }

        /// <summary>
        /// cloud told us our information and let us adjust our settings using the package it sent
        /// </summary>
        /// <deprecated>Please use Config</deprecated>
        /// <param name="settings">package of all available information</param>
        public void UpdateSettings(DataEntity settings)
        {
            s_logger.WarnFormat($"UpdateSettings is deprecated. Next time please call ICoreProxy.Config.");
            // The deprecated entry point does exactly what ConfigConnector does, adding only a
            // warning in the log.
            ConfigConnector(settings);
        }

        public string GetConnectorConfiguratorTypeName()
        {
            return "CoreProxy";
        }

        /// <summary>
        /// cloud told us our information and let us adjust our settings using the package it sent
        /// </summary>
        /// <param name="settings">package of all available information</param>
        public void ConfigConnector(DataEntity settings)
        {
            s_logger.DebugFormat($"Cloud initiated ConfigConnector CoreProxy settings.");
            lock (s_lock)
            {
                // Must be assigned before the updaters run, because each of them reads s_settings
                // and not the settings parameter.
                s_settings = settings;
                foreach (var item in settings.Properties)
                {
                    s_logger.DebugFormat("Received setting. Key:{0} Value:{1}", item.Key, item.Value);
                }
                // Runs inside the lock, so a timeout change that triggers a pipe reconnect keeps
                // other pushes waiting until the reconnect finishes.
                UpdatePerTenantSettings();
                UpdateEndpointTimeout();
                UpdateLog4NetConfig();
                UpdateRpcSettings();
                UpdateRegistrySetting();
                UpdateLdapSettings();
                // Runs last, after the per-tenant and registry values from this push have been
                // written.
                WebProxyHelper.UpdateConfig();
            }
        }

        /// <summary>
        /// Update registry settings that are per tenant, such as web proxy and feature switches.
        /// </summary>
        private void UpdatePerTenantSettings()
        {
            // Only keys named in this list are written; any other key in the push is ignored here.
            // For example, with a list of A and a push of A and B, only A is stored.
            List<string> perTenantOverrides = SettingsHelper.GetFromCloudSettings();           
            foreach (var item in s_settings.Properties)
            {
                if (perTenantOverrides.Contains(item.Key))
                {
                    s_logger.DebugFormat("Updating tenant setting {0} to {1}", item.Key, item.Value);
                    SettingsHelper.SetValue(item.Key, item.Value);
                }
            }
        }

        private void UpdateEndpointTimeout()
        {
            //
            // Check the settings to see if the Endpoint Timeouts have been passed
            // 
            // Each retrieved value, if different from the current Registry value, 
            // is cached off and the there is a final check to pull down the 
            // CloudPipe only if another service call is realize 
            // 
            // This is to prevent a needless pipe reconnection.  The timeouts only 
            // come into play per Endpoint connection.  So if the timeouts are updated
            // between calls, there is no need to reconnect the Cloud Pipe before a 
            // smart card pop-up, cdagent authentication, etc...
            bool updateEndpointTimeout = false;

            // Each of the four timeouts is written only when present and different from the
            // current value. Example: Open 30 equal to the stored 30 and Recv 60 against a stored
            // 120 writes only Recv and sets the flag.
            if (s_settings.Has(CoreProxySettings.EndpointTimeoutOpen))
            {
                int tmpValue = s_settings.Get<int>(CoreProxySettings.EndpointTimeoutOpen);
                if (tmpValue != Settings.EndpointTimeoutOpen)
                {
                    Settings.EndpointTimeoutOpen = tmpValue;
                    updateEndpointTimeout = true;
                }
            }

            if (s_settings.Has(CoreProxySettings.EndpointTimeoutClose))
            {
                int tmpValue = s_settings.Get<int>(CoreProxySettings.EndpointTimeoutClose);
                if (tmpValue != Settings.EndpointTimeoutClose)
                {
                    Settings.EndpointTimeoutClose = tmpValue;
                    updateEndpointTimeout = true;
                }
            }

            if (s_settings.Has(CoreProxySettings.EndpointTimeoutRecv))
            {
                int tmpValue = s_settings.Get<int>(CoreProxySettings.EndpointTimeoutRecv);
                if (tmpValue != Settings.EndpointTimeoutRecv)
                {
                    Settings.EndpointTimeoutRecv = tmpValue;
                    updateEndpointTimeout = true;
                }
            }

            if (s_settings.Has(CoreProxySettings.EndpointTimeoutSend))
            {
                int tmpValue = s_settings.Get<int>(CoreProxySettings.EndpointTimeoutSend);
                if (tmpValue != Settings.EndpointTimeoutSend)
                {
                    Settings.EndpointTimeoutSend = tmpValue;
                    updateEndpointTimeout = true;
                }
            }

            if (updateEndpointTimeout)
            {
                s_logger.DebugFormat("Updated Endpoint timeouts - Open:{0}, " +
                    "Close:{1}, Recv:{2}, Send:{3}", Settings.EndpointTimeoutOpen, Settings.EndpointTimeoutClose, Settings.EndpointTimeoutRecv, Settings.EndpointTimeoutSend);
                // One reconnect covers however many timeouts changed; Reconnect disconnects the
                // current pipe and then connects from scratch.
                CloudPipeHostManager.Reconnect();
            }
        }

        private void UpdateLog4NetConfig()
        {
            // Without this key the log4net file is left untouched.
            if (!s_settings.Has(CoreProxySettings.Log4NetConfig))
            {
                return;
            }

            try
            {
                bool isLoggingChanged = false;

                // The config file is read from and written back to the default working folder.
                string log4NetFilePath = Path.Combine(EnvironmentConfig.DefaultWorkingFolder, "log4net.config");
                XDocument log4netConfig = XDocument.Load(log4NetFilePath);

                var log4NetSettings = s_settings.Get<DataEntity>(CoreProxySettings.Log4NetConfig);
                // Each property name is an XPath into the log4net config, and its value goes into
                // the selected element's value attribute; for example a path selecting a level
                // element with value DEBUG sets that element's value attribute to DEBUG if it held
                // something else.
                foreach (string xpath in log4NetSettings.PropertyNames)
                {
                    var xattr = log4netConfig.XPathSelectElement(xpath).Attribute("value");
                    string value = log4NetSettings.Get(xpath);
                    s_logger.DebugFormat("Received log4net config. XPath:{0} Value:{1}", xpath, value);
                    if (xattr.Value != value)
                    {
                        xattr.SetValue(value);
                        isLoggingChanged = true;
                    }
                }
                // Saved only when at least one attribute actually changed, so repeating an
                // identical push does not rewrite the file.
                if (isLoggingChanged)
                {
                    log4netConfig.Save(log4NetFilePath);
                }
            }
            catch (Exception e)
            {
                // Any failure here, such as a missing file or a path that selects nothing, is
                // logged and swallowed so the remaining updaters still run; since Save comes after
                // the loop, changes from before the failure are not written.
                s_logger.ErrorFormat("Failed to set log4Net config, exception: {0}", e);
            }

        }

        private void UpdateRpcSettings()
        {
            try
            {
                // With no RpcSettings key an empty entity is used, so every value below falls back
                // to the local Settings default.
                var rpcSettings = s_settings.Get<DataEntity>(CoreProxySettings.RpcSettings, new DataEntity());
                s_logger.DebugFormat("Received RPC settings config: {0}", rpcSettings.Dump());

                // Send-side flags take the cloud value when present, else the locally configured
                // one.
                SystemSettings.WhitelistDeserializationSend = rpcSettings.Get<bool>("WhitelistTypesSend", Settings.RpcWhitelistTypesSend);
                SystemSettings.BlacklistDeserializationSend = rpcSettings.Get<bool>("BlacklistTypesSend", Settings.RpcBlacklistTypesSend);

                // The cloud's type list replaces the local one only when it has at least one
                // entry; an empty or missing list restores the local default instead of clearing
                // it.
                var whitelistTypesRecv = rpcSettings.GetIEnumerable<string>("BlacklistedTypesSend");
                if (whitelistTypesRecv.Any())
                {
                    SystemSettings.BlacklistedTypesSend = whitelistTypesRecv.ToArray();
                }
                else
                {
                    SystemSettings.BlacklistedTypesSend = Settings.RpcBlacklistedTypesSend;
                }

                // The receive side carries only the blacklist flag, with the same non-empty rule
                // for its type list.
                SystemSettings.BlacklistDeserializationRecv = rpcSettings.Get<bool>("BlacklistTypesRecv", Settings.RpcBlacklistTypesRecv);

                whitelistTypesRecv = rpcSettings.GetIEnumerable<string>("BlacklistedTypesRecv");
                if (whitelistTypesRecv.Any())
                {
                    SystemSettings.BlacklistedTypesRecv = whitelistTypesRecv.ToArray();
                }
                else
                {
                    SystemSettings.BlacklistedTypesRecv = Settings.RpcBlacklistedTypesRecv;
                }
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Failed to set RPC settings config, exception: {0}", e);
            }
        }

        private void UpdateRegistrySetting()
        {
            DataEntity registrySetting;
            // Without this key nothing is written to the registry.
            if (!s_settings.TryGet(CoreProxySettings.RegistryConfig, out registrySetting))
            {
                return;
            }

            foreach (string propertyName in registrySetting.PropertyNames)
            {
                // The runtime type of each value picks the matching Settings setter; for example a
                // bool true goes through SetBool, while a type outside the listed seven, such as
                // long, is only logged and skipped.
                Type t = registrySetting.GetTypeOf(propertyName);
                s_logger.DebugFormat("Setting registry value {0}", propertyName);
                if (t == typeof(byte[]))
                {
                    Settings.SetBinary(propertyName, registrySetting.Get<byte[]>(propertyName));
                }
                else if (t == typeof(bool))
                {
                    Settings.SetBool(propertyName, registrySetting.Get<bool>(propertyName));
                }
                else if (t == typeof(Guid))
                {
                    Settings.SetGuid(propertyName, registrySetting.Get<Guid>(propertyName));
                }
                else if (t == typeof(int))
                {
                    Settings.SetInt(propertyName, registrySetting.Get<int>(propertyName));
                }
                else if (t == typeof(string))
                {
                    Settings.SetString(propertyName, registrySetting.Get<string>(propertyName));
                }
                else if (t == typeof(string[]))
                {
                    Settings.SetStrings(propertyName, registrySetting.Get<string[]>(propertyName));
                }
                else if (t == typeof(DataEntity))
                {
                    Settings.SetDataEntity(propertyName, registrySetting.Get<DataEntity>(propertyName));
                }
                else
                {
                    s_logger.WarnFormat("Unknown type of value {0}", t);
                }
            }
        }

        private void UpdateLdapSettings()
        {
            try
            {
                // A missing key yields an empty list, so no LDAP service object is created.
                var LdapSettings = s_settings.Get<List<DataEntity>>(CoreProxySettings.LdapSettings, new List<DataEntity>());
                if (LdapSettings.Count() > 0)
                {
                    // A fresh service object is used per push; each received item is turned into a
                    // config and added through it.
                    var ldapService = new ProxyLDAPRpcService();
                    var ldapConfigDetails = new StringBuilder();

                    foreach (var item in LdapSettings)
                    {
                        // propogate settings into ProxyLDAPRPCService's LdapConfig list, updating ldap if already present.
                        var ldapConfig = new LDAPConfigV2(item);
                        ldapService.AddOrUpdateLDAPConfig(ldapConfig);

                        // ready to log: update secrets
                        item.Set("password", "** set **");
                        // Placeholders overwrite password and userName only after the item has
                        // been turned into a config and added, so the log line below carries no
                        // credential values.
                        item.Set("userName", "** set **");
                        ldapConfigDetails.AppendLine(item.Dump());
                        ldapConfigDetails.AppendLine("----------");
                    }
                    s_logger.DebugFormat("Received LDAP settings config: {0}", ldapConfigDetails.ToString());

                }
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Failed to set LDAP settings config, exception: {0}", e);
            }
        }

        /// <summary>
        /// Returns the stored entity itself, the one replaced on each ConfigConnector call.
        /// </summary>
        internal static DataEntity GetSettings()
        {
            return s_settings;
        }

        public static bool IsTenantEnabled()
        {
            // Defaults when the cloud has not sent the key: tenant enabled true, web proxy port
            // 8080, web proxy enabled true.
            return GetSettings().Get<bool>(CoreProxySettings.TenantEnabled, true);
        }

        public static int GetWebProxyPort()
        {
            return GetSettings().Get<int>(CoreProxySettings.WebProxyPort, 8080);
        }

        public static bool GetWebProxyEnabled()
        {
            return GetSettings().Get<bool>(CoreProxySettings.WebProxyEnabled, true);
        }


        public static string GetWebProxyHostname()
        {
            return GetSettings().Get(CoreProxySettings.WebProxyHostname);
        }
    }
}
