using log4net;
using Microsoft.Isam.Esent.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Stores Dictionary content to files using PersistentDictionary which is a part of EseCollection.
    /// https://github.com/DevExpress/ESECollections
    /// </summary>
    /// 
    /// 1: Why we need "<see cref="IComparable{TKey}"/> constraint?
    /// Because TKey in <see cref="PersistentDictionary{TKey, TValue}"/> has the constraint and it requires to define TKey with IComparable constraint as well.
    /// 
    /// 2: Why TKey has IComapreble but value doesn't have any constraint?
    /// Because TKey is used as file name and ESE esently that PersistentDictionary uses requires certain definition of keys so that it can set the file index.
    /// On the other hand, we don't have such requirement against Value so that Value can have arbitrary Type. We just convert Value into json string and save it.
    internal class TempPersistedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable where TKey : IComparable<TKey>
    {
        private string m_filePath = null;

        // This is to store json.net serialized object as string globally shared
        private PersistentDictionary<TKey, string> m_store = null;

        // get logger
        private static readonly ILog s_logger = LogManager.GetLogger("TempPersistedDictionary");

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filePath">
        /// Don't include extension because PersistentDictionary internally handles further file naming of extension as this is actually a database with some files.
        /// Also this must be the full path because we won't change the working directory due to multiple enumeration threads which is not desirable.
        /// 
        /// The <paramref name="filePath"/> is dedicated by GetStoreFolderPath + WorkingTemp + session.Key as its sub name. So when multiple enumeration threads working at the same time due to Agent Auth event and coming heartbeat event,
        /// each working files are not conflicted as well as the main data store of ADChangeDetector which is ADChangeDetector.epd.
        /// </param>
        /// <param name="tempPersistedDictionaryCacheSizeMaxInMB">TempPersistedDictionaryCacheSizeMaxInMB to set roughly how much to use for PersistentDictionary in temp folder.</param>
        /// <exception cref="Exception">
        /// Not capturing any exception best for finding any problem. This down level caller returns any non-zero result so the caller of the caller also returns error so that Service Host also gets failure, so that the log admin can know something wrong.
        /// Also the logging of this should be enough for debugging problem. Also the caller will leave the directory considering the intention for ease of investigating what happen.
        /// </exception>
        public TempPersistedDictionary(string filePath, int tempPersistedDictionaryCacheSizeMaxInMB)
        {
            m_filePath = filePath;
            var config = new Microsoft.Database.Isam.Config.DatabaseConfig
            {
                CacheSizeMax = tempPersistedDictionaryCacheSizeMaxInMB * 128
            };
            // The path must be absolute and carry no extension, because the store adds its own
            // file names under it. Construction errors are not caught and reach the caller
            // unchanged.
            m_store = new PersistentDictionary<TKey, string>(m_filePath, config);

            s_logger.DebugFormat("Temp PersistedDictionary file {0} created with cacheSizeMax={1}", m_filePath, config.CacheSizeMax);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // m_store is set to null after disposal, so a second Dispose call does nothing and the
            // folder is not deleted twice. The store is disposed before the delete because its
            // files are still open until then.
            if (disposing && m_store != null)
            {
                m_store.Dispose();
                m_store = null;
                DeleteStoreFile();
            }
        }

        /// <summary>
        /// This deletes the temp file and file path item
        /// </summary>
        private void DeleteStoreFile()
        {
            try
            {
                // PersistentDictionary keeps its database as several files inside the folder named
                // by m_filePath, so the whole directory is removed recursively rather than a
                // single file.
                Directory.Delete(m_filePath, recursive: true);
                s_logger.DebugFormat("Temp PersistedDictionary file {0} deleted", m_filePath);
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Failed to delete temp PersistedDictionary file {0}. Exception swallowed so Dispose can continue: {1}", m_filePath, e);
            }
            // The path is cleared even when the delete fails, so this instance keeps no reference
            // to the folder afterwards.
            m_filePath = null;
        }

        #region IDictionary<TKey, TValue> implementation (using IDictionary interface so that existing code works fine)
        public TValue this[TKey key]
        {
            get
            {
                // The indexer throws from the underlying store when the key is missing, just as
                // Dictionary does. Use TryGetValue when absence is expected.
                string serialized = m_store[key];
                return GetDeserializeObject(serialized);
            }
            set
            {
                string serialized = GetSerialized(value);
                m_store[key] = serialized;
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                // The keys come straight from the underlying store, so they are never deserialized
                // and no value is loaded into memory.
                return m_store.Keys;
            }
        }

        public void Add(TKey key, TValue value)
        {
            var v = GetSerialized(value);
            // A duplicate key throws from the underlying Add, while the indexer setter overwrites
            // the existing value.
            m_store.Add(key, v);
        }

        public bool ContainsKey(TKey key)
        {
            return m_store.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            return m_store.Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            // The out value is set to its default before the lookup so that it is defined when the
            // key is absent.
            value = default(TValue);
            string serialized;
            var b = m_store.TryGetValue(key, out serialized);
            if (b)
            {
                value = GetDeserializeObject(serialized);
            }
            return b;
        }
        public void Clear()
        {
            m_store.Clear();
        }

        /// <summary>
        /// Not supported; there is no usage of the Values in the code.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                // Values would require deserializing every stored entry into memory, so this and
                // the other whole-collection members throw instead.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This may not be used for current dictionary because each IList for the dictionary member must be loaded into the memory.
        /// </summary>
        /// <param name="item">KeyValuePair item</param>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This may not be used for current dictionary with json.net convert encoding so it makes no sense for this to be used.
        /// </summary>
        /// <param name="item">KeyValuePair item</param>
        /// <returns></returns>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This may not be used for current dictionary and reading huge amount of data which cannot be loaded at once should be avoided.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }
        public int Count
        {
            get { return m_store.Count; }
        }

        public bool IsReadOnly
        {
            get { return m_store.IsReadOnly; }
        }

        /// <summary>
        /// Since this is dictionary, TKey is required for the access and KeyValuePair does not define which of key or value is specified for the removed target.
        /// Also this must not be supported because of the future dev confusion.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This IEnumerator<KeyValuePair<TKey,TValue>> may not be used for this dictionary because we need to use all existing codes that uses key-value information into the lock and this cannot be.
        /// Reading huge amount of data which cannot be loaded at once should be avoided.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This IEnumerator may not be used for this dictionary because we need to use all existing codes that uses key-value information into the lock and this cannot be.
        /// Reading huge amount of data which cannot be loaded at once should be avoided.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region private helper to do json.net and console serialization log improvement to avoid certain serialization problem (because certain classes don't have parameter-less .ctor) and also to avoid recursion deadly loop.
        /// <summary>
        /// See https://msdn.microsoft.com/en-us/library/system.nullable_u0028t_u0029(v=vs.110).aspx
        /// TValue: nullable shall be handled with a little extra care.
        /// A null serialized string returns the default of TValue.
        /// </summary>
        /// <param name="serialized">serialized string from the store</param>
        /// <returns>TValue value, or default(TValue) when the serialized string is null</returns>
        private TValue GetDeserializeObject(string serialized)
        {
            if (serialized != null)
            {
                // Types that Json.NET cannot construct, for example because they lack a usable
                // constructor, fail here at read time rather than when they are written.
                return JsonConvert.DeserializeObject<TValue>(serialized);
            }
            return default(TValue);
        }

        /// <summary>
        /// See https://msdn.microsoft.com/en-us/library/system.nullable_u0028t_u0029(v=vs.110).aspx
        /// TValue: nullable shall be handled with a little extra care.
        /// A null reference value is stored as null.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetSerialized(TValue value)
        {
            // The null check is limited to reference types because a null Nullable<T> is also a
            // value type and must go through the serializer, giving the JSON text "null" rather
            // than a null string. Only reference nulls are stored as null, and the getter then
            // returns default(TValue) for them.
            if (typeof(TValue).IsValueType == false && value == null)
            {
                return null;
            }
            return JsonConvert.SerializeObject(value);
        }
        #endregion
    }
}
