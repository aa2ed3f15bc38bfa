// Stand-in for BplusDotNet's xBplusTreeBytes (the on-disk string -> byte[] B+tree of the BplusDotNet
// library): keys in a key file, values in a data file, changes kept until Commit and dropped by Abort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BplusDotNet
{
    public class xBplusTreeBytes
    {
        private const int Magic = 0x42505431; // "BPT1"

        private readonly Stream m_keyStream;
        private readonly Stream m_dataStream;
        private int m_keyPrefixLength;

        // committed index: key -> (offset, length) in the data file, ordered by key
        private SortedDictionary<string, KeyValuePair<long, int>> m_index = new SortedDictionary<string, KeyValuePair<long, int>>(StringComparer.Ordinal);
        // uncommitted changes: a null value is a removal
        private readonly SortedDictionary<string, byte[]> m_pending = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);

        private xBplusTreeBytes(Stream keyStream, Stream dataStream)
        {
            m_keyStream = keyStream;
            m_dataStream = dataStream;
        }

        /// <summary>
        /// Creates a new, empty tree in the two files (replacing them)
        /// </summary>
        public static xBplusTreeBytes Initialize(string treefileName, string blockfileName, int keyPrefixLength)
        {
            var keyStream = new FileStream(treefileName, FileMode.Create, FileAccess.ReadWrite);
            var dataStream = new FileStream(blockfileName, FileMode.Create, FileAccess.ReadWrite);
            var tree = new xBplusTreeBytes(keyStream, dataStream) { m_keyPrefixLength = keyPrefixLength };
            tree.WriteIndex();
            return tree;
        }

        /// <summary>
        /// Opens a tree written before, at its last commit
        /// </summary>
        public static xBplusTreeBytes ReOpen(Stream treefile, Stream blockfile)
        {
            var tree = new xBplusTreeBytes(treefile, blockfile);
            tree.ReadIndex();
            return tree;
        }

        public byte[] this[string key]
        {
            get
            {
                byte[] value;
                if (m_pending.TryGetValue(key, out value))
                {
                    if (value == null)
                        throw new KeyNotFoundException(key);
                    return value;
                }
                KeyValuePair<long, int> location;
                if (!m_index.TryGetValue(key, out location))
                    throw new KeyNotFoundException(key);
                return ReadData(location);
            }
            set
            {
                if (key == null)
                    throw new ArgumentNullException("key");
                m_pending[key] = value ?? new byte[0];
            }
        }

        public bool ContainsKey(string key)
        {
            byte[] value;
            if (m_pending.TryGetValue(key, out value))
                return value != null;
            return m_index.ContainsKey(key);
        }

        public void RemoveKey(string key)
        {
            if (!ContainsKey(key))
                throw new KeyNotFoundException(key);
            m_pending[key] = null;
        }

        /// <summary>
        /// Smallest key, or null when the tree is empty
        /// </summary>
        public string FirstKey()
        {
            return NextKey(null);
        }

        /// <summary>
        /// Smallest key after afterThis (ordinal order), or null at the end
        /// </summary>
        public string NextKey(string afterThis)
        {
            string next = null;
            foreach (var key in m_index.Keys)
            {
                if (afterThis != null && string.CompareOrdinal(key, afterThis) <= 0)
                    continue;
                if (m_pending.ContainsKey(key) && m_pending[key] == null)
                    continue;
                next = key;
                break;
            }
            foreach (var pair in m_pending)
            {
                if (pair.Value == null || (afterThis != null && string.CompareOrdinal(pair.Key, afterThis) <= 0))
                    continue;
                if (next == null || string.CompareOrdinal(pair.Key, next) < 0)
                    next = pair.Key;
                break;
            }
            return next;
        }

        /// <summary>
        /// Writes the pending changes to the files
        /// </summary>
        public void Commit()
        {
            foreach (var pair in m_pending)
            {
                if (pair.Value == null)
                {
                    m_index.Remove(pair.Key);
                    continue;
                }
                long offset = m_dataStream.Seek(0, SeekOrigin.End);
                m_dataStream.Write(pair.Value, 0, pair.Value.Length);
                m_index[pair.Key] = new KeyValuePair<long, int>(offset, pair.Value.Length);
            }
            m_dataStream.Flush();
            m_pending.Clear();
            WriteIndex();
        }

        /// <summary>
        /// Drops the changes made since the last commit
        /// </summary>
        public void Abort()
        {
            m_pending.Clear();
        }

        /// <summary>
        /// Closes the files; changes not committed are lost
        /// </summary>
        public void Shutdown()
        {
            m_pending.Clear();
            m_keyStream.Dispose();
            m_dataStream.Dispose();
        }

        private byte[] ReadData(KeyValuePair<long, int> location)
        {
            var buffer = new byte[location.Value];
            m_dataStream.Seek(location.Key, SeekOrigin.Begin);
            int read = 0;
            while (read < buffer.Length)
            {
                int n = m_dataStream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                    throw new InvalidDataException("Data file is shorter than its index says");
                read += n;
            }
            return buffer;
        }

        private void WriteIndex()
        {
            var memory = new MemoryStream();
            var writer = new BinaryWriter(memory, Encoding.UTF8);
            writer.Write(Magic);
            writer.Write(m_keyPrefixLength);
            writer.Write(m_index.Count);
            foreach (var pair in m_index)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.Key);
                writer.Write(pair.Value.Value);
            }
            writer.Flush();
            m_keyStream.Seek(0, SeekOrigin.Begin);
            m_keyStream.SetLength(0);
            memory.WriteTo(m_keyStream);
            m_keyStream.Flush();
        }

        private void ReadIndex()
        {
            m_keyStream.Seek(0, SeekOrigin.Begin);
            var reader = new BinaryReader(m_keyStream, Encoding.UTF8);
            if (reader.ReadInt32() != Magic)
                throw new InvalidDataException("Not a B+tree key file");
            m_keyPrefixLength = reader.ReadInt32();
            int count = reader.ReadInt32();
            var index = new SortedDictionary<string, KeyValuePair<long, int>>(StringComparer.Ordinal);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                long offset = reader.ReadInt64();
                int length = reader.ReadInt32();
                if (offset < 0 || length < 0 || offset + length > m_dataStream.Length)
                    throw new InvalidDataException("Corrupt B+tree key file");
                index[key] = new KeyValuePair<long, int>(offset, length);
            }
            m_index = index;
        }
    }
}
