/*
 * Serves the IiOSProxy RPC interface on a CloudOnlyRpcController. Almost every method passes its
 * arguments unchanged to iOSProxyService.SingletonProxy and returns that result. The FastEnroll
 * family calls EnrollmentHelper directly instead. Methods returning void are marked with
 * RpcCallBehavior FireAndForget, and several older entry points stay in place beside their V2 or
 * V3 versions.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;
using log4net;
using Zalmevik.Dravonex.Core.GP;
#endregion

namespace Zalmevik.Cloud.iOS.Proxy
{
    /// <summary>
    /// Holds no state of its own; every call looks up the shared singleton when it runs.
    /// </summary>
    public class IiOSProxyRpcImpl: CloudOnlyRpcController, IiOSProxy
    {
        /// <summary>
        ///     Create machine for device.
        /// </summary>
        /// <param name="username">User to whom to enroll the device, as user@domain</param>
        /// <param name="deviceId">Device ID to enroll</param>
        /// <param name="machineName">The device name</param>
        /// <param name="deviceOs">The device operating system name</param>
        /// <param name="deviceOsVersion">The device operating system version</param>
        /// <returns>The bind result and user GUID/OU if successful</returns>
        public AuthorizedActionResult CreateMachineForDevice(string username, string deviceId,
            string machineName, string deviceOs, string deviceOsVersion)
        {
            // The container returned through the out parameter is discarded; callers get only the
            // AuthorizedActionResult.
            string ou;
            return iOSProxyService.SingletonProxy.InternalCreateMachineForDevice(false, null, username, deviceId, machineName,
                deviceOs, deviceOsVersion, null, null, out ou);
        }

        public CreateMachineResult CreateMachineForDeviceV2(string username, string deviceId, string machineName, string deviceOs, string deviceOsVersion)
        {
            // The V2 call forwards to a different singleton method that returns a
            // CreateMachineResult rather than an AuthorizedActionResult.
            return iOSProxyService.SingletonProxy.CreateMachineForDevice(username, deviceId, machineName, deviceOs, deviceOsVersion);
        }

        public AuthorizedActionResult CreateMachineForBulkDevice(string username, string deviceId, string ou,
            string machineName, string deviceOs)
        {
            // Unlike the per-user calls, the caller names the target container explicitly.
            return iOSProxyService.SingletonProxy.CreateMachineForBulkDevice(username, deviceId, ou, machineName,
                deviceOs);
        }

        /// <summary>
        ///     Check if user is allowed to enroll devices.
        /// </summary>
        /// <param name="username"></param>
        /// <returns>Empty if not enrolled, or container where enrolled</returns>
        public string IsAllowedToEnroll(string username)
        {
            return iOSProxyService.SingletonProxy.IsAllowedToEnroll(username);
        }

        /// <summary>
        ///     Retrieve user directory entry for enrolled device.
        /// </summary>
        /// <param name="deviceId">Device ID for search</param>
        /// <param name="container">Container within the user is enrolled</param>
        /// <returns>User for device, or null if not found</returns>
        public SerializedDirectoryEntry GetUserObjectForDevice(string deviceId, string container)
        {
            return iOSProxyService.SingletonProxy.GetUserObjectForDevice(deviceId, container);
        }
                
        public SerializedDirectoryEntry GetMachineObjectForDevice(string deviceId, string container)
        {
            // Device-object calls find the device by its id within the given container.
            return iOSProxyService.SingletonProxy.GetMachineObjectForDevice(deviceId, container);
        }

        public bool DisableMachineForDevice(string deviceId, string container)
        {
            return iOSProxyService.SingletonProxy.DisableMachineForDevice(deviceId, container);
        }

        public bool EnableMachineForDevice(string deviceId, string container)
        {
            return iOSProxyService.SingletonProxy.EnableMachineForDevice(deviceId, container);
        }

        public bool DeleteMachineForDevice(string deviceId, string container)
        {
            return iOSProxyService.SingletonProxy.DeleteMachineForDevice(deviceId, container);
        }

        /// <summary>
        /// Used to sync an arbitary amount of data so that it is readily available from AD.        
        /// </summary>
        /// <param name="devices"></param>
        public void PostSyncDeviceData(List<DeviceInfoBasic> devices)
        {            
            // The list is forwarded as a whole in a single call.
            iOSProxyService.SingletonProxy.PostSyncDeviceData(devices);
        }

        public List<EnrollmentGroupInfo> GetEnrollmentGroupList()
        {
            return iOSProxyService.SingletonProxy.GetEnrollmentGroupList();
        }

        public List<string> GetOuList()
        {
            return iOSProxyService.SingletonProxy.GetOuList();
        }
    
        public RegistryPolicy GetPolicyForDevice(string deviceId, string container, bool force)
        {
            // The force flag is passed through unchanged to the singleton.
            return iOSProxyService.SingletonProxy.GetPolicyForDevice(deviceId, container, force);
        }

        public RegistryPolicy GetPolicyForBulkDevice(string deviceOu)
        {
            // Bulk devices are looked up by their container alone, without a device id.
            return iOSProxyService.SingletonProxy.GetPolicyForBulkDevice(deviceOu);
        }

        public bool SetManagedByForBulkDevice(string deviceId, string container, string username)
        {
            return iOSProxyService.SingletonProxy.SetManagedByForBulkDevice(deviceId, container, username);
        }

        /// <summary>
        /// Void calls marked FireAndForget follow; each one only forwards its arguments.
        /// </summary>
        [RpcCallBehavior(FireAndForget = true)]
        public void UpdateDevice(string device, string container, Dictionary<string, string> values)
        {
            iOSProxyService.SingletonProxy.UpdateDevice(device, container, values);
        }

        [RpcCallBehavior(FireAndForget = true)]
        public void DoGpUpdate()
        {
            iOSProxyService.SingletonProxy.DoGpUpdate();
        }

        /// <summary>
        /// Kept for older callers; the Obsolete mark carries no replacement message.
        /// </summary>
        [RpcCallBehavior(FireAndForget = true)]
        [Obsolete]
        public void GpUpdateForDevice(string deviceId, string container)
        {
            iOSProxyService.SingletonProxy.GpUpdateForDevice(deviceId, container);
        }

        public PfxCertificateWithPassword GetWifiCertificate(string deviceId, string container)
        {
            return iOSProxyService.SingletonProxy.GetWifiCertificate(deviceId, container);
        }

        public PfxCertificateWithPassword GetUserExchangeCertificate(string deviceId, string container, string subject)
        {
            return iOSProxyService.SingletonProxy.GetUserExchangeCertificate(deviceId, container, subject);
        }

        public PfxCertificateWithPassword GetClientCertificate(RequestCertInfo certInfo)
        {
            // Takes all request details in one RequestCertInfo object instead of separate device
            // and container arguments.
            return iOSProxyService.SingletonProxy.GetClientCertificate(certInfo);
        }

        [RpcCallBehavior(FireAndForget = true)]
        public void RevokeClientCertificates(List<string> certs, string ca)
        {
            // The certificate list and CA name are passed through as given.
            iOSProxyService.SingletonProxy.RevokeClientCertificates(certs, ca);
        }

        public string IiOSProxyVersion()
        {
            return iOSProxyService.SingletonProxy.IiOSProxyVersion();
        }

        public ActiveSyncServer InitializeActiveSyncServer(ActiveSyncServer server)
        {
            // Returns whatever server object the singleton produces from the one it was given.
            return iOSProxyService.SingletonProxy.InitializeActiveSyncServer(server);
        }

        /// <summary>
        /// Single-server form kept for compatibility; the list form below replaces it.
        /// </summary>
        [RpcCallBehavior(FireAndForget = true)]
        [Obsolete("Use RevertActiveSyncServers instead")]
        public void RevertActiveSyncServer(ActiveSyncServer server)
        {
            iOSProxyService.SingletonProxy.RevertActiveSyncServer(server);
        }

        [RpcCallBehavior(FireAndForget = true)]
        public void RevertActiveSyncServers(List<ActiveSyncServer> servers)
        {
            iOSProxyService.SingletonProxy.RevertActiveSyncServers(servers);
        }

        [RpcCallBehavior(FireAndForget = true)]
        public void SetActiveSyncDevices(List<ActiveSyncServer> servers, List<ActiveSyncDevice> deviceSettings)
        {
            iOSProxyService.SingletonProxy.SetActiveSyncDevices(servers, deviceSettings);
        }

        [RpcCallBehavior(FireAndForget = true)]
        public void SetActiveSyncIds(List<ActiveSyncServer> servers, List<ActiveSyncAccount> accountSettings)
        {
            iOSProxyService.SingletonProxy.SetActiveSyncIds(servers, accountSettings);
        }

        public FastEnrollResult FastEnroll(string username, string password, string deviceId, string deviceName,
            string deviceOs, string deviceOsVersion, string description)
        {
            // Packs the separate arguments into the attribute dictionary under these fixed keys;
            // null arguments are stored as null values.
            var values = new Dictionary<string, string>
            {
                {"DeviceName", deviceName},
                {"operatingSystem", deviceOs},
                {"operatingSystemVersion", deviceOsVersion},
                {"description", description}
            };
            return FastEnroll(username, password, deviceId, values);
        }

        public FastEnrollResult FastEnroll(string username, string password, string deviceId, Dictionary<string, string> values)
        {
            // The older overloads always authenticate the password, enable the device after
            // creation and pass no container.
            return EnrollmentHelper.AuthenticateAndEnrollDevice(username, password, deviceId, values, true, null);
        }

        public FastEnrollResult FastEnrollV2(string username, string deviceId, Dictionary<string, string> values, bool enableDeviceAfterCreation)
        {
            // Enrolls without any password check; the caller decides whether the device is
            // enabled.
            return EnrollmentHelper.EnrollDevice(username, deviceId, values, enableDeviceAfterCreation, null);
        }

        public FastEnrollResult FastEnrollV3(string username, string password, string deviceId, string ou, Dictionary<string, string> values, bool enableDeviceAfterCreation)
        {
            // A null password skips authentication and enrolls directly; any other password is
            // checked first. Both paths pass the caller's container and enable flag.
            if (password == null)
            {
                return EnrollmentHelper.EnrollDevice(username, deviceId, values, enableDeviceAfterCreation, ou);
            }
            return EnrollmentHelper.AuthenticateAndEnrollDevice(username, password, deviceId, values, enableDeviceAfterCreation, ou);
        }

        /// <summary>
        /// Search for containers in the AD forest
        /// </summary>
        /// <param name="keyword">keyword to search in name and distinguishedName</param>
        /// <example>Given keyword "me" will return all the OUs containing "me" in name or dn, 
        /// like "ou=meyou", "ou=phone, ou=meyou, dc=..." and "ou=theme, dc=..." </example>
        public List<string> SearchContainers(string keyword)
        {
            // Matching is done by the singleton.
            return iOSProxyService.SingletonProxy.SearchContainers(keyword);
        }

        public List<string> GetCAs()
        {
            return iOSProxyService.SingletonProxy.GetCAs();
        }

        public GetCertificateTemplateResponse GetCaCertificateTemplates(string certAuthority, string dcDnsName, ICollection<string> templateNames)
        {
            // The CA, domain controller and template names are passed through unchanged.
            return iOSProxyService.SingletonProxy.GetCaCertificateTemplates(certAuthority, dcDnsName, templateNames);
        }

        public GetCertificateTemplateResponse GetAdCertificateTemplates(string dcDnsName)
        {
            // Reads templates from the directory by way of the given domain controller instead of
            // asking a CA.
            return iOSProxyService.SingletonProxy.GetAdCertificateTemplates(dcDnsName);
        }
    }
}
