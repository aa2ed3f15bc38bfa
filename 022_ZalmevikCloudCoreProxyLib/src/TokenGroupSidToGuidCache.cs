using Zalmevik.Dravonex.Core;
using log4net;
using System;
using Zalmevik.Cloud.Core.Interfaces;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Security.Principal;
using Zalmevik.Dravonex.Data;
using System.Linq;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Process-wide cache from a SID found in a user's tokenGroups to the group's objectGuid, used
    /// to avoid an LDAP lookup.
    /// </summary>
    internal static class TokenGroupSidToGuidCache
    {
        private static readonly ILog s_logger = LogManager.GetLogger("TokenGroupSidToGuidCache");

        /// <summary>
        /// Cache for mapping SIDs from tokenGroups attribute of a user to ObjectGuid attribute.
        /// This is done in the background after an authentication is complete.
        /// </summary>
        private static readonly KeyedObjectCache<SecurityIdentifier, GenericKeyedObjectCacheEntry<Guid>> s_tokenGroupsSidToGuidCache = new KeyedObjectCache<SecurityIdentifier, GenericKeyedObjectCacheEntry<Guid>>(TimeSpan.FromMinutes(5), int.MaxValue, false);

        /// <summary>
        /// Returns the guid for the sid if in cache else null
        /// </summary>
        internal static Guid? GetObjectGuidFromSid(SecurityIdentifier sid)
        {

            // With the cache turned off, every lookup misses and callers fall back to their own
            // query.
            if (!Settings.UseTokenGroupsCache)
            {
                return null;
            }
            
            GenericKeyedObjectCacheEntry<Guid> entry;
            if (!TokenGroupSidToGuidCache.s_tokenGroupsSidToGuidCache.TryGetValue(sid, out entry))
            {
                return null;
            }

            // Guid.Empty marks a SID that could not be resolved; it counts as a hit only when
            // negative caching is on, otherwise the caller treats it as a miss.
            if (entry.Value == Guid.Empty)
            {
                return Settings.UseTokenGroupsCacheForNotFoundSids ? entry.Value : null;
            }
            return entry.Value;
        }

        /// <summary>
        /// Sets the guid value for a sid. Guid empty means the sid is not resolved and
        /// so we can add this so as to avoid LDAP call during Enrich attributes call.
        /// This allows us to perform the LDAP query in the background in a non-blocking manner
        /// </summary>
        internal static void SetObjectGuidForSid(SecurityIdentifier sid, Guid guid)
        {
            // With the cache turned off, writes are ignored too, so the get path never sees stale
            // entries.
            if (!Settings.UseTokenGroupsCache)
            {
                return;
            }
            
            GenericKeyedObjectCacheEntry<Guid> newEntry = null;
            // Unresolved SIDs get their own, separately configured TTL and are stored only when
            // negative caching is enabled.
            if (guid == Guid.Empty)
            {
                //not resolved. add to cache if the flag is set
                if (Settings.UseTokenGroupsCacheForNotFoundSids)
                {
                    s_logger.DebugFormat("Adding non resolvable sid {0} to cache", sid.Value);
                    newEntry = new GenericKeyedObjectCacheEntry<Guid>(guid, Settings.TokenGroupsNotFoundSidsTtl);
                }
            }
            else
            {
                //found a resolved sid. add with long expiry
                s_logger.DebugFormat("Adding resolved sid {0} to cache with guid {1}", sid.Value, guid);
                newEntry = new GenericKeyedObjectCacheEntry<Guid>(guid, Settings.TokenGroupsResolvedSidsTtl);
            }
            if (newEntry != null)
            {
                // The third argument is true in every call here, so a repeated SID takes the
                // newest entry and its TTL.
                s_tokenGroupsSidToGuidCache.Add(sid, newEntry, true);
            }
        }
    }
}
