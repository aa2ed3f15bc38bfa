/*
 * Reads the resultant machine registry policy of Active Directory containers and pushes changed
 * policy to the cloud for each container's active devices. A full pass first checks the GP mode
 * setting and whether any MDM devices are active. It then visits each distinct container from
 * three sources: the forest's enrollment containers, containers already held in the policy cache,
 * and the parent containers of active device objects. For each container, the policy is read over
 * LDAP and compared with the cache through an update session. Only the node that holds the master
 * role notifies the cloud, in batches; other nodes just record the devices in the cache. Every
 * path ends by committing the session.
 */
using log4net;
using System;
using System.Diagnostics;
using Zalmevik.Dravonex.Core.GP;
using Zalmevik.Cloud.Core.ProxyLib;
using System.Collections.Generic;
using Zalmevik.Cloud.Core.Interfaces;
using Newtonsoft.Json;
using Zalmevik.Cloud.iOS.Interfaces;
using System.DirectoryServices;
using System.Linq;

namespace Zalmevik.Cloud.iOS.Proxy
{
    internal class GroupPolicy
    {
        private static ILog m_logger = LogManager.GetLogger(typeof(GroupPolicy));

        /// <summary>
        /// One static cache shared by all calls; it keeps each container's last known policy and
        /// per-device state, and DisposePolicyCache releases it.
        /// </summary>
        private static PolicyCache m_policyCache = new PolicyCache();

        /// <summary>
        /// Every LDAP policy read here asks for the machine class.
        /// </summary>
        private static RegistryPolicy.PolicyClass m_policyClass = RegistryPolicy.PolicyClass.Machine;

        static GroupPolicy()
        {
            // Runs before the class is first used, so the LDAP processor resolves directory
            // objects through ADHelper for every policy read.
            LdapRsopProcessor.GetDirectoryEntryFunc = ADHelper.GetObjectByDN;
        }

        public static void DisposePolicyCache()
        {
            m_policyCache.Dispose();
        }

        public static void UpdateToCloud()
        {
            try
            {
                var mode = iOSSettings.GpMode;
                // The setting is compared as a string with the enum names; only Unknown and
                // Disabled stop the update, and any other value goes ahead.
                if (GpMode.Unknown.ToString() == mode)
                {
                    m_logger.Debug($"Skip GpUpdate because GpMode is unknown.");
                    return;
                }
                if (GpMode.Disabled.ToString() == mode)
                {
                    m_logger.Debug($"Skip GpUpdate because GpMode is {mode}");
                    return;
                }

                if (!iOSSettings.HasActiveMdmDevices)
                {
                    m_logger.Debug($"Skip GpUpdate because there is no active enrolled MDM devices.");
                    return;
                }

                m_logger.Debug($"GpUpdate because GpMode is {mode}");
                // Each container gets its own update, and any exception from a container is logged
                // inside that call, so one failing container does not stop the pass.
                EnumerateContainers(ou =>
                {
                    UpdateToCloud(ou);
                });
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unexpected error occurred in UpdateToCloud, exception: {0}", ex);
            }
        }

        public static void UpdateToCloud(string ou, bool forceUpdate = false)
        {
            m_logger.Debug($"GpUpdate for OU: {ou}");
            try
            {
                var newPolicy = GetPolicyForOU(ou);
                // Null means the LDAP read failed and was already logged; nothing is cached or
                // announced for this container.
                if (newPolicy == null)
                {
                    return;
                }

                // The session compares the freshly read policy with the cached one; IsGpUpdated is
                // true when they differ.
                var cacheSession = m_policyCache.CreateUpdateSession(ou, newPolicy);
                if (cacheSession.IsGpUpdated)
                {
                    m_logger.InfoFormat("GP changed detected for container: {0}", ou);
                }

                // A node without the master role only records each active device in the session
                // and commits with null in place of a failure list. The cache stays current, but
                // no device is notified.
                if (!ServiceCallHelper.IsMaster("mobile.gpupdate"))
                {
                    m_logger.DebugFormat("We are not currently master, caching change to {0}, with no announcement.", ou);
                    // No AD update or any notification to devices by non-master node.
                    foreach (var obj in DeviceObjects.FindActiveFromContainer(ou))
                    {
                        cacheSession.UpdateDevice(CrammedMobileAttributes.GetDeviceId(obj));
                    }
                    cacheSession.Commit(null);
                    return;
                }

                AnnounceUpdateToCloud(ou, cacheSession, forceUpdate);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unexpected error occurred in UpdateToCloud, exception: {0}", ex);
            }
        }

