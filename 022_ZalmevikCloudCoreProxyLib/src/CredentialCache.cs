/*
 * Process-wide cache of Windows logon tokens keyed by "username:domain". Entries expire after
 * Settings.CredCacheTTL minutes and are swept every Settings.CredCacheSweep seconds. A token can
 * be added directly or obtained by logging on with a password, and GetTokenHandle hands back the
 * cached token or null. CacheEntry owns its token and releases it when disposed.
 */
using System;
using System.Collections.Concurrent;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.WindowsApi;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static class CredentialCache
    {
        private static KeyedObjectCache<string, GenericKeyedObjectCacheEntry<CacheEntry>> m_cache = new KeyedObjectCache<string, GenericKeyedObjectCacheEntry<CacheEntry>>(TimeSpan.FromSeconds(Settings.CredCacheSweep));

        public static void Add(string username, string domain, SafeTokenHandle token)
        {
            AddCacheEntry(new CacheEntry(username, domain, token));
        }

        public static void Add(string username, string domain, string password)
        {
            AddCacheEntry(new CacheEntry(username, domain, password));
        }

        private static void AddCacheEntry(CacheEntry entry)
        {
            // The key is built the same way in GetTokenHandle, so both must agree; for example,
            // username "svc" in domain "LAB" maps to "svc:LAB".
            m_cache.Add(string.Format("{0}:{1}", entry.Username, entry.Domain), new GenericKeyedObjectCacheEntry<CacheEntry>(entry, TimeSpan.FromMinutes(Settings.CredCacheTTL)), true);
        }

        public static SafeTokenHandle GetTokenHandle(string username, string domain)
        {
            lock (m_cache)
            {
                GenericKeyedObjectCacheEntry<CacheEntry> result = null;
                //Don't throw if username/domain isn't in the cache
                if (m_cache.TryGetValue(string.Format("{0}:{1}", username, domain), out result))
                {
                    // The returned handle is the same object the entry holds, so disposing it
                    // affects the cached entry too.
                    return result.Value.Token;
                }

                return null;
            }
        }

        internal class CacheEntry : IDisposable
        {
            /// <summary>
            /// Dispose flag
            /// </summary>
            private bool m_disposed;

            public SafeTokenHandle Token { get; set; }
            public string Username { get; private set; }
            public string Domain { get; private set; }

            #region Constructor/Destructor
            /// <summary>
            /// The password is not stored. It is used once to log on with the network-cleartext
            /// logon type and the WinNT50 provider, and the resulting token goes through the token
            /// constructor.
            /// </summary>
            public CacheEntry(string username, string domain, string password) : this(username, domain, LogonUser(SafeNativeMethods.LogonType.NetworkCleartext, SafeNativeMethods.LogonProvider.WinNT50, username, domain, password))
            {
            }

            public CacheEntry(string username, string domain, SafeTokenHandle token)
            {
                this.Username = username;
                this.Domain = domain;
                this.Token = token;
            }
            #endregion

            #region IDisposable implementation
            protected virtual void Dispose(bool disposing)
            {
                if (!m_disposed)
                {
                    // Only an explicit Dispose releases the token; the finalizer path passes false
                    // and leaves the SafeTokenHandle to its own finalization. Token is set to null
                    // so a later read sees null instead of a closed handle.
                    if (disposing && Token != null)
                    {
                        // Free unmanaged resources here.
                        Token.Dispose();
                        Token = null;
                    }

                    m_disposed = true;
                }
            }

            /// <summary>
            /// Destructor
            /// </summary>
            ~CacheEntry()
            {
                Dispose(false);
            }

            /// <summary>
            /// Dispose interface
            /// </summary>
            public void Dispose()
            {
                GC.SuppressFinalize(this);
                Dispose(true);
            }
            #endregion
        }
    }
}
