using System;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Lookups the agent's configuration programs share: the joined zone's name, the signed-in
    /// user's kind and the cloud tenant's host.
    /// </summary>
    public static partial class AgentServiceHelper
    {
        /// <summary>
        /// The canonical name (domain/path/zone) of the zone whose GUID the agent settings hold.
        /// </summary>
        public static string GetZoneCanonicalName(ADForest forest, string zone)
        {
            if (string.IsNullOrEmpty(zone))
            {
                return null;
            }
            return ChangeZone.GetZoneObject(forest, new AdGuid(zone)).CanonicalName.ToString();
        }

        /// <summary>
        /// Whether the signed-in user is an authenticated account of a domain (given by its DNS
        /// name) rather than a local account of this computer.
        /// </summary>
        public static bool IsAuthenticatedDomainUser(string domain)
        {
            if (string.IsNullOrEmpty(domain))
            {
                return false;
            }
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                if (!identity.IsAuthenticated || identity.IsAnonymous || identity.IsGuest || identity.IsSystem)
                {
                    return false;
                }
                string name = identity.Name ?? string.Empty;
                int slash = name.IndexOf('\\');
                return slash > 0 && !string.Equals(name.Substring(0, slash), Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The host name of a tenant URL (a bare host name is taken as https); null for none.
        /// </summary>
        public static string GetHostNameFromTenant(string tenantUrl)
        {
            if (string.IsNullOrWhiteSpace(tenantUrl))
            {
                return null;
            }
            Uri uri;
            string url = tenantUrl.Contains("://") ? tenantUrl : "https://" + tenantUrl;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.DnsSafeHost : null;
        }
    }
}
