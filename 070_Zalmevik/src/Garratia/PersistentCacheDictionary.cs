using System;
using System.Collections.Generic;
using System.IO;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A string-keyed dictionary kept in a file: every change rewrites the file, so the cache
    /// survives a restart. The file is the whole set of entries: a version, the count, then key and
    /// value of each.
    /// </summary>
    public class PersistentCacheDictionary<TValue> : IDisposable where TValue : Serializable, new()
    {
        private const short Version = 1;

        private readonly string m_path;
        private readonly Dictionary<string, TValue> m_entries = new Dictionary<string, TValue>(StringComparer.OrdinalIgnoreCase);
        private bool m_disposed;

        private PersistentCacheDictionary(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// Opens the cache file; with FileMode.OpenOrCreate a missing file gives an empty cache.
        /// A file that cannot be read throws (the caller moves it aside and creates a new one).
        /// </summary>
        public static PersistentCacheDictionary<TValue> Load(string path, FileMode mode)
        {
            var cache = new PersistentCacheDictionary<TValue>(path);
            if (!File.Exists(path))
            {
                if (mode == FileMode.Open || mode == FileMode.Truncate)
                    throw new FileNotFoundException("Cache file not found", path);
                cache.Save();
                return cache;
            }
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var reader = new SimpleBinaryReader(stream);
                short version = reader.ReadInt16();
                if (version > Version)
                    throw new IncompatibleVersionException(cache, Version, version);
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    cache.m_entries[key] = reader.Read<TValue>();
                }
            }
            return cache;
        }

        /// <summary>
        /// A new, empty cache file (replacing any)
        /// </summary>
        public static PersistentCacheDictionary<TValue> Create(string path)
        {
            var cache = new PersistentCacheDictionary<TValue>(path);
            cache.Save();
            return cache;
        }

        /// <summary>
        /// Moves a (corrupt) cache file into the directory, under a time-stamped name
        /// </summary>
        public static void Move(string path, string directory)
        {
            if (!File.Exists(path))
                return;
            Directory.CreateDirectory(directory);
            string target = Path.Combine(directory, SafeFormat.Format("{0}.{1:yyyyMMddHHmmss}", Path.GetFileName(path), DateTime.Now));
            File.Move(path, target);
        }

        public ICollection<string> Keys
        {
            get { return new List<string>(m_entries.Keys); }
        }

        public bool TryGetValue(string key, out TValue value)
        {
            return m_entries.TryGetValue(key, out value);
        }

        public void Add(string key, TValue value)
        {
            m_entries.Add(key, value);
            Save();
        }

        public bool Remove(string key)
        {
            if (!m_entries.Remove(key))
                return false;
            Save();
            return true;
        }

        /// <summary>
        /// Sets the value; the file is written unless another process holds it open, in which case
        /// the change stays in memory only. True when it was written.
        /// </summary>
        public bool SetValueIfUnlocked(string key, TValue value)
        {
            m_entries[key] = value;
            try
            {
                Save();
                return true;
            }
            catch (IOException e)
            {
                Log.Verbose("Cache file {0} is locked, not written: {1}", m_path, e.Message);
                return false;
            }
        }

        private void Save()
        {
            if (m_disposed)
                throw new ObjectDisposedException(m_path);
            using (var stream = new FileStream(m_path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var writer = new SimpleBinaryWriter(stream);
                writer.Write(Version);
                writer.Write(m_entries.Count);
                foreach (var pair in m_entries)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
                writer.Flush();
            }
        }

        public void Dispose()
        {
            m_disposed = true;
        }
    }
}
