/*
 * Stores the iOS proxy settings as named values under one registry key in HKEY_LOCAL_MACHINE. Each
 * property maps one value name to a typed getter and setter, and the getter returns a fixed or
 * computed default when the value is missing. Enrollment is described by three multi-string maps
 * of "group|container" lines. When read, the maps are parsed, group names are resolved to
 * domain-prefixed SIDs, and the GUID map is consulted first, then the full-DN map, then the
 * short-DN map. SetEnrollmentContainerForGroups rewrites all three maps and then rebuilds the JSON
 * group list from them. The registry key, the resolved domain name and the forest domain list are
 * each cached across calls.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.Interfaces;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.DirectoryServices;
using System.Security.Principal;

namespace Zalmevik.Cloud.iOS.Proxy
{
    /// <summary>
    /// Access to registry setting for the iOS proxy
    /// </summary>
    public static class iOSSettings
    {
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE where every setting in this class is stored; the
        /// literal path is used only when the EnvironmentConfig value is null.
        /// </summary>
        private static string m_keyLocation = EnvironmentConfig.DefaultRegistryLocation ?? @"Software\Zalmevik\Cloud";
        /// <summary>
        /// Opened lazily by OpenKey on the first get or set and then reused for the life of the
        /// process; while it is null, getters return their defaults and setters do nothing.
        /// </summary>
        private static RegistryKey m_key = null;

        #region Defaults Values
        /// <summary>
        /// Placeholder domain value: when DomainName equals it, ignoring case, DefaultDomainName
        /// returns null, so unqualified groups in the enrollment maps get no domain prefix.
        /// </summary>
        private const string UNKNOWN = "<unknown>";
        private const bool ENABLE_EXISTING_COMPUTER_ENROLL_DEFAULT = true;
        /// <summary>
        /// Enum names stored as text, e.g. GpMode.Off becomes "Off"; they are evaluated once, when
        /// the class is initialised.
        /// </summary>
        private static readonly string GP_MODE_DEFAULT = Zalmevik.Cloud.Core.Interfaces.GpMode.Off.ToString();
        private static readonly string OU_MANAGEMENT_MODE_DEFAULT = Zalmevik.Cloud.Core.Interfaces.OuManagementMode.Unknown.ToString();
        /// <summary>
        /// Seconds, per the GpUpdateInterval doc comment: 900 s is 15 minutes.
        /// </summary>
        private const int GP_UPDATE_INTERVAL_DEFAULT = 900;
        private const int GP_BATCH_UPDATE_DEFAULT = 10;
        private const int DEVICE_DISCOVERY_INTERVAL_DEFAULT = 300;
        private const int CHECK_DEVICE_OWNERS_INTERVAL_DEFAULT = 600;
        private const int CHECK_DEVICE_CERT_INTERVAL_DEFAULT = 28800;    // 8hr
        private const string DEAD_DEVICE_SCRIPT_DEFAULT = null;
        private const string EXCH_CERT_TEMPLATE_DEFAULT = "User-ClientAuth";
        /// <summary>
        /// Empty fallback used when an enrollment map value is absent, so parsing that map yields
        /// no entries instead of failing on null.
        /// </summary>
        private static readonly string[] ENROLL_GROUP_MAP_DEFAULT = new string[0];
        private const string MGMT_USER_GROUP_DEFAULT = "Domain Admins";
        private const string CERT_AUTHORITY_DEFAULT = null;
        private const bool EXCH_CERT_USER_IMPERSONATE_DEFAULT = false;
        private const bool EXCH_CERT_MACHINE_CONTEXT_DEFAULT = true;
        private const bool EXCH_INCLUDE_SUBJECT_DEFAULT = true;
        private const bool WIFI_CERT_IMPERSONATE_DEFAULT = false;
        private const string WIFI_CERT_TEMPLATE_DEFAULT = "Computer-ClientAuth";
        private const string LOG_FOLDER_PATH_DEFAULT = null;
        private const int LOG_LEVEL_DEFAULT = 0; // None
        private const int SYNC_DEVICE_STATE_DEFAULT = 3600;
        private const int ACTIVESYNC_BATCH_UPDATE_DEFAULT = 10;
        private const int ACTIVESYNC_BATCH_DEVICE_UPDATE_DEFAULT = 1000;
        private const int ACTIVESYNC_BATCH_DEVICE_UPDATE_INTERVAL_DEFAULT = 43200; // 12hrs
        private const int ACTIVESYNC_DEVICE_RETRY_COUT_DEFAULT = 5;
        private const bool USE_RESERVATION_CODE_DEFAULT = true;
        private const int PROXY_REG_CONNECT_CLOUD_TIMEOUT_DEFAULT = 120; //2 mins
        private const bool MUST_SHOW_MOBILE_SETTINGS_DEFAULT = false;
        private static readonly string[] ENROLLMENT_CONTAINERS_FROM_POLICY_DEFAULT = new string[0];
        private const bool ACTIVE_MDM_DEVICE_DEFAULT = false;
        #endregion
        #region Setting keys
        private const string DOMAIN_NAME_KEY = "domainNameForGroup";
        private const string ENABLE_EXISTING_COMPUTER_ENROLL = "enableExistingComputerEnroll";
        private const string GP_MODE = "gpMode";
        private const string OU_MANAGEMENT_MODE = "ouManagementMode";
        private const string GP_UPDATE_INTERVAL = "gpUpdateInterval";
        private const string GP_BATCH_UPDATE = "gpBatchUpdate";
        private const string DEVICE_DISCOVERY_INTERVAL = "deviceDiscoveryInterval";
        private const string CHECK_DEVICE_OWNERS_INTERVAL = "checkUserInterval";
        private const string CHECK_DEVICE_CERT_INTERVAL = "checkDeviceCertInterval";
        private const string DEAD_DEVICE_SCRIPT = "deadDeviceScript";
        private const string EXCH_CERT_TEMPLATE = "exchangeCertTemplate";
        /// <summary>
        /// The three enrollment map values hold "group|container" lines, which
        /// SetEnrollmentContainerForGroups writes with different container forms: this one a DN
        /// without the domain suffix (same-domain containers only), the next a full DN, and the
        /// third an objectGUID string.
        /// </summary>
        private const string ENROLL_GROUP_CURRENT_DOMAIN_MAP = "enrollGroupMap";
        private const string ENROLL_GROUP_MAP_BY_DN = "enrollGroupMap2";
        private const string ENROLL_GROUP_MAP = "enrollGroupMap3";
        private const string MGMT_USER_GROUP = "mgmtGroup";
        private const string CERT_AUTHORITY = "certAuthority";
        private const string EXCH_CERT_USER_IMPERSONATE = "exchangeCertImpersonate";
        private const string EXCH_CERT_MACHINE_CONTEXT = "exchangeCertMachineContext";
        private const string EXCH_INCLUDE_SUBJECT = "exchangeIncludeSubject";
        private const string WIFI_CERT_TEMPLATE = "wifiCertTemplate";
        private const string WIFI_CERT_IMPERSONATE = "wifiCertImpersonate";
        private const string LOG_FOLDER_PATH = "logFolderPath";
        private const string LOG_LEVEL = "logLevel";
        private const string SYNC_DEVICE_STATE = "syncDeviceStateSecs";
        private const string ACTIVESYNC_BATCH_UPDATE = "activeSyncBatchUpdate";
        private const string ACTIVESYNC_BATCH_DEVICE_UPDATE = "activeSyncBatchDeviceUpdate";
        private const string ACTIVESYNC_BATCH_DEVICE_UPDATE_INTERVAL = "activeSyncBatchDeviceUpdateInterval";
        private const string ACTIVESYNC_DEVICE_RETRY_COUT = "activeSyncDeviceRetryCount";
        private const string USE_RESERVATION_CODE = "useReservationCode";
        private const string PROXY_REG_CONNECT_CLOUD_TIMEOUT = "proxyRegConnectCloudTimeout";
        private const string ENROLLMENT_GROUP_LIST = "enrollmentGroupList";
        private const string MUST_SHOW_MOBILE_SETTINGS = "mustShowMobileSettings";
        private const string CA_IN_CLOUD_OU_MANAGEMENT = "caInCloudOuManagement";
        private const string ENROLLMENT_CONTAINERS_FROM_POLICY = "EnrollmentContainersFromPolicy";
        private const string ACTIVE_MDM_DEVICE = "hasActiveMdmDevice";
        #endregion Setting keys

        private static readonly log4net.ILog s_logger = LogManager.GetLogger("iOSSettings");

        /// <summary>
        /// Pairs the DomainName setting last seen (Item1) with the domain name AD returned for it
        /// (Item2); because Item1 starts as null, the first DefaultDomainName read always queries
        /// AD.
        /// </summary>
        private static Tuple<string, string> s_defaultDomainName = new Tuple<string, string>(null, null);

        /// <summary>
        /// Holds a single entry, keyed "CurrentForestDomains", which CurrentForestDomains adds with
        /// a 24-hour span after a successful lookup.
        /// </summary>
        private static KeyedObjectCache<string, GenericKeyedObjectCacheEntry<IEnumerable<string>>> m_currentForestDomainsCache = new KeyedObjectCache<string, GenericKeyedObjectCacheEntry<IEnumerable<string>>>();

        static iOSSettings()
        {
            // The static constructor runs once, after the field initialisers and before the first
            // access to any member, so registration happens on first use of the class.
            SettingsHelper.RegisterCloudSyncSettings(typeof(iOSSettings));
        }

        /// <summary>
        /// Default domain name for group name without domain
        /// </summary>
        [SyncSettingAttribute("ProxyDomainName")]
        public static string DomainName
        {
            // Falls back to the shared ProxyLib domain name when this key has no local value.
            get { return GetString(DOMAIN_NAME_KEY, Zalmevik.Cloud.Core.ProxyLib.Settings.DomainName); }
            set { SetString(DOMAIN_NAME_KEY, value); }
        }

        /// <summary>
        /// Whether allow enroll for existing AD computer account
        /// </summary>
        [SyncSettingAttribute("EnableExistingComputerEnroll")]
        public static bool EnableExistingComputerEnroll
        {
            get { return GetBool(ENABLE_EXISTING_COMPUTER_ENROLL, ENABLE_EXISTING_COMPUTER_ENROLL_DEFAULT); }
            set { SetBool(ENABLE_EXISTING_COMPUTER_ENROLL, value); }
        }

        /// <summary>
        /// Time interval in seconds for running GP check routine
        /// </summary>
        [SyncSettingAttribute("GpUpdateInterval")]
        public static int GpUpdateInterval
        {
            get { return GetInt(GP_UPDATE_INTERVAL, GP_UPDATE_INTERVAL_DEFAULT); }
            set { SetInt(GP_UPDATE_INTERVAL, value); }
        }

        /// <summary>
        /// Number that we can batch the number of OS Group updates in one active directory command call.
        /// </summary>
        public static int GpBatchUpdate
        {
            get { return GetInt(GP_BATCH_UPDATE, GP_BATCH_UPDATE_DEFAULT); }
            set { SetInt(GP_BATCH_UPDATE, value); }
        }
        /// <summary>
        /// Interval for Discover
        /// </summary>
        public static int DiscoveryInterval
        {
            get { return GetInt(DEVICE_DISCOVERY_INTERVAL, DEVICE_DISCOVERY_INTERVAL_DEFAULT); }
            set { SetInt(DEVICE_DISCOVERY_INTERVAL, value); }
        }

        /// <summary>
        /// Interval for check registered device owners
        /// </summary>
        public static int CheckDeviceOwnersInterval
        {
            get { return GetInt(CHECK_DEVICE_OWNERS_INTERVAL, CHECK_DEVICE_OWNERS_INTERVAL_DEFAULT); }
            set { SetInt(CHECK_DEVICE_OWNERS_INTERVAL, value); }
        }

        /// <summary>
        /// Interval for check whether device certificate is valid on the device
        /// </summary>
        public static int CheckDeviceCertInterval
        {
            get { return GetInt(CHECK_DEVICE_CERT_INTERVAL, CHECK_DEVICE_CERT_INTERVAL_DEFAULT); }
            set { SetInt(CHECK_DEVICE_CERT_INTERVAL, value); }
        }

        /// <summary>
        /// Script to run when a device is dead
        /// </summary>
        public static string DeadDeviceScript
        {
            get { return GetString(DEAD_DEVICE_SCRIPT, DEAD_DEVICE_SCRIPT_DEFAULT); }
            set { SetString(DEAD_DEVICE_SCRIPT, value); }
        }

        /// <summary>
        /// Whether the enrollment group map for the current domain has been set
        /// </summary>
        public static bool HasMobileSetting
        {
            // Checks only whether the value exists. An empty multi-string, as written when no
            // group's container is in the current domain, still counts as set.
            get { return GetStrings(ENROLL_GROUP_CURRENT_DOMAIN_MAP, null) != null; }
        }

        /// <summary>
        /// Name of the certificate authority to talk to
        /// </summary>
        [SyncSettingAttribute("ProxyCertAuthority")]
        public static string CertificateAuthority
        {
            // Null default means no authority is configured until a value is written.
            get { return GetString(CERT_AUTHORITY, null); }
            set { SetString(CERT_AUTHORITY, value); }
        }

        /// <summary>
        /// Generate cert on behalf of the user
        /// </summary>
        [SyncSettingAttribute("ProxyExchangeCertImpersonate")]
        public static bool ExchangeCertImpersonate
        {
            get { return GetBool(EXCH_CERT_USER_IMPERSONATE, EXCH_CERT_USER_IMPERSONATE_DEFAULT); }
            set { SetBool(EXCH_CERT_USER_IMPERSONATE, value); }
        }

        /// <summary>
        /// Generate user cert in machine context
        /// </summary>
        [SyncSettingAttribute("ProxyExchangeCertMachineContext")]
        public static bool ExchangeCertMachineContext
        {
            get { return GetBool(EXCH_CERT_MACHINE_CONTEXT, EXCH_CERT_MACHINE_CONTEXT_DEFAULT); }
            set { SetBool(EXCH_CERT_MACHINE_CONTEXT, value); }
        }

        // exchange certs
        /// <summary>
        /// Template to use when issuing exchange certificate
        /// </summary>
        [SyncSettingAttribute("ProxyExchangeCertTemplate")]
        public static string ExchangeCertTemplate
        {
            get { return GetString(EXCH_CERT_TEMPLATE, EXCH_CERT_TEMPLATE_DEFAULT); }
            set { SetString(EXCH_CERT_TEMPLATE, value); }
        }

        [SyncSettingAttribute("ProxyExchangeIncludeSubject")]
        public static bool ExchangeCertIncludeSubject
        {
            get { return GetBool(EXCH_INCLUDE_SUBJECT, EXCH_INCLUDE_SUBJECT_DEFAULT); }
            set { SetBool(EXCH_INCLUDE_SUBJECT, value); }
        }

        /// <summary>
        /// Generate cert on behalf of the user
        /// </summary>
        [SyncSettingAttribute("ProxyWifiCertImpersonate")]
        public static bool WifiCertImpersonate
        {
            get { return GetBool(WIFI_CERT_IMPERSONATE, WIFI_CERT_IMPERSONATE_DEFAULT); }
            set { SetBool(WIFI_CERT_IMPERSONATE, value); }
        }

        /// <summary>
        /// Template to use when issuing wifi certificate
        /// </summary>
        [SyncSettingAttribute("ProxyWifiCertTemplate")]
        public static string WifiCertTemplate
        {
            get { return GetString(WIFI_CERT_TEMPLATE, WIFI_CERT_TEMPLATE_DEFAULT); }
            set { SetString(WIFI_CERT_TEMPLATE, value); }
        }

        /// <summary>
        /// Log folder path
        /// </summary>
        public static string LogFolderPath
        {
            get { return GetString(LOG_FOLDER_PATH, LOG_FOLDER_PATH_DEFAULT); }
            set { SetString(LOG_FOLDER_PATH, value); }
        }

        /// <summary>
        /// Log level
        /// </summary>
        public static int LogLevel
        {
            get { return GetInt(LOG_LEVEL, LOG_LEVEL_DEFAULT); }
            set { SetInt(LOG_LEVEL, value); }
        }

        /// <summary>
        /// Multi-string which map domain group name to enrollment container
        /// </summary>        
        [SyncSettingAttribute("ProxyEnrollGroupMap")]
        public static string[] EnrollGroupCurrentDomainMap
        {
            // "group|short DN" lines; ParseContainer appends the current domain DN to them. These
            // are read last when looking up a container.
            get { return GetStrings(ENROLL_GROUP_CURRENT_DOMAIN_MAP, null); }
            set { SetStrings(ENROLL_GROUP_CURRENT_DOMAIN_MAP, value); }
        }

        [SyncSettingAttribute("ProxyEnrollGroupMap2")]
        public static string[] EnrollGroupMapByDN
        {
            // "group|full DN" lines, written for every group whatever its domain; second in lookup
            // priority.
            get { return GetStrings(ENROLL_GROUP_MAP_BY_DN, null); }
            set { SetStrings(ENROLL_GROUP_MAP_BY_DN, value); }
        }

        [SyncSettingAttribute("ProxyEnrollGroupMap3")]
        public static string[] EnrollGroupMap
        {
            // "group|objectGUID" lines, written only for containers whose GUID resolved; first in
            // lookup priority, and ParseContainer turns each GUID back into the container's
            // current DN through an AD search.
            get { return GetStrings(ENROLL_GROUP_MAP, null); }
            set { SetStrings(ENROLL_GROUP_MAP, value); }
        }
        #region Sync iOS Device state interval
        public static int SyncDeviceState
        {
            get { return GetInt(SYNC_DEVICE_STATE, SYNC_DEVICE_STATE_DEFAULT); }
            set { SetInt(SYNC_DEVICE_STATE, value); }
        }
        #endregion

        #region ActiveSync
        public static int ActiveSyncBatchUpdate
        {
            get { return GetInt(ACTIVESYNC_BATCH_UPDATE, ACTIVESYNC_BATCH_UPDATE_DEFAULT); }
            set { SetInt(ACTIVESYNC_BATCH_UPDATE, value); }
        }
        public static int ActiveSyncDeviceBatchUpdate
        {
            get { return GetInt(ACTIVESYNC_BATCH_DEVICE_UPDATE, ACTIVESYNC_BATCH_DEVICE_UPDATE_DEFAULT); }
            set { SetInt(ACTIVESYNC_BATCH_DEVICE_UPDATE, value); }
        }
        public static int ActiveSyncDeviceBatchUpdateInterval
        {
            get { return GetInt(ACTIVESYNC_BATCH_DEVICE_UPDATE_INTERVAL, ACTIVESYNC_BATCH_DEVICE_UPDATE_INTERVAL_DEFAULT); }
            set { SetInt(ACTIVESYNC_BATCH_DEVICE_UPDATE_INTERVAL, value); }
        }
        public static int ActiveSyncDeviceRetryCount
        {
            get { return GetInt(ACTIVESYNC_DEVICE_RETRY_COUT, ACTIVESYNC_DEVICE_RETRY_COUT_DEFAULT); }
            set { SetInt(ACTIVESYNC_DEVICE_RETRY_COUT, value); }
        }
        #endregion

        #region Enroll with vertification code
        /// <summary>
        /// Use reservation code to call cloud to get enrollmentCode for enrolling.
        /// </summary>
        public static bool UseReservationCode
        {
            get { return GetBool(USE_RESERVATION_CODE, USE_RESERVATION_CODE_DEFAULT); }
            set { SetBool(USE_RESERVATION_CODE, value); }
        }

        /// <summary>
        /// Timeout in seconds for device proxy registration to cloud proxy.
        /// </summary>
        public static int ProxyRegConnectCloudTimeout
        {
            get { return GetInt(PROXY_REG_CONNECT_CLOUD_TIMEOUT, PROXY_REG_CONNECT_CLOUD_TIMEOUT_DEFAULT); }
            set { SetInt(PROXY_REG_CONNECT_CLOUD_TIMEOUT, value); }
        }
        #endregion
        [SyncSettingAttribute("GpMode", SyncSettingAttribute.SyncDirection.ToCloud)]
        public static string GpMode
        {
            get { return GetString(GP_MODE, GP_MODE_DEFAULT); }
            set { SetString(GP_MODE, value); }
        }

        [SyncSettingAttribute("OuManagementMode", SyncSettingAttribute.SyncDirection.ToCloud)]
        public static string OuManagementMode
        {
            get { return GetString(OU_MANAGEMENT_MODE, OU_MANAGEMENT_MODE_DEFAULT); }
            set { SetString(OU_MANAGEMENT_MODE, value); }
        }

        [SyncSettingAttribute("ProxyEnrollmentGroupList")]
        public static string EnrollmentGroupList
        {
            // When the value is absent, the default is computed from AD on every read by building
            // the group list JSON. Setting null deletes the value, which brings back this computed
            // default.
            get { return GetString(ENROLLMENT_GROUP_LIST, GetEnrollmentGroupListJson()); }
            set { SetString(ENROLLMENT_GROUP_LIST, value); }
        }

        /// <summary>
        /// Flag to indicate when to show Mobile settings in Zalmevik Cloud Enrollment page.
        /// </summary>
        public static bool MustShowMobileSettings
        {
            get { return GetBool(MUST_SHOW_MOBILE_SETTINGS, MUST_SHOW_MOBILE_SETTINGS_DEFAULT); }
            set { SetBool(MUST_SHOW_MOBILE_SETTINGS, value); }
        }

        [SyncSettingAttribute("ProxyCAInCloudOUManagement", SyncSettingAttribute.SyncDirection.ToCloud)]
        public static string CAInCloudOUManagement
        {
            get { return GetString(CA_IN_CLOUD_OU_MANAGEMENT, null); }
            set { SetString(CA_IN_CLOUD_OU_MANAGEMENT, value); }
        }

        [SyncSettingAttribute("EnrollmentContainersFromPolicy", SyncSettingAttribute.SyncDirection.ToCloud)]
        public static string[] EnrollmentContainersFromPolicy
        {
            // Unlike the group maps, an absent value reads as an empty array rather than null.
            get { return GetStrings(ENROLLMENT_CONTAINERS_FROM_POLICY, ENROLLMENT_CONTAINERS_FROM_POLICY_DEFAULT); }
            set { SetStrings(ENROLLMENT_CONTAINERS_FROM_POLICY, value); }
        }

        [SyncSettingAttribute("HasActiveMdmDevices", SyncSettingAttribute.SyncDirection.ToCloud)]
        public static bool HasActiveMdmDevices
        {
            get { return GetBool(ACTIVE_MDM_DEVICE, ACTIVE_MDM_DEVICE_DEFAULT); }
            set { SetBool(ACTIVE_MDM_DEVICE, value); }
        }

        /// <summary>
        /// Try to parse the sid if the group name is not defined in current domain
        /// </summary>
        /// <param name="value"></param>
        /// <param name="domain">Domain to look the name up in; null for the current domain</param>
        /// <param name="sid"></param>
        /// <returns></returns>
        private static bool TryGetSid(string value, string domain, out string sid)
        {
            bool success = false;
            sid = null;
            try
            {
                // Check if it is already a sid
                var id = new SecurityIdentifier(value);
                // Reached only when the SecurityIdentifier constructor accepted the text, so a
                // value already in SID form is returned as given with no directory call.
                success = true;
                sid = value;
            }
            catch { }

            // The name lookup runs only when the text did not parse as a SID.
            if (!success)
            {
                // fall back to use as name
                try
                {
                    using (var context = ADHelper.GetPrincipalContext(domain))
                    {
                        using (GroupPrincipal gp = GroupPrincipal.FindByIdentity(context, value))
                        {
                            // If FindByIdentity finds no group, gp is null and reading Sid throws.
                            // The catch below logs it, and the method returns false with sid still
                            // null.
                            sid = gp.Sid.ToString();
                            success = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_logger.ErrorFormat("Fail to get sid from group name:{0} due to an exception:{1}", value, ex);
                }
            }
            // Returns either true with sid set or false with sid null; exceptions from the SID
            // parse and the lookup are caught inside.
            return success;
        }


        /// <summary>
        /// Parse group names from the mapping key-value pairs
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private static IEnumerable<Tuple<string, string>> ParseEnrollmentMap(IEnumerable<string> values)
        {
            // Because this is an iterator, nothing runs until the caller enumerates, and every
            // enumeration repeats the domain and SID lookups. With DefaultDomainName "corp",
            // unqualified groups get "corp\" before their resolved SID; with null, they get no
            // prefix.
            string domainPrefix = (DefaultDomainName != null) ? DefaultDomainName + "\\" : string.Empty;
            foreach (var value in values.Where(v => !string.IsNullOrEmpty(v)))
            {
                // Lines with no "|" or starting with "|" (index 0) are skipped silently; only the
                // first "|" splits, so the container part may itself contain "|".
                int valueSeparator = value.IndexOf('|');
                if (valueSeparator > 0) {

                    // Resolve group by sid
                    // If the groupName cannot be resolved, the nested group in it will not be added either.
                    string groupName = value.Substring(0, valueSeparator);
                    // Trace: "CORP\Sales|OU=Phones" gives separator index 4, name "Sales", prefix
                    // "CORP\" and a lookup in domain "CORP"; with a resolved SID the tuple is
                    // ("CORP\S-1-5-...", "OU=Phones"). For "Sales|OU=Phones" the prefix is
                    // domainPrefix and the lookup domain is null.
                    int separatorIndexInGroupName = groupName.IndexOf(@"\");
                    string sidOrGroupName = separatorIndexInGroupName < 0 ? groupName : groupName.Substring(separatorIndexInGroupName + 1);
                    string domainName = separatorIndexInGroupName < 0 ? domainPrefix : groupName.Substring(0, separatorIndexInGroupName + 1);
                    string sid;
                    // If the SID cannot be resolved, the original group text is yielded unchanged,
                    // so callers may receive a name instead of a SID. The lookup by name uses the
                    // principal context for the group's own domain prefix when it has one.
                    if (TryGetSid(sidOrGroupName, separatorIndexInGroupName < 0 ? null : groupName.Substring(0, separatorIndexInGroupName), out sid))
                    {
                        groupName = string.Format("{0}{1}", domainName, sid);
                    }                                        
                    // Item2 is the raw container text; callers pass it through ParseContainer to
                    // get a DN.
                    yield return Tuple.Create(groupName, value.Substring(valueSeparator + 1));
                }
            }
        }


        /// <summary>
        /// Parse Container guid or path to full DN path
        /// </summary>
        /// <param name="containerValue">Container's path</param>
        /// <returns></returns>
        private static string ParseContainer(string containerValue)
        {
            // Lazy so the domain DN setting is read only when a relative container needs the
            // suffix.
            Lazy<string> domainSuffix = new Lazy<string>(()=> ("," + Zalmevik.Cloud.Core.ProxyLib.Settings.DomainDn));
            Guid value = Guid.Empty;
            // GUID branch, taken by values from the GUID map. A match in AD returns the
            // container's distinguishedName; no match returns null, so EnrollmentContainerForGroup
            // moves on to the next map.
            if (Guid.TryParse(containerValue, out value))
            {
                // It is Guid GET the Distinguished Name
                // Get ADInformation for Container
                string dn = null;
                // objectGUID is a binary attribute, so the filter uses the GUID as converted by
                // ADUtils.ConvertGuidToOctextString rather than its text form.
                string LDAPQueryContainer = string.Format("(objectGUID={0})", ADUtils.ConvertGuidToOctextString(containerValue));
                string[] propKeysforContainer = new string[] { "distinguishedName" };
                SearchResult containerSResult = ADHelper.SearchForMultiple(LDAPQueryContainer, propKeysforContainer).FirstOrDefault();
                if (containerSResult != null && containerSResult.Properties.Contains("distinguishedName"))
                {
                    dn = containerSResult.Properties["distinguishedName"].OfType<string>().FirstOrDefault();
                }
                else
                {
                    s_logger.WarnFormat("Failed to parse container guid {0}, fail to get the container object from AD", containerValue);
                }
                return dn;
            }
            else
            {
                // Append the DomainSuffix if missing and the value is not guid
                var result = containerValue;
                // Example with domain DN "DC=corp,DC=com": "OU=Phones" becomes
                // "OU=Phones,DC=corp,DC=com". "OU=Phones,DC=corp,DC=com" is returned unchanged
                // because ",DC=" occurs past index 0, and "DC=corp,DC=com" is unchanged because it
                // starts with "DC=".
                if (!containerValue.StartsWith("DC=", StringComparison.OrdinalIgnoreCase) && containerValue.IndexOf(",DC=", StringComparison.OrdinalIgnoreCase) <= 0)
                {
                    result = result + domainSuffix.Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Resolves the domain used to prefix unqualified group names. It returns null for
        /// "&lt;unknown&gt;" or when the AD lookup fails; otherwise it returns AD's current domain
        /// name, reused until the DomainName setting changes.
        /// </summary>
        public static string DefaultDomainName
        {
            get
            {
                string currentDomain = DomainName;
                if (currentDomain.Equals(UNKNOWN, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                // avoid sync call to get domain name when running IIS
                if (currentDomain.Equals(s_defaultDomainName.Item1, StringComparison.OrdinalIgnoreCase))
                {
                    return s_defaultDomainName.Item2;
                }
                try
                {
                    s_defaultDomainName = new Tuple<string, string>(currentDomain, ADHelper.GetCurrentDomainName());
                    return s_defaultDomainName.Item2;
                }
                catch (Exception e)
                {
                    // On failure the cache is left unchanged, so the next read tries AD again.
                    s_logger.ErrorFormat("Failed to get default domain name for {0}, Exception: {1}", currentDomain, e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Return list of domains for enrollment, parse from the mapping key-value pairs
        /// </summary>
        /// <returns></returns>
        public static List<string> EnrollmentGroups
        {
            get
            {
                // Each map contributes only its resolved group key (Item1): the domain-prefixed
                // SID, or the original text when resolution failed.
                var enrollMapFromCurrentDomain = ParseEnrollmentMap(EnrollGroupCurrentDomainMap ?? ENROLL_GROUP_MAP_DEFAULT).Select(value => value.Item1);
                var enrollMapFromDN = ParseEnrollmentMap(EnrollGroupMapByDN ?? ENROLL_GROUP_MAP_DEFAULT).Select(value => value.Item1);
                var enrollMap = ParseEnrollmentMap(EnrollGroupMap ?? ENROLL_GROUP_MAP_DEFAULT).Select(value => value.Item1);
                // The lists are joined in the order GUID map, full-DN map, short-DN map, and
                // Distinct keeps the first spelling met, ignoring case; a group listed in all
                // three maps appears once.
                return enrollMap.Concat(enrollMapFromDN).Concat(enrollMapFromCurrentDomain).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        /// <summary>
        /// Return list of the containers of the mapped groups
        /// </summary>
        /// <returns></returns>
        public static List<string> EnrollmentContainers
        {
            get
            {
                // Gives one entry per non-empty group, in EnrollmentGroups order; a group whose
                // container cannot be resolved in any map contributes null.
                return EnrollmentGroups.Where(group => !string.IsNullOrEmpty(group))
                    .Select(group => EnrollmentContainerForGroup(group)).ToList();
            }
        }

        /// <summary>
        /// Current forest domains from multi domain forest
        /// </summary>
        public static IEnumerable<string> CurrentForestDomains
        {
            get
            {
                IEnumerable<string> currentForestDomains = null;
                GenericKeyedObjectCacheEntry<IEnumerable<string>> cacheEntry;
                // On a hit, the cached list is returned without touching AD.
                if (m_currentForestDomainsCache.TryGetValue("CurrentForestDomains", out cacheEntry))
                {
                    currentForestDomains = cacheEntry.Value;
                }
                else
                {
                    try
                    {
                        currentForestDomains = ADHelper.GetCurrentForestDomains();
                        // Only a successful lookup is cached, for the 24-hour span given here.
                        m_currentForestDomainsCache.Add("CurrentForestDomains", new GenericKeyedObjectCacheEntry<IEnumerable<string>>(currentForestDomains, new TimeSpan(24, 0, 0)));
                    }
                    catch (Exception ex)
                    {
                        s_logger.ErrorFormat("Failed to get current forest domains, Exception: {0}", ex);
                        // A failure returns an empty list without caching it, so each read retries
                        // AD until one succeeds; in the meantime the forest filters below match no
                        // container.
                        currentForestDomains = Enumerable.Empty<string>();
                    }
                }
                return currentForestDomains;
            }
        }

        /// <summary>
        /// Return list of mapped containers for this proxy
        /// </summary>
        /// <returns></returns>
        public static List<string> EnrollmentContainersFromCurrentForest
        {
            get
            {
                // Keeps a container only when the domain taken from its DN matches a forest
                // domain, ignoring case; CurrentForestDomains is read for each container but
                // served from its cache.
                return EnrollmentContainers
                    .Where(container => CurrentForestDomains.Any(d => d.Equals(ADUtility.DomainFromDN(container), StringComparison.OrdinalIgnoreCase))).ToList(); // currently enrollment containers are only in current forest
            }
        }
        /// <summary>
        /// Return list of mapped groups with valid containers under current forest for this proxy
        /// </summary>
        /// <returns></returns>
        public static List<string> EnrollmentGroupWithContainersFromCurrentForest
        {
            get
            {
                List<string> enrollmentGroupsWithContainersFromCurrentForest = new List<string>();
                // Applies the same forest test as EnrollmentContainersFromCurrentForest, but keeps
                // the group key rather than its container.
                foreach (string group in EnrollmentGroups)
                {
                    // Each group triggers a full container lookup across the maps, including their
                    // SID resolution.
                    string containerForGroup = EnrollmentContainerForGroup(group);
                    string containerDomain = ADUtility.DomainFromDN(containerForGroup);
                    if (CurrentForestDomains.Any(d => containerDomain.Equals(d, StringComparison.OrdinalIgnoreCase)))
                    {
                        enrollmentGroupsWithContainersFromCurrentForest.Add(group);
                    }
                }
                return enrollmentGroupsWithContainersFromCurrentForest;
            }
        }

        /// <summary>
        /// Return the container value for the input group, value may be shorthand or full distinguished name
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public static string EnrollmentContainerForGroup(string groupName)
        {
            // groupName must be in the form ParseEnrollmentMap yields (prefixed SID or unresolved
            // text), because matching compares Item1 ignoring case.
            var containerFromCurrentDomain = ParseEnrollmentMap(EnrollGroupCurrentDomainMap ?? ENROLL_GROUP_MAP_DEFAULT)
                .Where(value => string.Equals(value.Item1, groupName, StringComparison.OrdinalIgnoreCase))
                .Select(value => ParseContainer(value.Item2));
            var containerFromDN = ParseEnrollmentMap(EnrollGroupMapByDN ?? ENROLL_GROUP_MAP_DEFAULT)
                .Where(value => string.Equals(value.Item1, groupName, StringComparison.OrdinalIgnoreCase))
                .Select(value => ParseContainer(value.Item2));
            var container = ParseEnrollmentMap(EnrollGroupMap ?? ENROLL_GROUP_MAP_DEFAULT)
                .Where(value => string.Equals(value.Item1, groupName, StringComparison.OrdinalIgnoreCase))
                .Select(value => ParseContainer(value.Item2));

            // Priority is GUID map, then full-DN map, then short-DN map. Concat and Select are
            // lazy, so later maps are parsed only if earlier ones give no non-null container; a
            // GUID missing from AD yields null and falls through. Returns null when no map has the
            // group.
            return container.Concat(containerFromDN).Concat(containerFromCurrentDomain).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// Set the enrollment containers for the enrollment groups.
        /// </summary>
        /// <param name="groupNames">Groups to set the enrollment containers for</param>
        /// <param name="containers">Enrollment containers for the groups</param>
        public static void SetEnrollmentContainerForGroups(string[] groupNames, string[] containers)
        {
            // Used to decide whether a container lies in the current domain, e.g.
            // "DC=corp,DC=com".
            var domainSuffix = Zalmevik.Cloud.Core.ProxyLib.Settings.DomainDn;

            // Pairs each group with the container at the same index, so containers needs at least
            // as many entries as groupNames; the containers are used as full DNs.
            var entries = groupNames.Select((groupName, i) =>
            {
                //resolve the guid for container
                var container = containers[i];
                string containerGuid = null;
                try
                {
                    // A failed lookup leaves containerGuid null and is only logged, so that group
                    // still goes into the DN maps but is left out of the GUID map.
                    using (var containerObj = ADHelper.GetObjectByDN(container))
                    {
                        containerGuid = containerObj.Guid.ToString();
                    }
                }
                catch (Exception e)
                {
                    s_logger.WarnFormat("Failed to resolve container {0}, Exception: {1}", container, e);
                }
                // Trace with domain DN "DC=corp,DC=com": "OU=Phones,DC=corp,DC=com" has its first
                // ",DC=" at index 9. The text from index 10 equals the domain DN, so the entry is
                // same-domain with short DN "OU=Phones".
                var currentDomainValueSeparator = container.IndexOf(",DC=");
                //check if the suffix is current domain dn, then put the container dn here
                var isSameDomain = string.Equals(container.Substring(currentDomainValueSeparator + 1), domainSuffix, StringComparison.OrdinalIgnoreCase);
                var containerShortDN = isSameDomain ? container.Substring(0, currentDomainValueSeparator) : null;

                return new { IsSameDomain = isSameDomain, GroupName = groupName, ContainerFullDN = container, ContainerShortDN = containerShortDN, ContainerGuid = containerGuid };
            }).ToList();

            // Each map is overwritten as a whole, and group names are stored as given, to be
            // resolved to SIDs only when read; only same-domain entries go into this map.
            EnrollGroupCurrentDomainMap = entries.Where(entry => entry.IsSameDomain).Select(entry => string.Format("{0}|{1}", entry.GroupName, entry.ContainerShortDN)).ToArray();

            EnrollGroupMapByDN = entries.Select(entry => string.Format("{0}|{1}", entry.GroupName, entry.ContainerFullDN)).ToArray();

            EnrollGroupMap = entries.Where(entry => !string.IsNullOrEmpty(entry.ContainerGuid)).Select(entry => string.Format("{0}|{1}", entry.GroupName, entry.ContainerGuid)).ToArray();

            // This must come after the three map writes, because the JSON is built from them. If
            // building fails the result is null, which deletes the stored list, and the getter
            // then recomputes it on later reads.
            EnrollmentGroupList = GetEnrollmentGroupListJson();
        }

        /// <summary>
        /// The list (as json) of enrollment group with Guid for the group in the OU
        /// Format: [ { 'Name' : 'g1', 'Sid' : 'groupsid1', 'Guid' : 'guid_pgroup_in_ou'}, { 'Name' : 'g2', 'Sid' : 'groupsid2', 'Guid' : 'guid2_pgroup_in_ou'} ]
        /// </summary>        
        /// <returns></returns>
        private static string GetEnrollmentGroupListJson()
        {
            var list = GetEnrollmentGroupList();
            // A null list passes through as null, which SetString turns into deleting the value.
            return (list == null) ? null : JsonConvert.SerializeObject(list);
        }

        /// <summary>
        /// Get the enrollment group list with Guid for the group in the OU
        /// Format: [ { 'Name' : 'g1', 'Sid' : 'groupsid1', 'Guid' : 'guid_pgroup_in_ou'}, { 'Name' : 'g2', 'Sid' : 'groupsid2', 'Guid' : 'guid2_pgroup_in_ou'} ]
        /// </summary>
        /// <returns>the list of EnrollmentGroupInfo</returns>        
        private static List<EnrollmentGroupInfo> GetEnrollmentGroupList()
        {
            try
            {
                List<EnrollmentGroupInfo> enrollmentGroups = new List<EnrollmentGroupInfo>();
                // Only groups whose container lies in the current forest are listed.
                foreach (var group in EnrollmentGroupWithContainersFromCurrentForest)
                {
                    // The helper skips groups whose SID is not found in AD, so the list can be
                    // shorter than the enrollment group set.
                    CreateGroupPrincipalBySidAndRunAction(group, groupObj =>
                    {
                        s_logger.DebugFormat("group {0}: groupObj.Name={1}, groupObj.Sid={2}, groupObj.Guid={3}", group, groupObj.Name, groupObj.Sid, groupObj.Guid);
                        // Ou repeats the map lookup for the group, giving its container's resolved
                        // DN.
                        enrollmentGroups.Add(new EnrollmentGroupInfo()
                        {
                            Name = groupObj.Name,
                            Sid = groupObj.Sid.ToString(),
                            Guid = groupObj.Guid.ToString(),
                            Ou = EnrollmentContainerForGroup(group)
                        });
                    });
                }
                return enrollmentGroups;
            }
            catch (Exception ex)
            {
                // Any exception, including from AD lookups, discards the partial list and returns
                // null instead of propagating.
                s_logger.ErrorFormat("GetEnrollmentGroupList Exception: {0}", ex);
                return null;
            }
        }

        private static void CreateGroupPrincipalBySidAndRunAction(string group, Action<GroupPrincipal> groupAction)
        {
            // A null action returns before any directory call.
            if (groupAction == null)
                return;

            // Unqualified groups fall back to the DomainName setting, not DefaultDomainName, for
            // the principal context.
            string domainName = DomainName;
            string groupIdentity = group;
            // Example: "CORP\S-1-5-..." gives domain "CORP" and identity "S-1-5-..."; a backslash
            // at index 0 is not treated as a separator.
            int indexOfDomainSeparator = group.IndexOf(@"\", StringComparison.Ordinal);
            if (indexOfDomainSeparator > 0)
            {
                domainName = group.Substring(0, indexOfDomainSeparator);
                groupIdentity = group.Substring(indexOfDomainSeparator + 1);
            }

            using (var context = ADHelper.GetPrincipalContext(domainName))
            {
                // The search is by SID only, so a group key left as a plain name because its SID
                // did not resolve is not found; it is logged and skipped.
                using (var groupObj = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, groupIdentity))
                {
                    if (groupObj == null)
                    {
                        s_logger.WarnFormat("CreateGroupPrincipalBySidAndRunAction - Failed to create GroupPrincipal {0}", group);
                        return;
                    }
                    // The action runs while groupObj and the context are still open; both are
                    // disposed on return, so the action must not keep the principal.
                    groupAction(groupObj);
                }
            }
        }

        private static void OpenKey()
        {
            if (m_key == null)
            {
                // CreateSubKey opens the key for writing and creates it if it is missing; this
                // requires rights to write under HKEY_LOCAL_MACHINE.
                m_key = Registry.LocalMachine.CreateSubKey(m_keyLocation);
            }
        }

        public static string GetString(string name, string defaultValue)
        {
            OpenKey();
            // Assumes the value was written as a string, because the result is cast to string.
            return (m_key != null) ? (string)m_key.GetValue(name, defaultValue) : defaultValue;
        }

        public static string[] GetStrings(string name, string[] defaultValue)
        {
            OpenKey();
            // Expects a multi-string value, as SetStrings writes from a string[].
            return (m_key != null) ? (string[])m_key.GetValue(name, defaultValue) : defaultValue;
        }

        /// <summary>
        /// Gets a secure string from the registry
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetSecureString(string name, string defaultValue)
        {
            OpenKey();
            if (m_key != null)
            {
                string encryptedValue = (string)m_key.GetValue(name, defaultValue);
                // A missing value returns defaultValue itself, and the strings are compared by
                // content, so stored text equal to the default is also returned without
                // decrypting.
                if (encryptedValue == defaultValue)
                {
                    return defaultValue;
                }
                // The stored text is Base64 of DPAPI output with LocalMachine scope, so it
                // decrypts only on the machine that wrote it; it is decoded with Encoding.Default,
                // as SetSecureString encoded it.
                byte[] resultBytes = ProtectedData.Unprotect(Convert.FromBase64String(encryptedValue), null, DataProtectionScope.LocalMachine);
                return Encoding.Default.GetString(resultBytes);
            }
            return defaultValue;
        }

        public static int GetInt(string name, int defaultValue)
        {
            OpenKey();
            // Requires a DWORD value, as SetInt writes from an int; the default is boxed and
            // unboxed in the same way.
            return (m_key != null) ? (int)m_key.GetValue(name, defaultValue) : defaultValue;
        }

        public static bool GetBool(string name, bool defaultValue)
        {
            // Booleans are stored as DWORD 1 or 0; any non-zero value reads as true.
            int i = GetInt(name, defaultValue ? 1 : 0);
            return i != 0;
        }

        private static void SetValue(string name, object value)
        {
            OpenKey();
            if (m_key == null)
                return;

            // null removes the value, with no error if it is already missing, so the getter
            // returns its default on the next read; this is how a setting is cleared.
            if (value == null)
            {
                m_key.DeleteValue(name, false);
                return;
            }

            // RegistryKey.SetValue picks the value kind from the runtime type: int becomes DWORD,
            // string a string value and string[] a multi-string, which match the casts in the
            // getters.
            m_key.SetValue(name, value);
        }

        public static void SetString(string name, string value)
        {
            SetValue(name, value);
        }

        public static void SetStrings(string name, string[] values)
        {
            SetValue(name, values);
        }

        /// <summary>
        /// Stores a string encrypted in the registry
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void SetSecureString(string name, string value)
        {
            // null clears the value rather than encrypting an empty payload.
            if (value == null)
            {
                SetValue(name, null);
                return;
            }

            // GetSecureString decodes with the same Encoding.Default, so the two methods must stay
            // in step.
            byte[] valueBytes = Encoding.Default.GetBytes(value);
            string encryptedValue = Convert.ToBase64String(ProtectedData.Protect(valueBytes, null, DataProtectionScope.LocalMachine));
            SetValue(name, encryptedValue);
        }

        public static void SetInt(string name, int value)
        {
            SetValue(name, value);
        }

        public static void SetBool(string name, bool value)
        {
            // Stored as 1 or 0, so GetBool's non-zero test reads it back.
            int i = value ? 1 : 0;
            SetInt(name, i);
        }
    }
}
