using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Forest lookups the config service and the configuration programs share: the hierarchical
    /// zones, the DirectAudit installations, the joined zone's name; and who is logged on.
    /// </summary>
    public static class AgentServiceHelper
    {
        /// <summary>
        /// The displayName markers of hierarchical zones (standard, RFC 2307, SFU)
        /// </summary>
        private static readonly string[] ZoneVersions = { "$CimsZoneVersion6", "$CimsZoneVersion7", "$CimsZoneVersion9" };

        /// <summary>
        /// The Keywords entry every published DirectAudit installation carries
        /// </summary>
        private const string DA_INSTALLATION_VERSION = "Version:Zalmevik.Vegas.Installation.1";
        private const string DA_INSTALLATION_NAME_KEY = "InstallationName";

        public static IEnumerable<ZoneInformation> GetHierarchicalZoneInfo(ADForest forest)
        {
            var filter = SearchFilter.Or(ZoneVersions.Select(v => SearchFilter.EqualityMatch(AttributeType.DisplayName, v)).ToArray());
            foreach (DirectoryObject zone in forest.Find(filter, AttributeType.Rdn))
            {
                using (zone)
                {
                    yield return new ZoneInformation
                    {
                        Name = (string)zone.Properties[AttributeType.Rdn],
                        DistinguishedName = zone.DN.ToString()
                    };
                }
            }
        }

        public static IEnumerable<DAInstallationInformation> GetDAInstallationInfo(ADForest forest)
        {
            var filter = SearchFilter.And(SearchFilter.IsClass(ClassType.Scp), SearchFilter.EqualityMatch(AttributeType.Keywords, DA_INSTALLATION_VERSION));
            foreach (DirectoryObject installation in forest.Find(filter, AttributeType.Keywords))
            {
                using (installation)
                {
                    yield return new DAInstallationInformation
                    {
                        Name = AuthorizationStore.GetKeywordValue(installation, AttributeType.Keywords, DA_INSTALLATION_NAME_KEY),
                        DistinguishedName = installation.DN.ToString()
                    };
                }
            }
        }

        /// <summary>
        /// The canonical name of the zone (an AdGuid string as AgentSettings.Zone keeps it), or null
        /// when no zone is given.
        /// </summary>
        public static string GetZoneCanonicalName(ADForest forest, string zone)
        {
            if (string.IsNullOrEmpty(zone))
                return null;
            using (var zoneObject = ChangeZone.GetZoneObject(forest, new AdGuid(zone)))
            {
                return zoneObject.CanonicalName.ToString();
            }
        }

        /// <summary>
        /// True when the current user is an authenticated account of a domain (not of this
        /// computer) and the computer is in a domain.
        /// </summary>
        public static bool IsAuthenticatedDomainUser(string domain)
        {
            if (string.IsNullOrEmpty(domain))
                return false;
            using (var wi = WindowsIdentity.GetCurrent())
            {
                if (!wi.IsAuthenticated || wi.IsGuest || wi.IsAnonymous || wi.IsSystem)
                    return false;
                int slash = wi.Name.IndexOf('\\');
                return slash > 0 && !string.Equals(wi.Name.Substring(0, slash), Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The host name of the tenant URL, or null when there is no valid URL.
        /// </summary>
        public static string GetHostNameFromTenant(string tenantUrl)
        {
            Uri uri;
            if (string.IsNullOrWhiteSpace(tenantUrl))
                return null;
            if (!Uri.TryCreate(tenantUrl, UriKind.Absolute, out uri) && !Uri.TryCreate("https://" + tenantUrl, UriKind.Absolute, out uri))
                return null;
            return uri.DnsSafeHost;
        }
    }
}
