using System;
using System.IO;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// A cache dictionary that also keeps its values and errors in a SerializedBTree (the key and
    /// data files dzdump /d reads), written as each entry changes. The entries a previous run left
    /// in the files are taken in at construction; a file that cannot be read is moved to the
    /// corrupt cache directory and started anew.
    /// </summary>
    public class SerializedCacheDictionary<TValue> : CacheDictionary<string, TValue> where TValue : Serializable, new()
    {
        // Guards the files against a change arriving while they are closed
        private readonly object m_treeMutex = new object();
        private SerializedBTree<TValue> m_tree;

        public SerializedCacheDictionary(string baseFilePath)
        {
            SerializedBTree<TValue> tree = null;
            try
            {
                // Taken in while m_tree is unset, so loading writes nothing back.
                tree = new SerializedBTree<TValue>(new BTree(baseFilePath, FileMode.OpenOrCreate, AgentSettings.CacheKeyPrefixLength));
                foreach (string key in tree.Keys)
                {
                    TValue value;
                    Error error;
                    tree.TryGetValue(key, out value, out error);
                    if (error != null)
                        AddException(key, error);
                    else
                        SetValueIfUnlocked(key, value);
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Detected corrupted cache {0}. Error: {1}", baseFilePath, ex);
                if (tree != null)
                    tree.Dispose();
                Clear();
                Directory.CreateDirectory(AgentSettings.CorruptCacheDirectory);
                BTree.Move(baseFilePath, AgentSettings.CorruptCacheDirectory);
                tree = new SerializedBTree<TValue>(new BTree(baseFilePath, FileMode.Create, AgentSettings.CacheKeyPrefixLength));
            }
            m_tree = tree;
        }

        protected override void SetKey(string key, TValue value, Error error)
        {
            lock (m_treeMutex)
            {
                if (m_tree == null)
                    return;
                if (error != null)
                    m_tree.AddException(key, error);
                else
                    m_tree[key] = value;
                m_tree.Commit();
            }
        }

        protected override void RemoveKey(string key)
        {
            base.RemoveKey(key);
            lock (m_treeMutex)
            {
                if (m_tree != null && m_tree.Remove(key))
                    m_tree.Commit();
            }
        }

        /// <summary>
        /// The files are closed first, so they keep the entries the memory then drops.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (m_treeMutex)
            {
                if (disposing && m_tree != null)
                {
                    m_tree.Dispose();
                    m_tree = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
