/*
 * Remembers, per user name or SID, which passwords recently failed and with what error code, so a
 * repeat attempt can be answered without retrying it. BadPasswordCache keeps one
 * BadPasswordCacheEntry per user in its base keyed cache, and each entry maps password to error
 * code.
 */
using System;
using System.Collections.Concurrent;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class BadPasswordCacheEntry : IKeyedObjectCacheEntry
    {
        private readonly ConcurrentDictionary<string, int> m_badPasswords = new ConcurrentDictionary<string, int>();

        public bool Contains(string password, out int cachedErrorCode)
        {
            return m_badPasswords.TryGetValue(password, out cachedErrorCode);
        }

        public void AddPassword(string password, int errorCode)
        {
            m_badPasswords[password] = errorCode;
            Timestamp = DateTime.Now;
        }

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Fixed at five minutes, while Timestamp is refreshed on every AddPassword, so it marks
        /// the latest bad password rather than the first.
        /// </summary>
        public TimeSpan TimeToLive
        {
            get { return TimeSpan.FromMinutes(5); }
        }

        public void Invalidate()
        {
            m_badPasswords.Clear();
        }
    }


    public class BadPasswordCache : KeyedObjectCache<string, BadPasswordCacheEntry>
    {
        public void Add(string userNameOrSid, string password, int errorCode)
        {
            // Holding the lock across the check and the add keeps two callers of this method from
            // each creating an entry for the same user.
            lock (m_cache)
            {
                if (!Contains(userNameOrSid))
                {
                    Add(userNameOrSid, new BadPasswordCacheEntry(), false);
                }

                Get(userNameOrSid).AddPassword(password, errorCode);
            }
        }

        public bool IsPasswordBad(string userNameOrSid, string password, out int cachedErrorCode)
        {
            lock (m_cache)
            {
                if (Contains(userNameOrSid) && Get(userNameOrSid).Contains(password, out cachedErrorCode))
                {
                    return true;
                }

                // Example: after Add(u, "p", 5), IsPasswordBad(u, "p", out c) gives true with c =
                // 5, while an unknown user or password gives false with c = 0.
                cachedErrorCode = 0;
                return false;
            }
        }
    }
}
