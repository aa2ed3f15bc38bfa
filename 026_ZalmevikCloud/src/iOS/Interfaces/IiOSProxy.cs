/*
 * Declares the directory-side contract, grouped under iOS, ActiveSync and fast enroll comments. It
 * covers creating, fetching, enabling, disabling and deleting the machine and user objects tied to
 * a device, reading registry policy, issuing and revoking certificates, and pushing ActiveSync
 * server, device and account settings. Most device members pair a deviceId with a container
 * string, so a caller must know both values to reach an object. Several members return void, which
 * gives the caller no value to check.
 */
using System.Collections;
using System.Collections.Generic;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Core.GP;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    public interface IiOSProxy
    {
        // iOS
        CreateMachineResult CreateMachineForDeviceV2(string username, string deviceId, string machineName,
            string deviceOs, string deviceOsVersion);
        /// <summary>
        /// The first parameter is spelled usename; because C# allows callers to pass arguments by
        /// name, renaming it would break any call that does so.
        /// </summary>
        AuthorizedActionResult CreateMachineForBulkDevice(string usename, string deviceId, string ou, string machineName,
            string deviceOs);
        string IsAllowedToEnroll(string username);
        SerializedDirectoryEntry GetUserObjectForDevice(string deviceId, string container);
        SerializedDirectoryEntry GetMachineObjectForDevice(string deviceId, string container);
        /// <summary>
        /// Disable, Enable and Delete return only a bool, so callers learn whether the call
        /// succeeded but get no reason when it fails.
        /// </summary>
        bool DisableMachineForDevice(string deviceId, string container);
        bool EnableMachineForDevice(string deviceId, string container);
        bool DeleteMachineForDevice(string deviceId, string container);

        void PostSyncDeviceData(List<DeviceInfoBasic> devices);

        List<EnrollmentGroupInfo> GetEnrollmentGroupList();
        List<string> GetOuList();

        /// <summary>
        /// force is simply handed to the implementation; GetPolicyForBulkDevice below takes only an
        /// OU string, with no device id or container.
        /// </summary>
        RegistryPolicy GetPolicyForDevice(string deviceId, string container, bool force);
        RegistryPolicy GetPolicyForBulkDevice(string deviceOu);

        bool SetManagedByForBulkDevice(string deviceId, string container, string username);
        void UpdateDevice(string device, string container, Dictionary<string, string> values);

        void DoGpUpdate();

        void GpUpdateForDevice(string deviceId, string container);

        PfxCertificateWithPassword GetUserExchangeCertificate(string deviceId, string container, string subject);
        PfxCertificateWithPassword GetWifiCertificate(string deviceId, string container);
        PfxCertificateWithPassword GetClientCertificate(RequestCertInfo certInfo);
        void RevokeClientCertificates(List<string> certs, string ca);

        // ActiveSync
        string IiOSProxyVersion();
        /// <summary>
        /// Because the server is returned, callers should use the returned object, which may differ
        /// from the argument, rather than assume the argument was changed in place.
        /// </summary>
        ActiveSyncServer InitializeActiveSyncServer(ActiveSyncServer server);
        void RevertActiveSyncServer(ActiveSyncServer server);
        void RevertActiveSyncServers(List<ActiveSyncServer> servers);
        void SetActiveSyncDevices(List<ActiveSyncServer> servers, List<ActiveSyncDevice> deviceSettings);
        void SetActiveSyncIds(List<ActiveSyncServer> servers, List<ActiveSyncAccount> accountSettings);

        // Fast enroll
        FastEnrollResult FastEnroll(string user, string password, string deviceId, string deviceName, string deviceOs, string deviceOsVersion, string description);
        /// <summary>
        /// The two FastEnroll overloads differ in their parameter lists, seven strings against
        /// three strings plus a dictionary, so the compiler chooses between them by argument types;
        /// V2 drops the password and V3 adds an ou string.
        /// </summary>
        FastEnrollResult FastEnroll(string username, string password, string deviceId, Dictionary<string, string> values);
        FastEnrollResult FastEnrollV2(string username, string deviceId, Dictionary<string, string> values, bool enableDeviceAfterCreation);
        FastEnrollResult FastEnrollV3(string username, string password, string deviceId, string ou, Dictionary<string, string> values, bool enableDeviceAfterCreation);

        List<string> SearchContainers(string keyword);
        List<string> GetCAs();
        GetCertificateTemplateResponse GetCaCertificateTemplates(string certAuthority, string dcDnsName, ICollection<string> templateNames);
        GetCertificateTemplateResponse GetAdCertificateTemplates(string dcDnsName);

        /// <summary>
        /// It takes the same parameters as CreateMachineForDeviceV2 but returns
        /// AuthorizedActionResult instead of CreateMachineResult.
        /// </summary>
        AuthorizedActionResult CreateMachineForDevice(string username, string deviceId, string machineName, string deviceOs, string deviceOsVersion);
    }
}
