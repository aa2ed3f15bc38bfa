/*
 * Keeps a process-wide static map from an Active Directory lookup key to a distinguished name,
 * held in one KeyedObjectCache that all callers share. Get, Set and Remove all turn the key type
 * and key into a prefixed string through MakeCacheKey and GetEntryTypePrefix before they touch the
 * cache. Set with a null DN removes the entry, and Remove is built on that, so a null DN is never
 * stored and a null from Get means there is no entry.
 */
using System;
using System.Collections.Generic;
using log4net;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Wraps the DN so it can be the value of a generic cache entry.
    /// </summary>
    class ADObjectDnCacheEntry
    {
        public string Dn { get; set; }
    }

    /// <summary>
    /// Cache for storing distinguished names of Active Directory objects,
    /// indexed by any of their various attributes.
    /// </summary>
    public static class ADObjectDnCache
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ADObjectDnCache");

        /// <summary>
        /// This field must stay above s_dnCache, because static fields are initialized in text
        /// order; below it, the cache would be built with a size limit of 0.
        /// </summary>
        private static readonly int s_cacheSizeLimit = 
            Settings.GetInt("ADObjectDnCacheSizeLimit", 100000);

        /// <summary>
        /// The cache gets a sweep time of 5 seconds and the configured size limit, while each entry
        /// carries its own TTL, which Set supplies.
        /// </summary>
        private static readonly KeyedObjectCache<string, GenericKeyedObjectCacheEntry<ADObjectDnCacheEntry>> s_dnCache =
            new KeyedObjectCache<string, GenericKeyedObjectCacheEntry<ADObjectDnCacheEntry>>(
                sweepTime: TimeSpan.FromSeconds(5), sizeLimit: s_cacheSizeLimit);

        // 24h time to live
        private static readonly TimeSpan s_cacheEntryTtl = TimeSpan.FromMinutes(
            Settings.GetInt("ADObjectDnCacheTtlInMinutes", 1440));


        /// <summary>
        /// Sets the DN by object guid.
        /// </summary>
        /// <param name="objectGuid">The object guid.</param>
        /// <param name="dn">The DN.</param>
        public static void SetObjectGuidToDnMapEntry(string objectGuid, string dn)
        {
            Set(ADObjectDnCacheEntryKeyType.ObjectGuid, objectGuid, dn);
        }

        internal static string Get(ADObjectDnCacheEntryKeyType keyType, string key)
        {
            string dn = null;
            string cacheKey = MakeCacheKey(keyType, key);
            GenericKeyedObjectCacheEntry<ADObjectDnCacheEntry> cacheEntry;
            // On a miss, dn stays null, which callers read as not cached.
            if (s_dnCache.TryGetValue(cacheKey, out cacheEntry))
            {
                dn = cacheEntry.Value.Dn;
                s_logger.DebugFormat("Got DN cache: keyType={0}, key={1}, dn={2}", keyType, key, dn);
            }
            return dn;
        }

        internal static void Set(ADObjectDnCacheEntryKeyType keyType, string key, string dn)
        {
            string cacheKey = MakeCacheKey(keyType, key);

            if (dn == null)
            {
                s_dnCache.Remove(cacheKey);
                s_logger.DebugFormat("Removed DN cache: keyType={0}, key={1}", keyType, key);
                return;
            }

            ADObjectDnCacheEntry cacheEntryValue = new ADObjectDnCacheEntry { Dn = dn };
            // Each Set builds a new entry, so the TTL starts again from s_cacheEntryTtl every time
            // a DN is stored.
            s_dnCache.Add(
                cacheKey,
                new GenericKeyedObjectCacheEntry<ADObjectDnCacheEntry>(cacheEntryValue, s_cacheEntryTtl),
                true);

            s_logger.DebugFormat("Set DN cache: keyType={0}, key={1}, dn={2}", keyType, key, dn);
        }

        internal static void Remove(ADObjectDnCacheEntryKeyType keyType, string key)
        {
            Set(keyType, key, null);
        }

        private static string MakeCacheKey(ADObjectDnCacheEntryKeyType keyType, string key)
        {
            // For example, an ObjectGuid key "abc" becomes "ADObjectDnCache_g_abc".
            return string.Format("ADObjectDnCache_{0}_{1}", GetEntryTypePrefix(keyType), key);
        }

        private static string GetEntryTypePrefix(ADObjectDnCacheEntryKeyType keyType)
        {
            // Distinct prefixes keep the same key text apart across key types, so "x" becomes
            // "_s_x" as a SID and "_sam_x" as a sAMAccountName. An unknown enum value throws
            // ArgumentException out of Get, Set or Remove.
            switch (keyType)
            {
                case ADObjectDnCacheEntryKeyType.ObjectGuid:
                    return "g";
                case ADObjectDnCacheEntryKeyType.ObjectSid:
                    return "s";
                case ADObjectDnCacheEntryKeyType.Upn:
                    return "u";
                case ADObjectDnCacheEntryKeyType.sAMAccountName:
                    return "sam";
                default:
                    throw new ArgumentException("Unknown ADObjectDnCacheEntryKeyType " + keyType);
            }
        }
    }
}
