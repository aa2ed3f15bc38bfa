using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Zalmevik.Cloud.Core.DsService
{
    class TempPersistedQueue<TValue> : IDisposable
    {
        /// <summary>
        /// Create a TempPersistedQueue and create/open the persisted storage as noted..
        /// </summary>
        /// <param name="filePath">the persisted file path, if file is not existed, it will be created.</param>
        /// <param name="tempPersistedDictionaryCacheSizeMaxInMB">the size in MB which will be allocated for the memory cache.</param>
        public TempPersistedQueue(string filePath, int tempPersistedDictionaryCacheSizeMaxInMB)
        {
            m_tempPersistedStorage = new TempPersistedDictionary<Int32, TValue>(filePath, tempPersistedDictionaryCacheSizeMaxInMB);
            // Keys are expected to run 0..Count-1, so the next enqueue continues after the
            // reopened items; with 3 stored items this sets -1+3 = 2 and the next key is 3. An
            // empty store gives -1.
            m_seqNumber = m_tempPersistedStorage.Count - 1;
        }

        /// <summary>
        /// Dispose the TempPersistedQueue and associted resources, like the storage file and related in-memory cache.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_tempPersistedStorage != null)
                {
                    m_tempPersistedStorage.Dispose();
                    // Set to null so a repeated Dispose does not dispose the storage twice.
                    m_tempPersistedStorage = null;
                }
                // Reset to -1 so the next key would be 0.
                m_seqNumber = -1;
            }
        }

        /// <summary>
        /// Clear the temp persisted queue, will close the persisted file and purge it.
        /// </summary>
        public void Clear()
        {
            m_tempPersistedStorage.Clear();
            // Reset together with the storage so new items start again at key 0 rather than
            // leaving a gap.
            m_seqNumber = -1;
        }

        public void Enqueue(TValue value)
        {
            // Interlocked.Increment gives each concurrent caller a distinct key; the first key
            // after construction on an empty store or after Clear is 0.
            m_tempPersistedStorage[System.Threading.Interlocked.Increment(ref m_seqNumber)] = value;
        }

        public TValue Dequeue()
        {
            throw new NotImplementedException("Dequeue is not yet implemented.");
        }
        /// <summary>
        /// Index Item
        /// the queued item can only be retrieved base on it's number, storage order and seq no should keep in sync.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TValue this[int key]
        {
            // Reads by sequence number only; nothing is removed.
            get { return m_tempPersistedStorage[key]; }
        }

        /// <summary>
        /// get all the Keys in the temp presistent queue
        /// </summary>
        public ICollection<int> Keys
        {
            get { return this.m_tempPersistedStorage.Keys; }
        }
        /// <summary>
        /// Presistent storage
        /// </summary>
        private TempPersistedDictionary<int, TValue> m_tempPersistedStorage;

        /// <summary>
        /// sequential number
        /// </summary>
        private int m_seqNumber;
    }
}