        public static RegistryPolicy GetPolicyForOU(string ou, bool force = true)
        {
            // Passing force = false returns the cached policy without touching LDAP; the default
            // (true) always reads the live policy.
            if (!force)
            {
                return m_policyCache.GetPolicy(ou);
            }

            try
            {
                return LdapRsopProcessor.GetRsopForPath($"LDAP://{ADUtility.EscapeForLdapPath(ou)}", m_policyClass);
            }
            catch(Exception ex)
            {
                m_logger.ErrorFormat("Unable to get GP with simple method for path: {0}, error: {1}", ou, ex);
                return null;
            }
        }

        private static void EnumerateContainers(Action<string> action)
        {
            if (action == null)
            {
                return;
            }

            // One set is shared by all three sources, so a container already visited from an
            // earlier source is skipped. Each source has its own try block, so a failure in one
            // still lets the later sources run.
            var processedOu = new HashSet<string>();

            // Enumerate all Mobile Device Enrollment Containers in the AD forest
            try
            {
                foreach (var ou in iOSSettings.EnrollmentContainersFromCurrentForest)
                {
                    if (processedOu.Add(ou))
                    {
                        action(ou);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Failed to enumerate enrollment containers, exception: {0}", ex);
            }

            // Enumerate all Mobile Device Enrollment Containers in cache
            try
            {
                foreach (var ou in m_policyCache.GetManagedOus())
                {
                    if (processedOu.Add(ou))
                    {
                        action(ou);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Failed to enumerate enrollment containers in policy cache, exception: {0}", ex);
            }

            // Enumerate the containers of all active devices
            try
            {
                foreach (var obj in DeviceObjects.FindAllActive())
                {
                    // A device's container is taken as the parent of its first string
                    // distinguishedName value; objects with no such value are logged and skipped.
                    var dn = obj.Properties["distinguishedName"].OfType<string>().FirstOrDefault();
                    if (dn == null)
                    {
                        m_logger.WarnFormat("Unable to get distinguishedName of {0}", obj.Path);
                        continue;
                    }
                    var ou = ADUtility.GetParentDN(dn);
                    if (processedOu.Add(ou))
                    {
                        action(ou);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Failed to enumerate enrollment containers by searching active devices, exception: {0}", ex);
            }
        }

        /// <summary>
        /// Sends one dictionary with a single entry, the policy JSON mapped to its device strings.
        /// It returns false on any exception, after logging it, so the caller can mark that batch
        /// as failed.
        /// </summary>
        private static bool AnnounceBatchUpdateToCloud(string ou, string jsonPolicy, List<string> devices)
        {
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<IiOSService>(channel =>
                {
                    channel.NotifyDeviceGpChanged(new Dictionary<string, List<string>>()
                    {
                        { jsonPolicy, devices }
                    });
                });

                return true;
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("NotifyUpdateToDevices({0}) failed: {1}", ou, ex);
            }

            return false;
        }

        private static void AnnounceUpdateToCloud(string ou, PolicyCache.UpdateSession cacheSession, bool forceUpdate, IEnumerable<SearchResult> devices = null)
        {
            var failedDev = new List<string>();
            try
            {
                m_logger.DebugFormat("AnnounceGpUpdate({0})", ou);
                // When a device list is passed in, it is used instead of searching the container.
                // Each device becomes a pair of its id and its serialized id-plus-owner string;
                // pairs with either part null or empty are dropped. The query is lazy and runs
                // during the loop below.
                var affectedDevices = (devices ?? DeviceObjects.FindActiveFromContainer(ou))
                    .Select(obj => Tuple.Create(CrammedMobileAttributes.GetDeviceId(obj), GetSerializedDeviceIdAndUser(obj)))
                    .Where(v => !string.IsNullOrEmpty(v.Item1) && !string.IsNullOrEmpty(v.Item2));

                var newPolicy = cacheSession.NewPolicy;
                // The container is written into the session's new policy before serializing, so
                // the JSON sent to devices carries its OU.
                newPolicy.OU = ou;
                var jsonPolicy = JsonConvert.SerializeObject(newPolicy);
                List<string> batchedDevices = new List<string>();
                List<string> batchedIds = new List<string>();
                foreach (var device in affectedDevices)
                {
                    // UpdateDevice comes first in the condition, so it runs for every device even
                    // when forceUpdate or IsGpUpdated would already include it.
                    if (cacheSession.UpdateDevice(device.Item1) || forceUpdate || cacheSession.IsGpUpdated)
                    {
                        batchedDevices.Add(device.Item2);
                        batchedIds.Add(device.Item1);

                        // Example: with GpBatchUpdate = 100 and 250 included devices, the loop
                        // sends two batches of 100 and the remainder of 50 goes out after the
                        // loop. If the setting is 0 or below, each device is sent alone. The ids
                        // of any failed batch are collected for the commit.
                        if (batchedDevices.Count >= iOSSettings.GpBatchUpdate)
                        {
                            m_logger.DebugFormat("AnnounceGpUpdate({0}): Hit {1} affected devices, sending batched update", ou, batchedDevices.Count);
                            if (!AnnounceBatchUpdateToCloud(ou, jsonPolicy, batchedDevices))
                            {
                                failedDev.AddRange(batchedIds);
                            }
                            batchedIds.Clear();
                            batchedDevices.Clear();
                        }
                    }
                }
                m_logger.DebugFormat("AnnounceGpUpdate({0}): Announcing change for {1} devices", ou, batchedDevices.Count);
                // Sends the last partial batch, if any remains.
                if (batchedDevices.Count > 0 && !AnnounceBatchUpdateToCloud(ou, jsonPolicy, batchedDevices))
                {
                    failedDev.AddRange(batchedIds);
                }
            }
            catch (Exception exc)
            {
                // An exception part-way through is logged; the commit below still runs with the
                // failures gathered so far.
                m_logger.ErrorFormat("AnnounceGpUpdate({0}) failed: {1}", ou, exc);
            }

            // Always reached, so the session is committed with the list of devices whose batch
            // could not be announced.
            cacheSession.Commit(failedDev);
        }

        public static void AnnounceUpdateToCloud(string ou, IEnumerable<SearchResult> devices = null)
        {
            // The session is built from the cached policy, so it announces what is already cached,
            // and force is set to true so every active device with a usable id and owner is
            // included.
            var cacheSession = new PolicyCache.UpdateSession(m_policyCache, m_policyCache.GetPolicy(ou), ou);
            AnnounceUpdateToCloud(ou, cacheSession, true, devices);
        }

        /// <summary>
        /// Returns JSON of a (deviceId, serialized owner) tuple. It returns null when the object is
        /// null, when the id is missing or the owner is not found, or when reading either one
        /// throws; a null result makes the device drop out of the announcement.
        /// </summary>
        private static string GetSerializedDeviceIdAndUser(SearchResult deviceObj)
        {
            if (deviceObj == null)
            {
                return null;
            }
            try
            {
                var deviceId = CrammedMobileAttributes.GetDeviceId(deviceObj);
                var deviceOwner = DeviceObjects.GetDeviceOwner(deviceObj);
                if (string.IsNullOrEmpty(deviceId) || deviceOwner == null)
                {
                    m_logger.WarnFormat("Device ({0}) with id ({1}) not found to report GP changes.", deviceObj.Path, string.IsNullOrEmpty(deviceId) ? "<null>" : deviceId);
                    return null;
                }

                var serializedUser = deviceOwner.SerializeDirectoryEntry();
                return JsonConvert.SerializeObject(new Tuple<string, SerializedDirectoryEntry>(deviceId, serializedUser));
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Failed to get information of device ({0}) to report GP changes: {1}", deviceObj.Path, ex.Message);
            }
            return null;
        }
    }
}
