using log4net;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Interfaces;
using System;
using System.Linq;
using System.Collections.Generic;

using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Static facade over one shared SyncSettings instance; every sync method reads or writes the
    /// static members registered through RegisterCloudSyncSettings.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// Accepts either an instance or a Type; only static members carrying SyncSettingAttribute
        /// are registered, and a second key that also syncs to the cloud raises
        /// DuplicateKeyException.
        /// </summary>
        public static void RegisterCloudSyncSettings(object obj)
        {
            m_syncSettings.FindSyncSettings(obj);
        }

        public static void SyncFromCloud()
        {
            // Throws when the cloud returns nothing, so no setting is touched on failure; keys
            // absent from the reply keep their current values.
            var dataFromCloud = GetDataFromCloud();
            foreach (var data in dataFromCloud)
            {
                var key = data.Key;
                var value = data.Value;
                // SetValue writes to every member registered under the key, including members
                // whose direction is ToCloud.
                m_syncSettings.SetValue(key, value);
            }
        }

        public static void SyncToCloud()
        {
            // When no to-cloud setting has a non-null value, no call is made and nothing is
            // thrown.
            SetDataToCloud(m_syncSettings.GetToCloudSettings());
            return;
        }

        public static void SyncWithCloud()
        {
            // Sends local values and applies returned ones in a single round trip; a null reply
            // throws before any setting is changed.
            var dataFromCloud = SyncDataWithCloud();
            foreach (var data in dataFromCloud)
            {
                m_syncSettings.SetValue(data.Key, data.Value);
            }
        }

        /// <summary>
        /// Get a list of settings (by CloudKey) that we periodically pull from the cloud.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetFromCloudSettings()
        {
            return m_syncSettings.GetFromCloudSettings().ToList();
        }

        /// <summary>
        /// Set a setting value directly.  This should only be used in cases where we need to set it directly,
        /// for example in response to a cloud command to enroll.
        /// </summary>
        /// <param name="cloudKey"></param>
        /// <param name="value"></param>
        public static void SetValue(string cloudKey, object value)
        {
            m_syncSettings.SetValue(cloudKey, value);
        }

        /// <summary>
        /// Get data from the cloud.
        /// note: keys without data will not be return in the dictionary.
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> GetDataFromCloud()
        {
            var customerId = Settings.ProxyId;
            // Materialized so the key set is fixed before the remote call; the set itself is a
            // live HashSet that later registrations can change.
            var fromCloudKeys = m_syncSettings.GetFromCloudSettings().ToList(); 
            Dictionary<string, string> fromCloudData = null;
            try
            {
                // Note: Namespaces are not currently being passed into the CoreService, 
                // do not expect to receive settings in other namespaces back from it.
                // It is currently limited to only handling keys in the Provisioning namespace
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => fromCloudData = channel.GetSettings(customerId, fromCloudKeys));
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("GetDataFromCloud: Encountered exception: {0}", ex);
                // An inner exception reported by the cloud handler takes priority and is rethrown
                // in place of the wrapper.
                var inner = CloudExceptionHandler.GetInnerException(ex);
                if (inner != null)
                    throw inner;
                // Security failures are surfaced as a dedicated exception; any other exception is
                // swallowed and ends up as the null-result error below.
                if (ex is System.ServiceModel.Security.MessageSecurityException)
                {
                    throw new GetCloudSettingsException();
                }
                s_logger.WarnFormat("GetDataFromCloud: Swallowed exception");
            }
            // Also reached after a swallowed exception, so every failure still reaches the caller
            // as an exception.
            if (fromCloudData == null)
                throw new SyncFromCloudException("Failed to get proxy settings from Cloud service.");
            return fromCloudData;
        }

        /// <summary>
        /// Set data to the cloud.
        /// </summary>
        /// <param name="toCloudKeys"></param>
        private static void SetDataToCloud(IEnumerable<string> toCloudKeys)
        {
            var customerId = Settings.ProxyId;
            // Keys with no readable registration or a null value are dropped, so null values are
            // never sent to the cloud.
            var toCloudData = toCloudKeys.Select(s => Tuple.Create<string, SettingsData>(s, m_syncSettings.GetSettingsData(s))).Where(s => s.Item2 != null && s.Item2.Value != null).ToDictionary(s => s.Item1, s => s.Item2);
            if (toCloudData.Any())
            {
                var success = false;
                try
                {
                    // Note: Namespaces are not currently being passed into the CoreService, 
                    // do not expect to receive settings in other namespaces back from it.
                    // It is currently limited to only handling keys in the Provisioning namespace
                    ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
                    {
                        // A false return from the service is treated the same as a swallowed
                        // exception and throws SyncToCloudException below.
                        success = channel.SetSettings(customerId, toCloudData);
                    });

                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("SetDataToCloud: Encountered exception: {0}", ex);
                    var inner = CloudExceptionHandler.GetInnerException(ex);
                    if (inner != null)
                        throw inner;
                    if (ex is System.ServiceModel.Security.MessageSecurityException)
                    {
                        throw new SetCloudSettingsException();
                    }
                    s_logger.WarnFormat("SetDataToCloud: Swallowed exception");
                }
                if (!success)
                    throw new SyncToCloudException("Failed to update proxy settings to Cloud service.");
            }
        }

        /// <summary>
        /// Get data from and set data to cloud.
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> SyncDataWithCloud()
        {
            var toCloudKeys = m_syncSettings.GetToCloudSettings().ToList();
            var fromCloudKeys = m_syncSettings.GetFromCloudSettings().ToList(); 
            // Same filtering as SetDataToCloud: null values are left out of the upload.
            var toCloudData = toCloudKeys.Select(s => Tuple.Create<string, SettingsData>(s, m_syncSettings.GetSettingsData(s))).Where(s => s.Item2 != null && s.Item2.Value != null).ToDictionary(s => s.Item1, s => s.Item2);
            Dictionary<string, string> fromCloudData = null;
            try
            {
                // Note: Namespaces are not currently being passed into the CoreService, 
                // do not expect to receive settings in other namespaces back from it.
                // It is currently limited to only handling keys in the Provisioning namespace
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => fromCloudData = channel.SyncSettings(toCloudData, fromCloudKeys));
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("SyncDataWithCloud: Encountered exception: {0}", ex);
                var inner = CloudExceptionHandler.GetInnerException(ex);
                if (inner != null)
                    throw inner;
                if (ex is System.ServiceModel.Security.MessageSecurityException)
                {
                    // Security failures on a two-way sync are reported as the from-cloud
                    // exception.
                    throw new SyncFromCloudException();
                }
                s_logger.WarnFormat("SyncDataWithCloud: Swallowed exception");
            }
            if (fromCloudData == null)
                throw new SyncFromCloudException("Failed to sync proxy settings from Cloud service.");
            return fromCloudData;
        }

        /// <summary>
        /// Sync settings during start of the process in a thread safe manner
        /// </summary>
        /// <param name="tag"></param>
        public static void SyncSettingsDuringStart(string tag)
        {
            // The lock together with the flag makes the startup sync run at most once per process;
            // later callers block until the first one finishes and then only log.
            lock (s_lockForSettingsSyncDuringStart)
            {
                if (!s_settingsSyncedDuringStart)
                {
                    SyncSettingsFromCloudWithRetry(tag);
                    // Only set when no exception escapes, so if startup sync throws, the next
                    // caller tries again.
                    s_settingsSyncedDuringStart = true;
                }
                else
                {
                    s_logger.DebugFormat("Settings already synced from cloud after entering lock: tag={0}", tag);
                }
            }
        }

        /// <summary>
        /// A simple strategy that allows retry on all exceptions
        /// </summary>
        private sealed class SyncSettingsTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
        {
            public bool IsTransient(Exception ex)
            {
                // Every exception is retried, including security and duplicate-key errors, until
                // the retry count runs out.
                return true;
            }
        }

        /// <summary>
        /// Sync the settings from cloud with retry specified via settings
        /// </summary>
        /// <param name="tag"></param>
        /// <exception cref="System.ApplicationException"></exception>
        private static void SyncSettingsFromCloudWithRetry(string tag)
        {
            // use settings from "AD.SyncSettingsRetryCount", "AD.SyncSettingsRetryIntervalInSeconds"
            var maxRetries = Settings.GetInt("AD.SyncSettingsRetryCount", 3);
            // With the defaults of 3 retries at 5 seconds, there are up to 4 attempts and about 15
            // seconds of waiting before giving up.
            var retryInterval = TimeSpan.FromSeconds(Settings.GetInt("AD.SyncSettingsRetryIntervalInSeconds", 5));
            var retryPolicy = new RetryPolicy<SyncSettingsTransientErrorDetectionStrategy>(maxRetries, retryInterval);
            // Without this the first retry would run at once; with it false, every retry waits the
            // full interval.
            retryPolicy.FastFirstRetry = false;
            retryPolicy.RetryOccurred += (currentRetryCount, lastException, delay) =>
            {
                s_logger.WarnFormat("SyncSettings threw exception. Retry count: {0}, Exception: {1}, Delay={2}", currentRetryCount, lastException, delay);
            };

            // sync settings from cloud
            try
            {
                s_logger.DebugFormat("Syncing settings from cloud with retry: tag={0}", tag);
                retryPolicy.ExecuteAction(SyncWithCloud);
                s_logger.DebugFormat("Sync'ed settings from cloud: tag={0}", tag);
            }
            catch (Exception e)
            {
                // Opt-in setting; when true, startup continues with local defaults after the
                // retries run out.
                if (Settings.GetBool("AD.ContinueUponSyncSettingFailure", false))
                {
                    s_logger.WarnFormat("Continue without syncing settings from cloud: tag={0}", tag);
                }
                else
                {
                    // Wraps the last failure so startup aborts with its cause kept.
                    throw new System.ApplicationException("Failed to sync settings from cloud. Bail.", e);
                }
            }

            s_logger.DebugFormat("Groups lookup mode is '{0}'.", Settings.ActiveDirectoryGroupsLookupMode ?? "<default>");
        }

        private static SyncSettings m_syncSettings = new SyncSettings();
        private static log4net.ILog s_logger = log4net.LogManager.GetLogger("SettingsHelper");
        private static bool s_settingsSyncedDuringStart = false;
        private static object s_lockForSettingsSyncDuringStart = new object();
    }
}
