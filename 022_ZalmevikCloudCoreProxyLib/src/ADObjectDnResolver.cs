/*
 * Resolves an Active Directory object's distinguished name from its GUID, UPN or sAMAccountName,
 * checking ADObjectDnCache first and falling back to a directory search. Each of the three lookups
 * builds a cache key and then reads or clears the cached entry, depending on useDnCache. On a miss
 * it searches through GetDnViaDirectorySearcher and stores any DN it finds back into the cache.
 * UPN and sAMAccountName values are escaped by EscapeLdapFilterValue before they go into a filter,
 * while the GUID is converted by ADUtils.ConvertGuidToOctextString. A failed search is not cached,
 * so the next call searches again.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using Zalmevik.Dravonex.Core.Diagnostics;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Core.Utilities;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Helper used to resolve distinguished names of Active Directory objects.
    /// </summary>
    internal static class ADObjectDnResolver
    {
        public static string GetDnByGuid(string objectGuid, bool useDnCache)
        {
            LintBall.Build("ADHelper").Get("GetDnByGuid", Lint.Style.Event).Deposit();

            string dn = null;

            // With useDnCache false, the cached entry is dropped first, so a found DN replaces it
            // and a missing object leaves no stale entry behind.
            if (useDnCache)
            {
                dn = ADObjectDnCache.Get(ADObjectDnCacheEntryKeyType.ObjectGuid, objectGuid);
            }
            else
            {
                ADObjectDnCache.Remove(ADObjectDnCacheEntryKeyType.ObjectGuid, objectGuid);
            }

            // This branch runs on a cache miss or when the cache was bypassed; a null search
            // result is returned as it is and nothing is stored.
            if (dn == null)
            {
                // Search the global catalog.
                string filter = string.Format("(objectGUID={0})", ADUtils.ConvertGuidToOctextString(objectGuid));
                dn = GetDnViaDirectorySearcher(null, filter);

                if (dn != null)
                {
                    ADObjectDnCache.Set(ADObjectDnCacheEntryKeyType.ObjectGuid, objectGuid, dn);
                    LintBall.Build("ADHelper").Get("GetDnByGuid/FoundByGC", Lint.Style.Event).Deposit();
                }
            }
            else
            {
                LintBall.Build("ADHelper").Get("GetDnByGuid/HitADObjectDnCache", Lint.Style.Event).Deposit();
            }
    
            s_logger.DebugFormat("GetDnByGuid: objectGuid={0}, useDnCache={1}, returned dn={2}", objectGuid, useDnCache, dn);

            return dn;
        }

        public static string GetDnByUpn(string upn, bool useDnCache)
        {
            // Passes a null domain, so the search root is null and the cache key starts with an
            // empty domain part.
            return GetDnByUpn(null, upn, useDnCache);
        }

        public static string GetDnByUpn(string domainName, string upn, bool useDnCache)
        {
            LintBall.Build("ADHelper").Get("GetDnByUpn", Lint.Style.Event).Deposit();
           
            string dn = null;
            
            // Append domain name to UPN only for cache use
            string cacheKey = string.Format("{0}\\{1}", domainName, upn);

            // string.Format renders a null domainName as empty, so upn "a@b" with no domain gives
            // key "\a@b" and cache key "ADObjectDnCache_u_\a@b". The same UPN under domain "d"
            // gives "d\a@b", a separate entry.
            if (useDnCache)
            {
                dn = ADObjectDnCache.Get(ADObjectDnCacheEntryKeyType.Upn, cacheKey);
            }
            else
            {
                ADObjectDnCache.Remove(ADObjectDnCacheEntryKeyType.Upn, cacheKey);
            }

            if (dn == null)
            {
                // Search the global catalog.
                string filter = string.Format("userPrincipalName={0}", EscapeLdapFilterValue(upn));
                dn = GetDnViaDirectorySearcher(domainName, filter);

                if (dn != null)
                {
                    ADObjectDnCache.Set(ADObjectDnCacheEntryKeyType.Upn, cacheKey, dn);
                    LintBall.Build("ADHelper").Get("GetDnByUpn/FoundByGC", Lint.Style.Event).Deposit();
                }
            }
            else
            {
                LintBall.Build("ADHelper").Get("GetDnByUpn/HitADObjectDnCache", Lint.Style.Event).Deposit();
            }

            s_logger.DebugFormat("GetDnByUpn: upn={0}, useDnCache={1}, cacheKey={2}, returned dn={3}", 
                upn, useDnCache, cacheKey, dn);

            return dn;
        }

        public static string GetDnBySAMAccountName(string sAMAccountName, bool useDnCache)
        {
            return GetDnBySAMAccountName(null, sAMAccountName, useDnCache);
        }

        public static string GetDnBySAMAccountName(string domainName, string sAMAccountName, bool useDnCache)
        {
            LintBall.Build("ADHelper").Get("GetDnBySAMAccountName", Lint.Style.Event).Deposit();
            
            string dn = null;

            // Append domain name to sAMAccountName only for cache use
            string cacheKey = string.Format("{0}\\{1}", domainName, sAMAccountName);

            // Uses the same domain-qualified key as GetDnByUpn, so one account name under two
            // domains gets two separate entries.
            if (useDnCache)
            {
                dn = ADObjectDnCache.Get(ADObjectDnCacheEntryKeyType.sAMAccountName, cacheKey);
            }
            else
            {
                ADObjectDnCache.Remove(ADObjectDnCacheEntryKeyType.sAMAccountName, cacheKey);
            }

            if (dn == null)
            {
                // Search the global catalog.
                string filter = string.Format("sAMAccountName={0}", EscapeLdapFilterValue(sAMAccountName)); 
                dn = GetDnViaDirectorySearcher(domainName, filter);

                if (dn != null)
                {
                    ADObjectDnCache.Set(ADObjectDnCacheEntryKeyType.sAMAccountName, cacheKey, dn);
                    LintBall.Build("ADHelper").Get("GetDnBySAMAccountName/FoundByGC", Lint.Style.Event).Deposit();
                }
            }
            else
            {
                LintBall.Build("ADHelper").Get("GetDnBySAMAccountName/HitADObjectDnCache", Lint.Style.Event).Deposit();
            }
    
            s_logger.DebugFormat("GetDnBySAMAccountName: sAMAccountName={0}, useDnCache={1}, cacheKey={2}, returned dn={3}", 
                    sAMAccountName, useDnCache, cacheKey, dn);

            return dn;
        }

        private static string GetDnViaDirectorySearcher(string domainName, string filter)
        {
            string dn = null;

            // sizeLimit 1 together with FirstOrDefault takes at most one match. Only
            // distinguishedName is requested, through s_attributes, and a null domainName is
            // passed through as searchRoot.
            SearchResult result = ADHelper.SearchForMultiple(
                searchFilter: filter, attributes: s_attributes, searchRoot: domainName, tombstone: false, searchScope: SearchScope.Subtree,
                sizeLimit: 1).FirstOrDefault();
            // No match gives null, which every caller treats as not found.
            if (result != null)
            {
                // Get the first result.
                dn = result.Properties["distinguishedName"][0].ToString();
            }

            return dn;
        }

        /// <summary>
        /// Replaces the filter-special characters backslash, '*', '(', ')' and NUL with a backslash
        /// and two hex digits, so "a*(b)" becomes "a\2a\28b\29". A '*' in the value is therefore
        /// matched literally, not as a wildcard, and all other characters pass through unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty input are returned as they are.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // The capacity is the input length; each special character adds two characters, and
            // the builder grows as needed.
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }

            return escaped.ToString();
        }

        private static readonly ILog s_logger = LogManager.GetLogger("ADObjectDnResolver");

        /// <summary>
        /// This is the only attribute the search requests, and GetDnViaDirectorySearcher reads back
        /// its first value.
        /// </summary>
        private static readonly string[] s_attributes = new string[]
            {
                "distinguishedName"
            };
    }
}
