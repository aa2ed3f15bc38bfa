/*
 * Declares the contract for device-command calls keyed by a device id string, where almost every
 * call reports its outcome through an AuthorizedActionResult rather than a bool; GetDevice, the
 * encrypt pair, GetActiveSyncServers, GetCloudStatus, GetAutoUpdateLocation and GetGPMode return
 * their own result types instead. Because the interface extends IPingable, an implementer must
 * also supply IPingable's members, and a caller holding an IiOSInternalProxy can pass it wherever
 * an IPingable is expected. The interface declares no shared state and no required call order.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    public interface IiOSInternalProxy : IPingable
    {
        AuthorizedActionResult PingDevice(string deviceId);
        AuthorizedActionResult WipeDevice(string deviceId);
        AuthorizedActionResult LockDevice(string deviceId);
        /// <summary>
        /// WipeOSXDevice and LockOSXDevice need a passcode as well as the device id, unlike
        /// WipeDevice and LockDevice, so a caller must have that value before it can use these two.
        /// </summary>
        AuthorizedActionResult WipeOSXDevice(string deviceId, string passcode);
        AuthorizedActionResult LockOSXDevice(string deviceId, string passcode);
        AuthorizedActionResult UnlockDevice(string deviceId);
        AuthorizedActionResult RemoveProfileFromDevice(string deviceId);
        GetDeviceActionResult GetDevice(string deviceId);
        AuthorizedActionResult UpdatePolicy(string deviceId);
        AuthorizedActionResult CheckAndUpdatePolicy(string deviceId);
        AuthorizedActionResult CreateKnoxContainer(string deviceId);
        AuthorizedActionResult RemoveKnoxContainer(string deviceId);
        AuthorizedActionResult LockKnoxContainer(string deviceId);
        AuthorizedActionResult UnlockKnoxContainer(string deviceId);
        /// <summary>
        /// The time is passed as a string, so its format is something the caller and the
        /// implementation must agree on; the interface does no parsing.
        /// </summary>
        AuthorizedActionResult ResetDataCallingLog(string deviceId, string time);
        AuthorizedActionResult ResetCallsCount(string deviceId);
        AuthorizedActionResult ResetDataUsage(string deviceId);
        /// <summary>
        /// An Obsolete attribute with no message and no error flag only raises a compiler warning
        /// at each call site, so existing callers still build.
        /// </summary>
        [Obsolete]
        AuthorizedActionResult ActivateLicense(string deviceId, string licenseKey);
        AuthorizedActionResult Lockout(string deviceId, string password, string message, List<string> phones);
        AuthorizedActionResult EnforcePasswordChange(string deviceId);
        AuthorizedActionResult PowerOff(string deviceId);
        AuthorizedActionResult Reboot(string deviceId, string reason);
        /// <summary>
        /// The list parameter is named ous rather than device ids, unlike
        /// IiOSService.BatchUnerollDevices, which takes deviceIds.
        /// </summary>
        AuthorizedActionResult BatchUnenrollDevices(List<string> ous);
        /// <summary>
        /// With a message but no error flag, this attribute still only warns, and the warning text
        /// points callers at IInternalProxy; the same holds for the two other members marked this
        /// way below.
        /// </summary>
        [Obsolete("Obsoleted since 14.9. Use IInternalProxy")]
        CloudStatusResult GetCloudStatus();
        [Obsolete("Obsoleted since 14.9. Use IInternalProxy")]
        AuthorizedActionResult RefreshWebProxySettings();
        /// <summary>
        /// EncryptString and DecryptString both return EncryptActionResult, so callers read the
        /// outcome the same way in either direction.
        /// </summary>
        EncryptActionResult EncryptString(string value);
        EncryptActionResult DecryptString(string value);
        ActiveSyncActionResult GetActiveSyncServers();
        [Obsolete("Obsoleted since 14.9. Use IInternalProxy")]
        UpdateLocationActionResult GetAutoUpdateLocation(Dictionary<string, string> parameters);
        AuthorizedActionResult SetSSOSetting(string deviceId, bool enableSSO);
        AuthorizedActionResult SafeStartApp(string deviceId, string pkgName, string clsName);
        AuthorizedActionResult SafeStopApp(string deviceId, string pkgName);
        AuthorizedActionResult SafeInstallApp(string deviceId, string apkPath, bool useSdCard);
        AuthorizedActionResult SafeUninstallApp(string deviceId, string pkgName, bool keepData);
        AuthorizedActionResult SafeDeleteMgmtInfoApp(string deviceId, string pkgName);
        AuthorizedActionResult SafeWipeAppData(string deviceId, string pkgName);
        AuthorizedActionResult SafeUpdateApp(string deviceId, string path);
        AuthorizedActionResult KnoxStartApp(string deviceId, string pkgName, string clsName);
        AuthorizedActionResult KnoxStopApp(string deviceId, string pkgName);
        AuthorizedActionResult KnoxInstallApp(string deviceId, string pkgPath, int installType);
        AuthorizedActionResult KnoxUninstallApp(string deviceId, string pkgName);
        AuthorizedActionResult KnoxWriteData(string deviceId, string pkgName, string filename, byte[] data);
        AuthorizedActionResult KnoxReauthenticateContainer(string deviceId);
        AuthorizedActionResult KnoxResetContainerPassword(string deviceId);
        AuthorizedActionResult RelayPostAuditLogCommand(string deviceId, string emailAddresses, bool wifiOnly);
        /// <summary>
        /// Recipients arrive as three separate sequences, whereas RelayPostAuditLogCommand takes a
        /// single emailAddresses string, so any splitting or joining is left to the implementation.
        /// </summary>
        AuthorizedActionResult RelayPostDeviceLogCommand(string deviceId, bool wifiOnly, IEnumerable<string> toAddresses, IEnumerable<string> ccAddresses, IEnumerable<string> bccAddresses);
        ConfiguredGPModeResult GetGPMode();
    }
}
