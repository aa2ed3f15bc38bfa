// Stand-in for ManagedEsent (Microsoft.Isam.Esent.Collections / Esent.Interop / Microsoft.Database.Isam),
// which no registry serves: PersistentDictionary, a dictionary kept on disk in a folder. Instead of
// an ESENT database the folder holds one data file, rewritten (through a temporary file) on every
// change, so the content survives a restart as the real one does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Microsoft.Database.Isam.Config;

namespace Microsoft.Database.Isam.Config
{
    /// <summary>
    /// Database settings; CacheSizeMax is the cache size in pages.
    /// </summary>
    public class DatabaseConfig
    {
        public int CacheSizeMax { get; set; }
    }
}

namespace Microsoft.Isam.Esent.Interop
{
    /// <summary>
    /// A failure of the store.
    /// </summary>
    [Serializable]
    public class EsentErrorException : Exception
    {
        public EsentErrorException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace Microsoft.Isam.Esent.Collections.Generic
{
    public sealed class PersistentDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable where TKey : IComparable<TKey>
    {
        [DataContract]
        private class Entry
        {
            [DataMember] public TKey Key;
            [DataMember] public TValue Value;
        }

        private const string DataFileName = "PersistentDictionary.data";

        private readonly object m_lock = new object();
        private readonly SortedDictionary<TKey, TValue> m_items = new SortedDictionary<TKey, TValue>();
        private readonly string m_dataFile;
        private readonly DataContractJsonSerializer m_serializer = new DataContractJsonSerializer(typeof(List<Entry>));

        public PersistentDictionary(string directory) : this(directory, null)
        {
        }

        public PersistentDictionary(string directory, DatabaseConfig config)
        {
            DatabasePath = directory;
            Directory.CreateDirectory(directory);
            m_dataFile = Path.Combine(directory, DataFileName);
            try
            {
                if (File.Exists(m_dataFile))
                {
                    using (var stream = File.OpenRead(m_dataFile))
                    {
                        foreach (var entry in (List<Entry>)m_serializer.ReadObject(stream))
                            m_items[entry.Key] = entry.Value;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Microsoft.Isam.Esent.Interop.EsentErrorException("Unable to open the store at " + directory, e);
            }
        }

        public string DatabasePath { get; private set; }

        private void Save()
        {
            var temp = m_dataFile + ".tmp";
            using (var stream = File.Create(temp))
            {
                m_serializer.WriteObject(stream, m_items.Select(i => new Entry { Key = i.Key, Value = i.Value }).ToList());
            }
            if (File.Exists(m_dataFile))
                File.Delete(m_dataFile);
            File.Move(temp, m_dataFile);
        }

        public TValue this[TKey key]
        {
            get { lock (m_lock) return m_items[key]; }
            set { lock (m_lock) { m_items[key] = value; Save(); } }
        }

        public ICollection<TKey> Keys { get { lock (m_lock) return m_items.Keys.ToList(); } }

        public ICollection<TValue> Values { get { lock (m_lock) return m_items.Values.ToList(); } }

        public int Count { get { lock (m_lock) return m_items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(TKey key, TValue value)
        {
            lock (m_lock) { m_items.Add(key, value); Save(); }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            lock (m_lock) { m_items.Clear(); Save(); }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            lock (m_lock) return ((ICollection<KeyValuePair<TKey, TValue>>)m_items).Contains(item);
        }

        public bool ContainsKey(TKey key)
        {
            lock (m_lock) return m_items.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (m_lock) ((ICollection<KeyValuePair<TKey, TValue>>)m_items).CopyTo(array, arrayIndex);
        }

        public bool Remove(TKey key)
        {
            lock (m_lock)
            {
                bool removed = m_items.Remove(key);
                if (removed)
                    Save();
                return removed;
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            lock (m_lock)
            {
                bool removed = ((ICollection<KeyValuePair<TKey, TValue>>)m_items).Remove(item);
                if (removed)
                    Save();
                return removed;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (m_lock) return m_items.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (m_lock) return m_items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
