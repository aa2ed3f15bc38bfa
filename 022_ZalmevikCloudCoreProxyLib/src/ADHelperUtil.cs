/*
 * Provides static helpers for SID strings, DN slicing and settings-driven lookups.
 * GetDetailedAttributesSet and GetNotificationPreferredServers read the Settings store. The other
 * helpers are pure string transforms.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Data;
using log4net;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Holds no state apart from its logger.
    /// </summary>
    public static class ADHelperUtil
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ADHelperUtil");

        /// <summary>
        /// Convert sid bytes to sid string
        /// </summary>
        public static string SidBytesToSidString(byte[] sidBytes)
        {
            return new SecurityIdentifier(sidBytes, 0).ToString();
        }


        /// <summary>
        /// Returns the text after the last dash. For example, "S-1-5-21-1-2-3-512" gives "512".
        /// Returns null if there is no dash.
        /// </summary>
        public static string GetRidFromSid(string sid)
        {
            string rid = null;
            if (sid.Contains("-"))
            {
                rid = sid.Substring(sid.LastIndexOf("-") + 1);
            }
            return rid;
        }

        /// <summary>
        /// Returns the text from the first "DC=" (ignoring case) to the end. For example,
        /// "CN=G,OU=X,DC=corp,DC=example" gives "DC=corp,DC=example". If there is no "DC=", IndexOf
        /// returns -1 and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public static string DomainDnFromObjectDn(string objectDn)
        {
            var domainDnPart = objectDn.IndexOf("DC=", StringComparison.OrdinalIgnoreCase);
            return objectDn.Substring(domainDnPart);
        }

        /// <summary>
        /// Parses a setting and returns a Set of LDAP Display Attributes
        /// </summary>
        /// <returns>null if the key does not exist or the setting is empty, an empty Hashset if the value of "*" is set. Otherwise a hashset with the values
        /// </returns>
        public static HashSet<string> GetDetailedAttributesSet(string regKeyName)
        {
            string detailedAttributeCSV = Settings.GetString(regKeyName, null);

            if (string.IsNullOrWhiteSpace(detailedAttributeCSV))
            {
                return null;
            }

            detailedAttributeCSV = detailedAttributeCSV.Trim();

            // "*" is encoded as an empty set, which is distinct from null (not configured).
            if (detailedAttributeCSV == "*")
                return new HashSet<string>();

            // Values split on commas and spaces and are matched ignoring case.
            return new HashSet<string>(detailedAttributeCSV.Split(new[] { ',', ' ' }), StringComparer.OrdinalIgnoreCase);
        }

        public static string[] GetNotificationPreferredServers(string domainName, string tag)
        {
            string[] preferredServers = null;
            if (domainName != null)
            {
                // The domain name is lowercased because it is the key into the JSON object read
                // from NotificationPreferredServers.
                domainName = domainName.ToLowerInvariant();

                try
                {
                    var dataEntityString = Settings.GetString("NotificationPreferredServers", null);
                    if (dataEntityString != null)
                    {
                        var dataEntity = JsonConvert.DeserializeObject<DataEntity>(dataEntityString);
                        if (dataEntity != null)
                        {
                            var list = dataEntity.Get<List<string>>(domainName, null);
                            if (list != null)
                            {
                                preferredServers = list.ToArray();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any parse or lookup failure is logged and swallowed, so the caller gets
                    // null. A null domainName also returns null, without logging.
                    s_logger.WarnFormat("GetNotificationPreferredServers [{0}]: Exception caught and swallowed when getting notification preferred servers for domain {1}: {2}", tag, domainName, e);
                }

                s_logger.DebugFormat("GetNotificationPreferredServers [{0}]: domainName={1}, preferredServers={2}", tag, domainName, (preferredServers == null ? null : string.Join(",", preferredServers)));
            }

            return preferredServers;
        }
        public static void LogConnectorFailoverEvent()
        {
        }

        public static void LogDomainControllerFailoverEvent(string operationId, string domainInfo, string server, long lastUsnChanged, string container)
        {
        }
    }
}
