/*
 * Serializable authorized action result that adds a full device snapshot: identity, owner, OS and
 * hardware details, carrier and roaming data, logging switches, usage counters and installed apps.
 * Every member is a plain auto-property with no validation, so any combination of values can be
 * set.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class GetDeviceActionResult : AuthorizedActionResult
    {
        /// <summary>
        /// Null until set; each entry describes one installed app.
        /// </summary>
        public DeviceInstalledApp[] Apps { get; set; }

        public string CustomerId { get; set; }

        public string Imei { get; set; }

        /// <summary>
        /// DateTime values stay at DateTime.MinValue when not set.
        /// </summary>
        public DateTime LastNotify { get; set; }

        public DateTime LastSeen { get; set; }

        public string Model { get; set; }

        public string ModelName { get; set; }

        public string Name { get; set; }

        public string Carrier { get; set; }

        public string OsBuild { get; set; }

        public string OsVersion { get; set; }

        public string Token { get; set; }

        public string SafeKeyVersion { get; set; }

        public string SafeSdkVersion { get; set; }

        public string KnoxSdkVersion { get; set; }

        /// <summary>
        /// Nullable flags here and below keep a third state, null, apart from true and false, so an
        /// unset value is not read as false.
        /// </summary>
        public bool? AMSPolicyEnforced { get; set; }

        public bool CompanyOwned { get; set; }

        public bool Personalized { get; set; }

        public string Owner { get; set; }

        public string OwnerID { get; set; }

        public string PhoneNumber { get; set; }

        public string Serial { get; set; }

        /// <summary>
        /// State and DisplayState are bare ints; nothing in this type limits their range.
        /// </summary>
        public int State { get; set; }

        public int DisplayState { get; set; }

        public string DeviceId { get; set; }

        public bool LoggingCallInfo { get; set; }

        public bool LoggingCarrierDataUsage { get; set; }

        public bool LoggingSMS { get; set; }

        /// <summary>
        /// Traffic and call counters are strings, not numbers, so readers must parse them before
        /// any arithmetic.
        /// </summary>
        public string BytesSentWIFI { get; set; }

        public string BytesSentNetwork { get; set; }

        public string BytesReceivedWIFI { get; set; }

        public string BytesReceivedNetwork { get; set; }

        public string MissedCallsCount { get; set; }

        public string SuccessCallsCount { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// BatteryLevel and CellularTechnology are ints with no range check here.
        /// </summary>
        public int BatteryLevel { get; set; }

        public int CellularTechnology { get; set; }

        public string MEID { get; set; }

        public string ModemFirmwareVersion { get; set; }

        public bool? IsSupervised { get; set; }

        public bool? IsDeviceLocatorServiceEnabled { get; set; }

        public bool? IsActivationLockEnabled { get; set; }

        public bool? IsDoNotDisturbInEffect { get; set; }

        public bool? iTunesStoreAccountIsActive { get; set; }

        public string ICCID { get; set; }

        public string CurrentCarrierNetwork { get; set; }

        public string SubscriberCarrierNetwork { get; set; }

        public string CarrierSettingsVersion { get; set; }

        public bool? DataRoamingEnabled { get; set; }

        public bool? IsRoaming { get; set; }

        public bool? PersonalHotspotEnabled { get; set; }

        public string SubscriberMCC { get; set; }

        public string SubscriberMNC { get; set; }

        public string CurrentMCC { get; set; }

        public string CurrentMNC { get; set; }

        public string BluetoothMAC { get; set; }

        public string EthernetMACs { get; set; }

        public string Container { get; set; }

        public bool? AuditLogEnabled { get; set; }

        public int KnoxContainerStatus { get; set; }

        public bool? IsCloudBackupEnabled { get; set; }

        public string LocalHostName { get; set; }

        public string HostName { get; set; }


        //
        // Constructors
        //
        public GetDeviceActionResult()
        {
        }
    }
}
