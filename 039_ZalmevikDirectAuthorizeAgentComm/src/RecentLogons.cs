/*
 * Keeps a persisted list of the security identifiers that logged on most recently. Each SID's last
 * logon time (UTC) is held both in an in-memory dictionary and in a BTree file keyed by the SID
 * string. The constructor loads the file into memory. Add stamps the current time, writes it to
 * the file and commits, then uses Delete to trim the oldest entries beyond the Winlogon
 * CachedLogonsCount registry limit. When a file operation throws, HandleCorruption moves the file
 * aside and rebuilds it from the dictionary, so memory is the source of truth after a failure.
 */
namespace Zalmevik.DirectAuthorize.Agent.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using Zalmevik.Garratia;
    using Microsoft.Win32;
    using DirectAuthorize.Common;

    public class RecentLogons : IDisposable
    {
        private const string WinLogonKey = @"Windows NT\CurrentVersion\Winlogon";
        private const string CachedLogonsCountValue = "CachedLogonsCount";
        private const string DefaultLogonsCount = "10";
        /// <summary>
        /// Last logon time per SID, mirrored from the BTree file; the value type is nullable, so an
        /// entry may carry no time.
        /// </summary>
        private readonly Dictionary<SecurityIdentifier, DateTime?> m_recentLogons;
        private BTree m_recentLogonsBtree;
        private string m_recentLogonsPath;
        private bool m_disposed;

        public RecentLogons(string recentLogonsPath, FileMode fileMode)
        {
            if (string.IsNullOrEmpty(recentLogonsPath))
                throw new ArgumentException("Path to recent logons file may not be null or empty", nameof(recentLogonsPath));

            m_recentLogonsPath = recentLogonsPath;
            m_recentLogons = new Dictionary<SecurityIdentifier, DateTime?>();
            try
            {
                // If opening or reading fails partway through, the entries read so far stay in the
                // dictionary, and HandleCorruption writes only those into a fresh file.
                m_recentLogonsBtree = new BTree(recentLogonsPath, fileMode, AgentSettings.CacheKeyPrefixLength);
                foreach (var key in m_recentLogonsBtree.Keys)
                {
                    var sid = new SecurityIdentifier(key);
                    var dateTimeUtc = m_recentLogonsBtree[key].Deserialize(simpleBinaryReader => simpleBinaryReader.ReadDateTime());
                    m_recentLogons[sid] = dateTimeUtc;
                }
            }
            catch (Exception ex)
            {
                HandleCorruption(ex);
            }
        }

        /// <summary>
        /// Falls back to 10 when the registry value does not parse, and clamps parsed values to
        /// 0..50, so 80 gives 50 and -3 gives 0.
        /// </summary>
        private int CachedLogonsCount
        {
            get
            {
                if (!int.TryParse(RegistryReader.GetMachineString(@"Microsoft", WinLogonKey, CachedLogonsCountValue, true, DefaultLogonsCount), out var count))
                {
                    count = int.Parse(DefaultLogonsCount);
                }
                else
                {
                    if (count < 0) count = 0;
                    if (count > 50) count = 50;
                }

                return count;
            }
        }

        public void Add(SecurityIdentifier sid)
        {
            if (sid == null)
                throw new ArgumentNullException(nameof(sid));

            ThrowIfDisposed();

            var sidKey = sid.ToString();
            var dateTimeUtc = DateTime.UtcNow;
            
            // Memory is updated before the file write, so if the write fails the rebuild in
            // HandleCorruption still includes this logon.
            m_recentLogons[sid] = dateTimeUtc;
            var dateTimeBytes = new Action<SimpleBinaryWriter>(simpleBinaryWriter => simpleBinaryWriter.Write((DateTime?)dateTimeUtc)).Serialize();

            try
            {
                m_recentLogonsBtree[sidKey] = dateTimeBytes;
                m_recentLogonsBtree.Commit();
            }
            catch (Exception ex)
            {
                HandleCorruption(ex);
            }

            var cachedUserCount = CachedLogonsCount;
            // With a limit of 10 and 12 entries, sorting newest first and skipping the first 10
            // leaves the 2 oldest SIDs to delete. Null times sort after every real time in
            // descending order, so they are removed first.
            if (m_recentLogons.Count > cachedUserCount)
            {
                var index = 0;
                var list = new List<SecurityIdentifier>();
                foreach (var uidDatePair in m_recentLogons.OrderByDescending(keyValuePair => keyValuePair.Value))
                {
                    if (++index > cachedUserCount)
                        list.Add(uidDatePair.Key);
                }
                Delete(list);
            }
        }

        /// <summary>
        /// Each SID is removed from memory before the file and committed on its own. If a file step
        /// throws, the file is rebuilt from memory, which no longer holds that SID, and the loop
        /// stops, so later SIDs are left in place.
        /// </summary>
        public void Delete(IEnumerable<SecurityIdentifier> sids)
        {
            foreach (var sid in sids)
            {
                m_recentLogons.Remove(sid);
                try
                {
                    m_recentLogonsBtree.Remove(sid.ToString());
                    m_recentLogonsBtree.Commit();
                }
                catch (Exception ex)
                {
                    HandleCorruption(ex);
                    break;
                }
            }
        }

        public IEnumerable<SecurityIdentifier> Sids
        {
            get
            {
                ThrowIfDisposed();
                // Returns the dictionary's live key collection, so later Add or Delete calls
                // change what a caller sees, and enumerating it during such a call throws.
                return m_recentLogons.Keys;
            }
        }

        public List<RecentLogonInfo> GetRecentLogons()
        {
            ThrowIfDisposed();
            return m_recentLogons.Select(recentLogon => new RecentLogonInfo {Sid = (SerializableSid)recentLogon.Key, LastLogon = recentLogon.Value}).ToList();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// On the finalizer path only the flag is set, because the BTree is a managed object that
        /// may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_recentLogonsBtree != null)
                    {
                        try
                        {
                            m_recentLogonsBtree.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose("Problem disposing recent logons file: {0}", ex);
                        }

                        m_recentLogonsBtree = null;
                    }
                }

                m_disposed = true;
            }
        }

        ~RecentLogons()
        {
            Dispose(false);
        }

        private void ThrowIfDisposed()
        {
            if (m_disposed)
                throw new ObjectDisposedException(nameof(RecentLogons));
        }

        /// <summary>
        /// Logs its own failures instead of throwing, so callers carry on with the in-memory state
        /// even if the rebuild does not complete.
        /// </summary>
        private void HandleCorruption(Exception ex)
        {
            try
            {
                Log.Warning("Detected corrupted recent logons cache. Error: {0}", ex);
                if (m_recentLogonsBtree != null)
                    m_recentLogonsBtree.Dispose();

                // The old file is moved into the corrupt-cache directory before a new empty file
                // is created at the same path.
                BTree.Move(m_recentLogonsPath, AgentSettings.CorruptCacheDirectory);
                m_recentLogonsBtree = new BTree(m_recentLogonsPath, FileMode.Create, AgentSettings.CacheKeyPrefixLength);
                Log.Information("Rebuild recent logons cache using data in memory");
                foreach (var recentLogon in GetRecentLogons())
                {
                    var dateTimeBytes = new Action<SimpleBinaryWriter>(simpleBinaryWriter => simpleBinaryWriter.Write(recentLogon.LastLogon)).Serialize();
                    m_recentLogonsBtree[recentLogon.Sid.ToString()] = dateTimeBytes;
                }

                m_recentLogonsBtree.Commit();
            }
            catch (Exception ex2)
            {
                Log.Warning("Problem handling corrupted recent logons file: {0}", ex2);
            }
        }
    }
}
