/*
 * Caches localized strings per user, fetching them in batches from the cloud service and looking
 * them up by key with optional formatting. Each UserLocTable records a user's culture and
 * per-batch expiry times. The strings themselves sit in one static map keyed by culture that every
 * table reads, so users with the same culture share strings. A table is registered under the
 * user's uuid and also under the user's name, and a blank user key maps to a shared everybody
 * entry that also serves as the lookup fallback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server
{
    public static class LocalizationCache
    {
        /// <summary>
        /// When no string is cached, this prefix is returned followed by the tag, so missing
        /// translations stay visible.
        /// </summary>
        public const string NOTFOUND = "_I18N_NOTFOUND_";
        /// <summary>
        /// How long a loaded batch tag counts as fresh. A repeated LoadStrings for the same tag and
        /// user within 18 hours makes no service call.
        /// </summary>
        private static readonly TimeSpan BATCH_TTL = TimeSpan.FromHours(18);
        
        private static ConcurrentDictionary<string, UserLocTable> s_userLocTables = new ConcurrentDictionary<string, UserLocTable>();

        private class UserLocTable
        {
            public string Uuid { get; private set; }
            public string Culture { get; private set; }
            public ConcurrentBag<string> Names { get; private set; }

            public UserLocTable(string userUuid, string userName, string culture)
            {
                Uuid = userUuid;
                Culture = culture;

                Names = new ConcurrentBag<string>();
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    Names.Add(userName);
                }
            }

            private ConcurrentDictionary<string, DateTime> Expires = new ConcurrentDictionary<string, DateTime>();

            /// <summary>
            /// A tag never loaded has no entry, so expire stays DateTime.MinValue and the tag
            /// reports as expired.
            /// </summary>
            public bool IsExpired( string tag)
            {
                var expire = DateTime.MinValue;
                Expires.TryGetValue(tag, out expire);

                return expire < DateTime.UtcNow;
            }

            public string GetString(string key)
            {
                string value = null;
                ConcurrentDictionary<string, string> map = null;
                if (LocData.TryGetValue(Culture, out map))
                {
                    map.TryGetValue(key, out value);
                }

                return value;
            }

            public void AddStrings(string tag, Dictionary<string, string> map)
            {
                // The expiry is set before the strings are merged. Keys already present for the
                // culture are overwritten, and keys absent from the new map are kept.
                Expires[tag] = DateTime.UtcNow + BATCH_TTL;
                var tmap = LocData.GetOrAdd(Culture, k => new ConcurrentDictionary<string, string>());
                foreach (var kvp in map)
                {
                    tmap[kvp.Key] = kvp.Value;
                }
            }

            /// <summary>
            /// Static, so every table shares it: two users with the same culture read and write the
            /// same inner map.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, string>> LocData = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();
        }

        private const string EVERYBODY_UUID = "_UUID_Everybody";
        private static string SanitizeUserUuidOrName(string userUuidOrName)
        {
            // Any blank key, null included, maps to the shared everybody entry.
            return string.IsNullOrWhiteSpace(userUuidOrName) ? EVERYBODY_UUID : userUuidOrName;
        }

        public static string GetString(string userUuidOrName, string i18nTag, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(i18nTag))
            {
                return String.Empty;
            }

            string defaultString = null;

            string userUuid = SanitizeUserUuidOrName(userUuidOrName);

            UserLocTable userTable = null;
            // A user with no table falls back to the everybody table. A blank user already has the
            // everybody key, so no second lookup is made.
            if (!s_userLocTables.TryGetValue(userUuid, out userTable)  && userUuid != EVERYBODY_UUID)
            {
                s_userLocTables.TryGetValue(EVERYBODY_UUID, out userTable);
            }

            if (userTable != null)
            {
                defaultString = userTable.GetString(i18nTag);
            }

            // Format the string with the specified arguments and return it
            try
            {
                // With no args the string is returned as stored, so braces in it need no escaping.
                // A missing string returns the marker; for example, tag Menu.Save gives
                // _I18N_NOTFOUND_Menu.Save.
                return (defaultString != null) ?
                    ((args == null || args.Length == 0) ? defaultString : string.Format(defaultString, args)) :
                    (NOTFOUND + i18nTag);
            }
            catch (FormatException)
            {
                // Fall back on the unformatted string
                return defaultString;
            }
        }

        public static void LoadStrings(string tag, string userUuidOrName, params string[] args)
        {
            LoadStrings(tag, userUuidOrName, args.ToList());
        }

        /// <summary>
        /// Reloads only when the tag is non-blank and the user either has no table or that tag has
        /// expired. A blank tag never triggers a load.
        /// </summary>
        public static void LoadStrings(string tag, string userUuidOrName, IEnumerable<string> keys)
        {
            bool refresh = false;
            if (!string.IsNullOrWhiteSpace(tag))
            {
                UserLocTable userData = null;
                if (s_userLocTables.TryGetValue(SanitizeUserUuidOrName(userUuidOrName), out userData))
                {
                    refresh = userData.IsExpired(tag);
                }
                else
                {
                    refresh = true;
                }
            }

            if (refresh)
            {
                UserLocalizationData data = null;
                ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
                {
                    // The raw user value is sent, not the sanitized key; the cache key comes from
                    // the Uuid in the reply.
                    data = channel.GetLocalizedStringsForUser(userUuidOrName, keys.ToList());
                });

                if (data != null)
                {
                    data.Uuid = SanitizeUserUuidOrName(data.Uuid);
                    // GetOrAdd keeps an existing table, so a later reply does not change that
                    // table's culture.
                    var userData = s_userLocTables.GetOrAdd(data.Uuid, k => new UserLocTable(data.Uuid, data.Name, data.Culture));
                    userData.AddStrings(tag, data.LocData);

                    if (!string.IsNullOrWhiteSpace(data.Name) && data.Name != data.Uuid)
                    {
                        userData.Names.Add(data.Name);
                        // Makes the same table reachable by name. TryAdd leaves in place any table
                        // already stored under that name.
                        s_userLocTables.TryAdd(data.Name, userData);
                    }
                }
            }
        }

        /// <summary>
        /// Removing a user by uuid or by name also removes the table's other keys, found through
        /// its Uuid and Names. The strings in the shared culture map are left in place.
        /// </summary>
        public static void UncacheUser(string userUuidOrName)
        {
            userUuidOrName = SanitizeUserUuidOrName(userUuidOrName);
            UserLocTable uld = null;
            if (s_userLocTables.TryRemove(userUuidOrName, out uld))
            {
                UserLocTable target = null;
                if (uld.Uuid != userUuidOrName)
                {
                    s_userLocTables.TryRemove(uld.Uuid, out target);
                }

                foreach (var name in uld.Names)
                {
                    if (name != userUuidOrName)
                    {
                        s_userLocTables.TryRemove(name, out target);
                    }
                }
            }
        }
    }
}
