/*
 * Reads and writes per-device values on directory entries under fixed attribute names, and builds
 * LDAP filters that select a proxy's device computer objects. Most getters and setters pass the
 * attribute name and value to CrammedAttributes and return its result. Setters that take a
 * DirectoryEntry return false for a null entry and true otherwise. The Dictionary overloads put
 * the same keys into a plain map instead of an entry. The two filter builders match
 * altSecurityIdentities values of the form "attributeName:value", pairing the device id with
 * Settings.ProxyId.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Text;
using log4net;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.iOS.Proxy
{
    internal static class CrammedMobileAttributes
    {
        private static ILog m_logger = LogManager.GetLogger(typeof(CrammedMobileAttributes));
        private const string m_deviceSysIdAttribute = "zalmevik.mobile.sysId";
        private const string m_deviceIdAttribute = "zalmevik.mobile.deviceId";
        private const string m_deviceManagedByAttribute = "zalmevik.mobile.managedBy";
        private const string m_deviceTypeAttribute = "zalmevik.mobile.deviceType";
        private const string m_enrollmentTypeAttribute = "zalmevik.mobile.enrollmentType";
        private const string m_adjoinedDeviceDisabled = "zalmevik.mobile.adjoinedDeviceDisabled";
        /// <summary>
        /// The only value read as "disabled". A null value, or any other string, reads as not
        /// disabled.
        /// </summary>
        private const string ADJOINED_DEVICE_DISABLED_VALUE = "1";

        private const string m_exchCertAttribute = "zalmevik.mobile.email.cert";
        private const string m_exchCertPassAttribute = "zalmevik.mobile.email.cert.pass";
        private const string m_wifiCertAttr = "zalmevik.mobile.wifi.cert";
        private const string m_wifiCertPassAttr = "zalmevik.mobile.wifi.cert.pass";
        private const string m_safeSdkVersionAttr = "zalmevik.mobile.safe.sdkversion";
        private const string m_knoxSdkVersionAttr = "zalmevik.mobile.knox.sdkversion";
        /// <summary>
        /// Prefix of the "DEVICE_FLAVOR:value" entry that SetDeviceFlavor adds to
        /// altSecurityIdentities.
        /// </summary>
        private const string m_DeviceFlavorAttr = "DEVICE_FLAVOR";

        #region Identify Device

        /// <summary>
        /// Reads the sysId attribute. The filters below match this same attribute against
        /// Settings.ProxyId.
        /// </summary>
        public static string GetTenantId(AbstractDirectoryEntry deviceObj)
        {
            return CrammedAttributes.GetIdentityAttribute(deviceObj, m_deviceSysIdAttribute);
        }

        public static string GetDeviceId(AbstractDirectoryEntry deviceObj)
        {
            return CrammedAttributes.GetIdentityAttribute(deviceObj, m_deviceIdAttribute);
        }

        /// <summary>
        /// Writes the sysId and the device id together. False means only that the entry was null;
        /// nothing is checked after the two writes.
        /// </summary>
        public static bool SetDeviceEnrollInfo(DirectoryEntry deviceObj, string tenantId, string deviceId)
        {
            if (deviceObj == null)
            {
                return false;
            }

            // Uses the three-argument overload. The inventory and SDK-version setters below pass
            // false as a fourth argument.
            CrammedAttributes.SetIdentityAttribute(deviceObj, m_deviceSysIdAttribute, tenantId);
            CrammedAttributes.SetIdentityAttribute(deviceObj, m_deviceIdAttribute, deviceId);
            return true;
        }

        #endregion

        #region Device inventory

        public static string GetManagedBy(AbstractDirectoryEntry deviceObj)
        {
            // The standard managedBy attribute wins whenever it is non-null, even an empty string.
            // The custom attribute is read only when managedBy is null.
            var managedBy = deviceObj.GetValue<string>("managedBy"); // MOB-8179 set the value in standard attribute managedBy
            return managedBy ?? CrammedAttributes.GetIdentityAttribute(deviceObj, m_deviceManagedByAttribute);
        }

        public static bool SetManagedBy(DirectoryEntry deviceObj, string value)
        {
            if (deviceObj == null)
            {
                return false;
            }

            // Writes only the custom attribute. If the standard managedBy is set, GetManagedBy
            // keeps returning that value and not this one.
            CrammedAttributes.SetIdentityAttribute(deviceObj, m_deviceManagedByAttribute, value, false);
            return true;
        }

        public static string GetDeviceType(AbstractDirectoryEntry deviceObj)
        {
            return CrammedAttributes.GetIdentityAttribute(deviceObj, m_deviceTypeAttribute);
        }

        public static bool SetDeviceType(DirectoryEntry deviceObj, string value)
        {
            if (deviceObj == null)
            {
                return false;
            }

            CrammedAttributes.SetIdentityAttribute(deviceObj, m_deviceTypeAttribute, value, false);
            return true;
        }

        public static bool SetEnrollmentType(DirectoryEntry deviceObj, string value)
        {
            if (deviceObj == null)
            {
                return false;
            }

            CrammedAttributes.SetIdentityAttribute(deviceObj, m_enrollmentTypeAttribute, value, false);
            return true;
        }

        /// <summary>
        /// No null guard here. A null entry throws inside the try, is logged, and gives false. True
        /// only when a new value was added.
        /// </summary>
        public static bool SetDeviceFlavor(DirectoryEntry deviceObj, string value)
        {
            var modified = false;
            // For example, value "KNOX" gives "DEVICE_FLAVOR:KNOX".
            var flavorToAdd = string.Format("{0}:{1}", m_DeviceFlavorAttr, value);
            try
            {
                // Adds the entry only when the entry already has altSecurityIdentities and lacks
                // this exact string. An entry with no altSecurityIdentities at all is left
                // unchanged and false is returned.
                if (deviceObj.Properties.Contains("altSecurityIdentities") &&
                    !deviceObj.Properties["altSecurityIdentities"].Contains(flavorToAdd))
                {
                    deviceObj.Properties["altSecurityIdentities"].Add(flavorToAdd);
                    modified = true;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Failed to update device flavor KNOX. Exception: {0}", ex);
            }
            return modified;
        }
        #endregion

        #region Email certificate

        /// <summary>
        /// Item1 is the certificate value and Item2 its password, each read independently.
        /// </summary>
        public static Tuple<string, string> GetUserCertificate(AbstractDirectoryEntry deviceObj)
        {
            return new Tuple<string, string>(
                CrammedAttributes.GetIdentityAttribute(deviceObj, m_exchCertAttribute),
                        CrammedAttributes.GetIdentityAttribute(deviceObj, m_exchCertPassAttribute));
        }

        public static bool SetUserCertificate(DirectoryEntry deviceObj, string key, string password)
        {
            if (deviceObj == null)
            {
                return false;
            }

            CrammedAttributes.SetIdentityAttribute(deviceObj, m_exchCertAttribute, key);
            CrammedAttributes.SetIdentityAttribute(deviceObj, m_exchCertPassAttribute, password);
            return true;
        }

        /// <summary>
        /// The indexer overwrites any existing value under these keys. The keys are the same
        /// attribute names the DirectoryEntry overload writes.
        /// </summary>
        public static bool SetUserCertificate(Dictionary<string, string> deviceObj, string key, string password)
        {
            if (deviceObj == null)
            {
                return false;
            }

            deviceObj[m_exchCertAttribute] = key;
            deviceObj[m_exchCertPassAttribute] = password;
            return true;
        }
        #endregion

        #region Wi-Fi Certificate
        public static Tuple<string, string> GetMachineCertificate(AbstractDirectoryEntry deviceObj)
        {
            return new Tuple<string, string>(
                CrammedAttributes.GetIdentityAttribute(deviceObj, m_wifiCertAttr),
                CrammedAttributes.GetIdentityAttribute(deviceObj, m_wifiCertPassAttr));
        }

        public static bool SetMachineCertificate(DirectoryEntry deviceObj, string key, string password)
        {
            if (deviceObj == null)
            {
                return false;
            }

            CrammedAttributes.SetIdentityAttribute(deviceObj, m_wifiCertAttr, key);
            CrammedAttributes.SetIdentityAttribute(deviceObj, m_wifiCertPassAttr, password);
            return true;
        }

        /// <summary>
        /// Same key-overwrite behaviour as the email-certificate dictionary overload, using the
        /// Wi-Fi names.
        /// </summary>
        public static bool SetMachineCertificate(Dictionary<string, string> deviceObj, string key, string password)
        {
            if (deviceObj == null)
            {
                return false;
            }

            deviceObj[m_wifiCertAttr] = key;
            deviceObj[m_wifiCertPassAttr] = password;
            return true;
        }
        #endregion

        #region SDK Version
        public static string GetQuavilorSafeSdkVersion(AbstractDirectoryEntry deviceObj)
        {
            return CrammedAttributes.GetIdentityAttribute(deviceObj, m_safeSdkVersionAttr);
        }

        public static bool SetQuavilorSafeSdkVersion(DirectoryEntry deviceObj, string value)
        {
            if (deviceObj == null)
            {
                return false;
            }

            CrammedAttributes.SetIdentityAttribute(deviceObj, m_safeSdkVersionAttr, value, false);
            return true;
        }

        public static string GetQuavilorKnoxSdkVersion(AbstractDirectoryEntry deviceObj)
        {
            return CrammedAttributes.GetIdentityAttribute(deviceObj, m_knoxSdkVersionAttr);
        }

        public static bool SetQuavilorKnoxSdkVersion(DirectoryEntry deviceObj, string value)
        {
            if (deviceObj == null)
            {
                return false;
            }

            CrammedAttributes.SetIdentityAttribute(deviceObj, m_knoxSdkVersionAttr, value, false);
            return true;
        }

        #endregion

        #region Adjoined device

        /// <summary>
        /// True only for the exact string "1". The comparison is ordinal and case-sensitive.
        /// </summary>
        public static bool GetAdjoinedDeviceDisabled(AbstractDirectoryEntry deviceObj)
        {
            var attr = CrammedAttributes.GetIdentityAttribute(deviceObj, m_adjoinedDeviceDisabled);
            return ADJOINED_DEVICE_DISABLED_VALUE.Equals(attr);
        }

        public static void SetAdjoinedDeviceDisabled(DirectoryEntry deviceObj, bool disabled)
        {
            // Disabling stores "1" and enabling passes null. Unlike the other setters there is no
            // null check on the entry.
            CrammedAttributes.SetIdentityAttribute(deviceObj, m_adjoinedDeviceDisabled, disabled ? ADJOINED_DEVICE_DISABLED_VALUE : null);
        }

        #endregion

        /// <summary>
        /// Example: deviceId "abc" with ProxyId P gives
        /// (&amp;(objectCategory=computer)(altSecurityIdentities=zalmevik.mobile.deviceId:abc)(altSecurityIdentities=zalmevik.mobile.sysId:P)).
        /// The default "*" stays unescaped, so LDAP treats it as a wildcard for any device id.
        /// additionFilters is inserted as-is inside the AND, so it must be a complete parenthesized
        /// filter or empty.
        /// </summary>
        public static string GetDevicesFilter(string deviceId = "*", string additionFilters = "")
        {
            return string.Format("(&(objectCategory=computer)(altSecurityIdentities={0}:{1})(altSecurityIdentities={2}:{3}){4})",
                m_deviceIdAttribute, FormatDeviceIdForFilter(deviceId),
                m_deviceSysIdAttribute, Settings.ProxyId, additionFilters);
        }

        public static string GetActiveDevicesFilter(string deviceId = "*")
        {
            // Adds two exclusions to GetDevicesFilter's terms. The first drops accounts whose
            // userAccountControl has bit 2 (account disabled) set, using the LDAP bitwise-AND
            // matching rule. The second drops objects carrying the adjoined-disabled value "1".
            return string.Format("(&(objectCategory=computer)(altSecurityIdentities={0}:{1})(altSecurityIdentities={2}:{3})(!(userAccountControl:1.2.840.113556.1.4.803:=2))(!(altSecurityIdentities={4}:{5})))",
                m_deviceIdAttribute, FormatDeviceIdForFilter(deviceId),
                m_deviceSysIdAttribute, Settings.ProxyId,
                m_adjoinedDeviceDisabled, ADJOINED_DEVICE_DISABLED_VALUE);
        }

        /// <summary>
        /// null and "*" are returned unchanged. string.Format renders null as an empty value, and
        /// "*" remains a wildcard. Every other id is escaped one character at a time, for example
        /// a*b(c) becomes a\2ab\28c\29, so it matches literally.
        /// </summary>
        private static string FormatDeviceIdForFilter(string deviceId)
        {
            if (deviceId == null || deviceId == "*")
            {
                return deviceId;
            }

            var builder = new StringBuilder(deviceId.Length);
            foreach (var ch in deviceId)
            {
                switch (ch)
                {
                    // Each character is handled once, so the backslash introduced by another
                    // escape is never escaped again.
                    case '\\': builder.Append("\\5c"); break;
                    case '*': builder.Append("\\2a"); break;
                    case '(': builder.Append("\\28"); break;
                    case ')': builder.Append("\\29"); break;
                    case '\0': builder.Append("\\00"); break;
                    default: builder.Append(ch); break;
                }
            }
            return builder.ToString();
        }
    }
}
