/*
 * Finds device computer objects through ADHelper searches built from CrammedMobileAttributes
 * filters, either across everything the searches cover or within specific containers. Searches are
 * lazy iterators over the SearchResult sequence ADHelper returns. FindOne tries a list of search
 * roots in turn and passes the first hit through a caller-supplied transform. That transform
 * either returns the search result as-is or turns it into a writable DirectoryEntry. The helpers
 * also cover owner lookup through managedBy and reading the account-disabled flag.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;
using log4net;
using static Zalmevik.Cloud.iOS.Proxy.Native;

namespace Zalmevik.Cloud.iOS.Proxy
{
    internal static class DeviceObjects
    {
        private static ILog m_logger = LogManager.GetLogger(typeof(DeviceObjects));
        /// <summary>
        /// Properties requested by every search here.
        /// </summary>
        private static readonly string[] ATTRIBUTES = {
            "objectCategory", "altSecurityIdentities", "objectGuid", "userAccountControl", "managedBy", "distinguishedName", "operatingSystemServicePack", "operatingSystem"
        };

        public static IEnumerable<SearchResult> FindAllActive()
        {
            m_logger.DebugFormat("Getting all devices");
            // Null root and the default Subtree scope; disabled and adjoined-disabled devices are
            // excluded.
            return Find(searchRoot: null, tombstone: false, skipDisabled: true);
        }

        public static IEnumerable<SearchResult> FindActiveFromContainer(string containerDN)
        {
            m_logger.DebugFormat("Getting devices from: {0}", containerDN);
            // OneLevel returns only direct children of the container, not objects in nested OUs.
            return Find(searchRoot: containerDN, tombstone: false, skipDisabled: true, searchScope: SearchScope.OneLevel);
        }

        public static SearchResult FindOneReadOnly(string deviceId, string domain)
        {
            m_logger.DebugFormat("Get device {0} from domain {1}", deviceId, domain ?? "<ALL>");
            // Identity transform: the SearchResult itself is returned without opening an entry.
            var result = FindOne(deviceId, domain, searchResult => searchResult);
            if (result != null)
            {
                m_logger.DebugFormat("Found device object: {0}", result.Path);
            }
            return result;
        }

        public static DirectoryEntry FindOneWritable(string deviceId, string domain)
        {
            m_logger.DebugFormat("Get writable device {0} from domain {1}", deviceId, domain ?? "<ALL>");

            // If GetWriteableObject yields null, FindOne treats that container as a miss and tries
            // the next one.
            var result = FindOne(deviceId, domain, ADHelper.GetWriteableObject);
            if (result != null)
            {
                m_logger.DebugFormat("Found writable device object: {0}", result.Path);
            }
            return result;
        }

        public static DirectoryEntry FindOneWritableByAccountName(string sAMAccountName)
        {
            m_logger.DebugFormat("Get writable device by sAMAccountName {0} ", sAMAccountName);
            DirectoryEntry result = null;
            try
            {
                // The account name is escaped so that characters such as * or ( match literally.
                // Only the first match is used. Any exception is logged and null is returned.
                var searchResult = ADHelper.SearchForMultiple(string.Format("(&(objectCategory=computer)(sAMAccountName={0}))", EscapeLdapFilterValue(sAMAccountName)), ATTRIBUTES).FirstOrDefault();
                if (searchResult != null)
                {
                    result = ADHelper.GetWriteableObject(searchResult);
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Failed looking for device with sAMAccountName {0}. Error: {1}", sAMAccountName, ex);
            }

            if (result != null)
            {
                m_logger.DebugFormat("Found writable device object: {0}", result.Path);
            }
			return result;
        }

        /// <summary>
        /// Returns the ids of active devices placed directly in the OU. The search is lazy, so a
        /// failure partway through keeps the ids already collected. Each opened entry is disposed
        /// after its id is read.
        /// </summary>
        public static List<string> GetDeviceIdsFromOu(string ou)
        {
            m_logger.DebugFormat("Getting affected devices from: {0}", ou);
            List<string> deviceIds = new List<string>();
            try
            {
                foreach (SearchResult searchResult in FindActiveFromContainer(ou))
                {
                    using (DirectoryEntry obj = searchResult.GetDirectoryEntry())
                    {
                        string deviceId = CrammedMobileAttributes.GetDeviceId(obj);
                        deviceIds.Add(deviceId);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Failed to get devices from OU {0}: {1}", ou, ex);
            }
            return deviceIds;
        }

        /// <summary>
        /// Returns null for a null device, an empty or missing managedBy value, or a DN that
        /// ADHelper cannot resolve. Each failure except the null device is logged as an error.
        /// </summary>
        public static DirectoryEntry GetDeviceOwner(AbstractDirectoryEntry deviceObj)
        {
            if (deviceObj == null)
            {
                return null;
            }

            m_logger.DebugFormat("GetDeviceOwner({0})", deviceObj.Path);

            // GetManagedBy tries the standard managedBy attribute first, then the custom
            // attribute.
            var userDN = CrammedMobileAttributes.GetManagedBy(deviceObj);
            if (string.IsNullOrEmpty(userDN))
            {
                m_logger.ErrorFormat("Unable to get user DN, device object: {0}", deviceObj.Path);
                return null;
            }

            m_logger.DebugFormat("Device is managed by {0}, looking for corresponding object", userDN);
            var user = ADHelper.GetObjectByDN(userDN);
            if (user == null)
            {
                m_logger.ErrorFormat("Unable to locate user's AD object: {0}", userDN);
                return null;
            }
            return user;
        }

        public static bool IsDisabled(AbstractDirectoryEntry deviceObj)
        {
            // Masks userAccountControl with the account-disabled flag. There is no null check on
            // the entry.
            var accountFlags = (ADS_USER_FLAG)deviceObj.GetValue<int>("userAccountControl");
            return accountFlags.HasFlag(ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE);
        }

        /// <summary>
        /// Returns the first non-null transform result, or null when every search root misses or
        /// fails. Each root is searched with the default Subtree scope and without the disabled
        /// filter. As a result, disabled devices can be returned here, unlike FindAllActive.
        /// </summary>
        private static T FindOne<T>(string deviceId, string domain, Func<SearchResult, T> transform) where T : class
        {
            var containers = new List<string>();

            // The domain argument itself is always the first search root. When it is null, that
            // first search runs with no root.
            containers.Add(domain);
            if (domain == null)
            {
                containers.AddRange(iOSSettings.EnrollmentContainersFromCurrentForest);
            }
            else
            {
                // With a domain given, only enrollment containers whose DN resolves to that
                // domain, compared case-insensitively, are added after it. For example, domain
                // "a.b" keeps only containers that DomainFromDN maps to "a.b".
                var filteredContainers = iOSSettings.EnrollmentContainersFromCurrentForest
                    .Select(container => new { container, containerDomain = ADUtility.DomainFromDN(container) })
                    .Where(c => StringComparer.OrdinalIgnoreCase.Equals(domain, c.containerDomain)).Select(c => c.container);

                containers.AddRange(filteredContainers);
            }

            foreach (var container in containers)
            {
                try
                {
                    var device = Find(deviceId, container)
                        .Where(r => r != null).FirstOrDefault();
                    if (device == null)
                    {
                        continue;
                    }

                    var result = transform(device);
                    if (result == null)
                    {
                        continue;
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    // An exception in one root is logged and the loop moves on to the next root.
                    // "<GLOBAL>" labels the null root.
                    m_logger.WarnFormat("Failed looking {0} for device {1}. Error: {2}", container ?? "<GLOBAL>", deviceId, ex);
                }
            }

            return default(T);
        }

        /// <summary>
        /// As an iterator this runs no search until it is enumerated. Search errors therefore
        /// surface in the caller's loop, which is why callers wrap enumeration in try. A null
        /// result set yields an empty sequence.
        /// </summary>
        private static IEnumerable<SearchResult> Find(string deviceId = "*", string searchRoot = null, bool tombstone = false, bool skipDisabled = false, SearchScope searchScope = SearchScope.Subtree)
        {
            var filter = skipDisabled ?
                CrammedMobileAttributes.GetActiveDevicesFilter(deviceId) :
                CrammedMobileAttributes.GetDevicesFilter(deviceId);
            var results = ADHelper.SearchForMultiple(filter, ATTRIBUTES, searchRoot, tombstone, searchScope);
            if (results != null)
            {
                foreach (var deviceObj in results)
                {
                    yield return deviceObj;
                }
            }
        }

        /// <summary>
        /// Same escaping as CrammedMobileAttributes.FormatDeviceIdForFilter, except that "*" is
        /// always escaped here and null returns null.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            var builder = new StringBuilder(value.Length);
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        builder.Append("\\5c");
                        break;
                    case '*':
                        builder.Append("\\2a");
                        break;
                    case '(':
                        builder.Append("\\28");
                        break;
                    case ')':
                        builder.Append("\\29");
                        break;
                    case '\0':
                        builder.Append("\\00");
                        break;
                    default:
                        builder.Append(ch);
                        break;
                }
            }
            return builder.ToString();
        }
    }
}
