/*
 * Declares the service-facing device contract. Many of its device commands share their names and
 * parameters with IiOSInternalProxy members but return a plain bool. Alongside them sit calls to
 * list and sync devices, set up the push certificate and maintain ActiveSync servers. The two
 * policy calls also come in void Asyn forms that give the caller no outcome. The file also defines
 * UnenrollDeviceErrorCode.
 */
using System.Collections;
using System.Collections.Generic;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    public interface IiOSService
    {
        void NotifyDeviceGpChanged(Dictionary<string, List<string>> changedDevices);

        // iOS
        bool PingDevice(string deviceId);

        bool WipeDevice(string deviceId);

        bool WipeOSXDevice(string deviceId, string passcode);

        bool RemoveProfileForDevice(string deviceId);
        /// <summary>
        /// V2 returns RemoveProfileForDeviceResult instead of a bool, for callers that need more
        /// than pass or fail.
        /// </summary>
        RemoveProfileForDeviceResult RemoveProfileForDeviceV2(string deviceId);

        bool LockDevice(string deviceId);

        bool LockOSXDevice(string deviceId, string passcode);

        bool UnlockDevice(string deviceId);

        bool UpdatePolicy(string deviceId);

        bool CheckAndUpdatePolicy(string deviceId);

        /// <summary>
        /// Both Asyn variants return void, so unlike UpdatePolicy and CheckAndUpdatePolicy they
        /// report nothing back to the caller.
        /// </summary>
        void AsynUpdatePolicy(string deviceId);

        void AsynCheckAndUpdatePolicy(string deviceId);

        bool CreateKnoxContainer(string deviceId);

        bool RemoveKnoxContainer(string deviceId);

        bool LockKnoxContainer(string deviceId);

        bool UnlockKnoxContainer(string deviceId);

        bool SafeStartApp(string deviceId, string pkgName, string clsName);
        bool SafeStopApp(string deviceId, string pkgName);
        bool SafeInstallApp(string deviceId, string apkPath, bool useSdCard);
        bool SafeUninstallApp(string deviceId, string pkgName, bool keepData);
        bool SafeDeleteMgmtInfoApp(string deviceId, string pkgName);
        bool SafeWipeAppData(string deviceId, string pkgName);
        bool SafeUpdateApp(string deviceId, string path);

        bool KnoxStartApp(string deviceId, string pkgName, string clsName);
        bool KnoxStopApp(string deviceId, string pkgName);
        bool KnoxInstallApp(string deviceId, string pkgPath, int installType);
        bool KnoxUninstallApp(string deviceId, string pkgName);
        bool KnoxWriteData(string deviceId, string pkgName, string filename, byte[] data);

        bool SetSSOSetting(string deviceId, bool enableSSO);

        bool ResetCallsCount(string deviceId);

        bool ResetDataUsage(string deviceId);

        bool ResetDataCallingLog(string deviceId, string time);

        /// <summary>
        /// Unlike the member of the same name on IiOSInternalProxy, this one carries no Obsolete
        /// attribute, so calls to it compile without a warning.
        /// </summary>
        bool ActivateLicense(string deviceId, string licenseKey);

        bool Lockout(string deviceId, string password, string message, List<string> phones);

        bool EnforcePasswordChange(string deviceId);

        bool PowerOff(string deviceId);

        bool Reboot(string deviceId, string reason);

        bool MarkDeviceTerminated(string deviceId);

        GetDeviceActionResult GetDevice(string deviceId);

        string InterfaceVersion();

        List<GetDeviceActionResult> GetDevices();
        void InitiateSyncDeviceData();
        /// <summary>
        /// The push certificate can be supplied in two ways: return the CSR as a string and later
        /// upload PEM text, or upload PKCS#12 bytes together with their password.
        /// </summary>
        string GetPushCertificateCSR();
        void UploadPushCertificateCSRResult(string pemContents);
        void UploadPushCertificatePKCS12(byte[] pkcs12blob, string password);

        ActiveSyncActionResult GetActiveSyncServers();

        bool IsActiveSyncServerExist(string uri, string activeSyncServerUuid);

        void UpdateActiveSyncServer(ActiveSyncServer server);

        bool UpdateActiveSyncServerDevices(List<ActiveSyncServerDevice> devices);
        /// <summary>
        /// It returns void for the whole batch, so per-device outcomes are not handed back through
        /// this member.
        /// </summary>
        void BatchUnerollDevices(List<string> deviceIds);

        bool KnoxReauthenticateContainer(string deviceId);
        bool KnoxResetContainerPassword(string deviceId);

        bool RelayPostAuditLogCommand(string deviceId, string emailAddresses, bool wifiOnly);

        /// <summary>
        /// V2 splits recipients into to, cc and bcc sequences, like RelayPostDeviceLogCommand,
        /// whereas the first form takes a single emailAddresses string.
        /// </summary>
        bool RelayPostAuditLogCommandV2(string deviceId, bool wifiOnly, IEnumerable<string> toAddresses,
            IEnumerable<string> ccAddresses, IEnumerable<string> bccAddresses);

        bool RelayPostDeviceLogCommand(string deviceId, bool wifiOnly, IEnumerable<string> toAddresses,
            IEnumerable<string> ccAddresses, IEnumerable<string> bccAddresses);
    }

    /// <summary>
    /// The values are explicit, so the numbers stay fixed if members are reordered, which matters
    /// wherever codes are stored or sent as integers; Success is 0, so
    /// default(UnenrollDeviceErrorCode) and any unset field read as Success.
    /// </summary>
    public enum UnenrollDeviceErrorCode
    {
        Success = 0,
        Failed = 1,
        DeviceNotFound = 2,
        PermissionDenied = 3
    }
}
