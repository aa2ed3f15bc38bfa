using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// The base implementation of an IDictionary<TKey, TValue>, and
    /// a late-binding dictionary.
    /// </summary>
    /// <exception cref="NotSupportedException">
    /// If the IDictionary<TKey, TValue> cannot be modified by calling the
    /// <see cref="Add"/>, <see cref="Remove"/> or <see cref="this[]"/>
    /// members.
    /// 
    /// If the IDictionary<TKey, TValue>.IsReadOnly property is true, all
    /// calls to those members will throw this exception.
    /// </exception>
    abstract class LateBindingDictionary<TKey, TValue>
        : IDictionary<TKey, TValue>, IDisposable, ISerializable
    {
        //
        // Members
        //

        Dictionary<TKey, TValue> m_cachedValues = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Keys for which IsValidKey returned false are remembered here, so a repeated miss is
        /// answered without asking the subclass again until Reset. Contains on this list is a
        /// linear search.
        /// </summary>
        Collection<TKey> m_cacheKeysWithNoValues = new Collection<TKey>();

        bool m_hasDisposed;

        /// <summary>
        /// The keys collection.
        /// </summary>
        KeyCollection m_keys;
        
        /// <summary>
        /// The values collection.
        /// </summary>
        ValueCollection m_values;
        
        #region "Constructors and Destructors"

        protected LateBindingDictionary() { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">
        /// <see cref="SerializationInfo"/>
        /// </param>
        /// <param name="context">
        /// <see cref="StreamingContext"/>
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If info is null.
        /// </exception>
        protected LateBindingDictionary(
            SerializationInfo info, StreamingContext context)
        {
            // Both the hit and the miss caches are restored, so a deserialized dictionary answers
            // the same lookups without going back to the subclass. The key and value collections
            // come back null if they were never created before serialization.
            m_cachedValues = (Dictionary<TKey, TValue>)info.GetValue(
                "LateBindingDictionary::m_cachedValues", typeof(Dictionary<TKey, TValue>));
            m_cacheKeysWithNoValues = (Collection<TKey>)info.GetValue(
                "LateBindingDictionary::m_cacheKeysWithNoValues", typeof(Collection<TKey>));
            m_hasDisposed = info.GetBoolean(
                "LateBindingDictionary::m_hasDisposed");
            m_keys = (KeyCollection)info.GetValue(
                "LateBindingDictionary::m_keys", typeof(KeyCollection));
            m_values = (ValueCollection)info.GetValue(
                "LateBindingDictionary::m_values", typeof(ValueCollection));
        }
        #endregion

        #region "Retrieving data"

        /// <summary>
        /// Gets an enumerator over the keys of this dictionary.
        /// </summary>
        /// <returns>
        /// The keys enumerator.
        /// </returns>
        protected abstract IEnumerator GetKeysEnumerator();

        /// <summary>
        /// Determines whether <paramref name="key"/> is a key of this
        /// dictionary.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// True if <paramref name="key"/> is valid.
        /// </returns>
        protected abstract bool IsValidKey(TKey key);
        
        /// <summary>
        /// Gets a key's associated value, for keys that are considered
        /// valid by calling <see cref="IsValidKey"/>.
        /// 
        /// A subclass can override this method to retrieve data associated
        /// with <paramref name="key"/>.
        /// </summary>
        /// <remarks>
        /// By default, this method returns the default value of TValue.
        /// </remarks>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The value associated with the key.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Check is done by called methods")]
        protected virtual TValue GetValue(TKey key)
        {
            // A subclass that overrides only IsValidKey gets default(TValue) for every valid key.
            return default(TValue);
        }

        /// <summary>
        /// Gets a key's associated value.
        /// </summary>
        /// <remarks>
        /// Calls the <see cref="IsValidKey"/> and <see cref="GetValue(TKey)"/>
        /// methods.
        /// 
        /// Do not override this method -- override <see cref="IsValidKey"/>
        /// and/or <see cref="GetValue(TKey)"/> instead.
        /// </remarks>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="value">
        /// The associated value if <paramref name="key"/> is a valid key,
        /// the default value otherwise.
        /// </param>
        /// <returns>
        /// True if <paramref name="key"/> is valid.
        /// </returns>
        protected virtual bool GetValue(TKey key, out TValue value)
        {
            // IsValidKey runs first, and GetValue(key) runs only for a key it accepts. An invalid
            // key therefore never reaches the subclass's fetch.
            bool isValid = IsValidKey(key);
            value = (isValid) ? GetValue(key) : default(TValue);

            return isValid;
        }

        /// <summary>
        /// Gets the number of keys contained in this dictionary, or returns
        /// false.
        /// </summary>
        /// <remarks>
        /// Subclasses can override this method if getting the count
        /// of keys is an easier, faster method than calling the base class'
        /// member.
        /// 
        /// The default implementation always returns false.
        /// </remarks>
        /// <param name="count">
        /// The number of keys contained in this dictionary.
        /// </param>
        /// <returns>
        /// True if the function overrides the base class' method, 
        /// false otherwise.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Check is done by called methods")]
        protected virtual bool GetKeysCount(out int count)
        {
            // Returning false makes KeyCollection.Count fall back to the count of its base
            // collection.
            count = 0;
            return false;
        }

        /// <summary>
        /// Gets the number of values contained in this dictionary, or returns
        /// false.
        /// </summary>
        /// <remarks>
        /// Subclasses can override this method if getting the count
        /// of values is an easier, faster method than calling the base class'
        /// member.
        /// 
        /// The default implementation always returns false.
        /// </remarks>
        /// <param name="count">
        /// The number of values contained in this dictionary.
        /// </param>
        /// <returns>
        /// True if the function overrides the base class' method, 
        /// false otherwise.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Check is done by called methods")]
        protected virtual bool GetValuesCount(out int count)
        {
            count = 0;
            return false;
        }

        /// <summary>
        /// Resets this dictionary's cache.
        /// 
        /// This method clears all collections used to cache
        /// this dictionary's contents.
        /// 
        /// A subclass can override <see cref="GetValue(TKey key)"/>
        /// and/or <see cref="IsValidKey"/> to query on a domain controller and
        /// avoid caching for bulk queries. When the query is finished,
        /// the caller should call this method to resume caching.
        /// </summary>
        public virtual void Reset()
        {
            // Only the two caches are cleared. The lazily created key and value collections are
            // kept, and the next lookup of each key goes back to IsValidKey and GetValue.
            m_cachedValues.Clear();
            m_cacheKeysWithNoValues.Clear();
        }

        /// <summary>
        /// True if the object has been disposed.
        /// </summary>
        protected bool HasDisposed
        {
            get { return m_hasDisposed; }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="isDisposing">
        /// True if Dispose() was called, false if called from the finalizer.
        /// </param>
        protected virtual void Dispose(bool isDisposing)
        {
            // The flag is set even on the finalizer path, so a later Dispose call does no further
            // work.
            lock (this)
            {
                if (!m_hasDisposed)
                {
                    if (isDisposing)
                    {
                        // Free other state (managed objects).
                        if (m_cachedValues != null && m_cachedValues is IDisposable)
                        {
                            ((IDisposable)m_cachedValues).Dispose();
                        }
                        if (m_cacheKeysWithNoValues != null && m_cacheKeysWithNoValues is IDisposable)
                        {
                            ((IDisposable)m_cacheKeysWithNoValues).Dispose();
                        }
                        if (m_keys != null && m_keys is IDisposable)
                        {
                            ((IDisposable)m_keys).Dispose();
                        }
                        if (m_values != null && m_values is IDisposable)
                        {
                            ((IDisposable)m_values).Dispose();
                        }
                    }
                }

                m_hasDisposed = true;
            }
        }

        ~LateBindingDictionary()
        {
            // Passing false keeps the finalizer from touching other managed objects, which may
            // already have been finalized.
            Dispose(false);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Checks if the object has been disposed.
        /// 
        /// <see cref="ObjectDisposedException"/>
        /// </summary>
        protected void CheckDisposed()
        {
            if (m_hasDisposed)
            {
                // ToString is used as the object name in the exception message.
                throw new ObjectDisposedException(ToString());
            }
        }
        #endregion

        #region "IDictionary<TKey,TValue> Members"

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        /// <see cref="NotSupportedException"/>
        public void Add(TKey key, TValue value) 
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the <see cref="LateBindingDictionary{TKey,TValue}"/>
        /// contains an element with the specified key.
        /// </summary>
        /// <param name="key">
        /// The key to locate in the <see cref="LateBindingDictionary{TKey,TValue}"/>.
        /// </param>
        /// <returns>
        /// True if the <see cref="IsValidKey(TKey)"/> method
        /// returns true for the specified key.
        /// </returns>
        /// <seealso cref="IsValidKey(TKey)"/>
        public bool ContainsKey(TKey key)
        {
            // This always asks IsValidKey and never consults the hit or miss caches, so every call
            // can cost a query. TryGetValue is the cached path.
            return IsValidKey(key);
        }

        /// <summary>
        /// Gets a collection containing the keys in the
        /// <see cref="LateBindingDictionary{TKey,TValue}"/>.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                // The collection is created on first use and the same instance is returned
                // afterwards. It keeps a reference back to this dictionary.
                if (m_keys == null)
                {
                    m_keys = new KeyCollection(this);
                }

                return m_keys;
            }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// Always.
        /// </exception>
        /// <see cref="NotSupportedException"/>
        public bool Remove(TKey key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">
        /// The key whose value to get.
        /// </param>
        /// <param name="value">
        /// When this method returns, the value associated with the specified
        /// key, if the key is found; otherwise, the default value for the type of the value parameter.
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// True if the <see cref="IsValidKey(TKey)"/> method
        /// returns true for the specified key, otherwise false.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Check is done by called methods")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Check is done by called methods")]
        public bool TryGetValue(TKey key, out TValue value)
        {
            bool isValid = false;
            // The hit cache is checked first, then the miss cache, then the subclass, so each key
            // costs at most one fetch until Reset. A null reference key makes
            // Dictionary.ContainsKey throw ArgumentNullException.
            if (m_cachedValues.ContainsKey(key))
            {
                isValid = true;
                value = m_cachedValues[key];
            }
            else if (m_cacheKeysWithNoValues.Contains(key))
            {
                isValid = false;
                value = default(TValue);
            }
            else
            {
                isValid = GetValue(key, out value);
                if (isValid)
                {
                    // The indexer assignment writes or overwrites the entry, so a key cached twice
                    // cannot raise a duplicate-key error.
                    m_cachedValues[key] = value;
                }
                else
                {
                    // Whatever the subclass put into value for an invalid key is discarded, so
                    // callers always see default(TValue) on a miss.
                    value = default(TValue);
                    // This keeps each key at most once in the miss list.
                    if (!m_cacheKeysWithNoValues.Contains(key))
                    {
                        m_cacheKeysWithNoValues.Add(key);
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Gets a collection containing the values in the
        /// <see cref="LateBindingDictionary{TKey,TValue}"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ICollection<TValue> Values
        {
            get
            {
                if (m_values == null)
                {
                    m_values = new ValueCollection(this);
                }

                return m_values;
            }
        }

        /// <summary>
        /// Gets the key's associated value.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The value associated with the key.
        /// </returns>
        /// <exception cref="KeyNotFoundException">
        /// If the IsValidKey(key) returns false.
        /// </exception>
        public TValue this[TKey key]
        {
            get
            {
                TValue value;

                // Keys already cached as misses throw here as well, without the subclass being
                // asked again.
                if (!TryGetValue(key, out value))
                {
                    throw new KeyNotFoundException();
                }

                return value;
            }
            set
            {
                // The dictionary is read-only (IsReadOnly is always true), so writing through the
                // indexer always throws.
                throw new NotSupportedException();
            }
        }
        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// Always.
        /// </exception>
        /// <see cref="NotSupportedException"/>
        public void Add(KeyValuePair<TKey,TValue> item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// Always.
        /// </exception>
        /// <see cref="NotSupportedException"/>
        public virtual void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the <see cref="LateBindingDictionary{TKey,TValue}"/>
        /// contains a specific value.
        /// </summary>
        /// <param name="item">
        /// The object to locate in the
        /// <see cref="LateBindingDictionary{TKey,TValue}"/>.
        /// </param>
        /// <returns>
        /// True if item is found in the
        /// <see cref="LateBindingDictionary{TKey,TValue}"/>; otherwise,
        /// false.
        /// </returns>
        public bool Contains(KeyValuePair<TKey,TValue> item)
        {
            TValue value;
            
            // The lookup goes through the cache, so checking a pair can fill it. A null item value
            // matches only a null cached value; any other value is compared with its own Equals.
            return (TryGetValue(item.Key, out value) &&
                    ((item.Value == null) ? value == null : item.Value.Equals(value)));
        }

        /// <summary>
        /// Copies the elements of the ICollection to
        /// an array, starting at a particular array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional Array that is the destination of the elements
        /// copied from the <see cref="ICollection"/>. The Array must have
        /// zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">
        /// The index in array at which copying begins.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="array"/> is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="arrayIndex"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <see cref="Count"/> + <paramref name="arrayIndex"/> is greater
        /// than the length of the <paramref name="array"/>.
        /// </exception>
        public void CopyTo(KeyValuePair<TKey,TValue>[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Index out of range.");
            }
            // Count is evaluated before any copying, so no elements are written when the space is
            // short. Example: with an array of length 5, an arrayIndex of 2 and a Count of 4, 2 +
            // 4 = 6 > 5, so this throws.
            if ((arrayIndex + Count) > array.Length)
            {
                throw new ArgumentException("Index out of range.", "array");
            }

            // Each element's value is fetched through the indexer, so copying fills the hit cache
            // for every key.
            foreach (KeyValuePair<TKey, TValue> current in this)
            {
                array[arrayIndex++] = current;
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the
        /// <see cref="LateBindingDictionary{TKey,TValue}"/>.
        /// </summary>
        public int Count
        {
            get
            {
                // The count comes from the key collection, which uses GetKeysCount when the
                // subclass supplies it and otherwise falls back to the count of its base
                // collection.
                return Keys.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the
        /// <see cref="LateBindingDictionary{TKey,TValue}"/> is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// Always.
        /// </exception>
        /// <see cref="NotSupportedException"/>
        public bool Remove(KeyValuePair<TKey,TValue> item)
        {
            throw new NotSupportedException();
        }
        #endregion
 
        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        /// <summary>
        /// Returns an enumerator that iterates through the
        /// <see cref="LateBindingDictionary{TKey,TValue}"/>.
        /// </summary>
        /// <returns>
        /// An IEnumerator<KeyValuePair<TKey,TValue>>
        /// </returns>
        public IEnumerator<KeyValuePair<TKey,TValue>> GetEnumerator()
        {
            // Each call returns a fresh enumerator over the live key collection. Values are looked
            // up as the enumerator moves.
            return new Enumerator(this);
        }
        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region ISerializable Members

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed
        /// to serialize the <see cref="LateBindingDictionary{TKey, TValue}"/>.
        /// </summary>
        /// <param name="info">
        /// The <see cref="SerializationInfo"/> to populate with data.
        /// </param>
        /// <param name="context">
        /// The destination (see <see cref="StreamingContext"/>) for this
        /// serialization.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If info is null.
        /// </exception>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public virtual void GetObjectData(
            SerializationInfo info, StreamingContext context)
        {
            // The caches are recorded with their runtime types. The key and value collections may
            // be null here if they were never requested.
            info.AddValue(
                "LateBindingDictionary::m_cachedValues", m_cachedValues, m_cachedValues.GetType());
            info.AddValue(
                "LateBindingDictionary::m_cacheKeysWithNoValues", m_cacheKeysWithNoValues, 
                m_cacheKeysWithNoValues.GetType());
            info.AddValue(
                "LateBindingDictionary::m_hasDisposed", m_hasDisposed);
            info.AddValue(
                "LateBindingDictionary::m_keys", m_keys, typeof(KeyCollection));
            info.AddValue(
                "LateBindingDictionary::m_values", m_values, typeof(ValueCollection));
        }
        #endregion

        #region "Support classes"
        
        /// <summary>
        /// Enumerator for the <see cref="LateBindingDictionary{TKey,TValue}"/>.
        /// </summary>
        class Enumerator : IEnumerator<KeyValuePair<TKey, TValue>>
        {
            KeyValuePair<TKey, TValue> m_current;
            IEnumerator m_enumerator;
            LateBindingDictionary<TKey, TValue> m_dict;
            bool m_hasDisposed;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="dict">
            /// The <see cref="LateBindingDictionary{TKey,TValue}"/> that needs
            /// to be enumerated.
            /// </param>
            public Enumerator(LateBindingDictionary<TKey, TValue> dict)
            {
                m_dict = dict;
                // The enumerator walks the dictionary's key collection, not GetKeysEnumerator
                // directly, so it sees the same keys as Keys.
                m_enumerator = dict.Keys.GetEnumerator();
            }

            protected virtual void Dispose(bool isDisposing)
            {
                lock (this)
                {
                    if (!m_hasDisposed)
                    {
                        if (isDisposing)
                        {
                            // Free other state (managed objects).
                            if (m_enumerator != null && m_enumerator is IDisposable)
                            {
                                ((IDisposable)m_enumerator).Dispose();
                            }
                        }
                    }

                    // The flag is set even when called from the finalizer, so later calls to
                    // Current throw ObjectDisposedException.
                    m_hasDisposed = true;
                }
            }

            ~Enumerator()
            {
                Dispose(false);
            }

            /// <summary>
            /// Disposes the object.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Checks if the object has been disposed.
            /// 
            /// <see cref="ObjectDisposedException"/>
            /// </summary>
            protected void CheckDisposed()
            {
                if (m_hasDisposed)
                {
                    throw new ObjectDisposedException(ToString());
                }
            }

            /// <summary>
            /// Gets the current element in the
            /// <see cref="LateBindingDictionary{TKey, TValue}"/>.
            /// </summary>
            public KeyValuePair<TKey, TValue> Current
            {
                get
                {
                    // Only Current checks for disposal; MoveNext and Reset do not.
                    CheckDisposed();
                    return m_current;
                }
            }

            /// <summary>
            /// Gets the current element in the
            /// <see cref="LateBindingDictionary{TKey, TValue}"/>.
            /// </summary>
            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            /// <summary>
            /// Moves the enumerator to the next element of the
            /// <see cref="LateBindingDictionary{TKey, TValue}"/>.
            /// </summary>
            /// <returns>
            /// true if the enumerator was successfully advanced to the
            /// next element; false if the enumerator has passed the end
            /// of the collection.
            /// </returns>
            public bool MoveNext()
            {
                bool movedNext = m_enumerator.MoveNext();
                if (movedNext)
                {
                    // The key collection's non-generic Current is cast back to TKey.
                    TKey key = (TKey)m_enumerator.Current;
                    // The value is read through the indexer, so it is cached. A key the
                    // enumeration yields but IsValidKey rejects makes this throw
                    // KeyNotFoundException.
                    m_current = new KeyValuePair<TKey, TValue>(key, m_dict[key]);
                }
                
                return movedNext;
            }

            /// <summary>
            /// Sets the enumerator to its initial position, which is before
            /// the first element in the collection.
            /// </summary>
            public void Reset()
            {
                // Only the key enumerator is rewound. m_current keeps the last pair until the next
                // successful MoveNext.
                m_enumerator.Reset();
            }
        }

        /// <summary>
        /// A collection of keys.
        /// </summary>
        [Serializable]
        class KeyCollection : LateBindingCollection<TKey, TKey>
        {
            private LateBindingDictionary<TKey, TValue> m_dict;
            
            public KeyCollection(LateBindingDictionary<TKey, TValue> dict)
            {
                m_dict = dict;
            }
            
            protected override IEnumerator GetKeysEnumerator()
            {
                // The dictionary's abstract key source is used directly; ValueCollection builds on
                // this collection instead.
                return m_dict.GetKeysEnumerator();
            }

            protected override bool GetReturnValue(TKey key, out TKey value)
            {
                // A key maps to itself. Its validity comes from IsValidKey without consulting the
                // dictionary's caches.
                value = key;
                return m_dict.IsValidKey(key);
            }

            public override int Count
            {
                get
                {
                    int count;
                    // A cheap count from the subclass is preferred; otherwise the base
                    // collection's count is used.
                    if (!m_dict.GetKeysCount(out count))
                    {
                        count = base.Count;
                    }

                    return count;
                }
            }
            
            /// <summary>
            /// Deserialization constructor.
            /// </summary>
            /// <param name="info">
            /// <see cref="SerializationInfo"/>
            /// </param>
            /// <param name="context">
            /// <see cref="StreamingContext"/>
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// If info is null.
            /// </exception>
            protected KeyCollection(
                SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // The owning dictionary is restored from the collection's own entry, so the
                // collection and its dictionary refer to each other again after deserialization.
                m_dict = (LateBindingDictionary<TKey, TValue>)info.GetValue(
                    "LateBindingDictionary::KeyCollection::m_dict",
                    typeof(LateBindingDictionary<TKey, TValue>));
            }

            /// <summary>
            /// Populates a <see cref="SerializationInfo"/> with the data needed
            /// to serialize the <see cref="LateBindingCollection{TElement,TKey}"/>.
            /// </summary>
            /// <param name="info">
            /// The <see cref="SerializationInfo"/> to populate with data.
            /// </param>
            /// <param name="context">
            /// The destination (see <see cref="StreamingContext"/>) for this
            /// serialization.
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// If info is null.
            /// </exception>
            [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
            public override void GetObjectData(
                SerializationInfo info,
                StreamingContext context)
            {
                // The owning dictionary is written before the base collection's data.
                info.AddValue(
                    "LateBindingDictionary::KeyCollection::m_dict",
                    m_dict, typeof(LateBindingDictionary<TKey, TValue>));

                base.GetObjectData(info, context);
            }
        }
      
        /// <summary>
        /// A collection of key/attribute value pairs.
        /// </summary>
        [Serializable]
        class ValueCollection : LateBindingCollection<TKey, TValue>
        {
            private LateBindingDictionary<TKey, TValue> m_dict;
            
            public ValueCollection(LateBindingDictionary<TKey, TValue> dict)
            {
                m_dict = dict;
            }
            
            protected override IEnumerator GetKeysEnumerator()
            {
                // The values follow the dictionary's Keys collection, so they come in the same
                // order as the keys.
                return m_dict.Keys.GetEnumerator();
            }

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
            protected override bool GetReturnValue(TKey key, out TValue value)
            {
                // GetValue(key) is called directly, bypassing both the caches and IsValidKey, and
                // every key is reported as having a value.
                value = m_dict.GetValue(key);
                return true;
            }

            public override int Count
            {
                get
                {
                    int count;
                    // A cheap value count from the subclass is preferred; otherwise the base
                    // collection's count is used.
                    if (!m_dict.GetValuesCount(out count))
                    {
                        count = base.Count;
                    }

                    return count;
                }
            }
            
            /// <summary>
            /// Deserialization constructor.
            /// </summary>
            /// <param name="info">
            /// <see cref="SerializationInfo"/>
            /// </param>
            /// <param name="context">
            /// <see cref="StreamingContext"/>
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// If info is null.
            /// </exception>
            protected ValueCollection(
                SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                m_dict = (LateBindingDictionary<TKey, TValue>)info.GetValue(
                    "LateBindingDictionary::ValueCollection::m_dict",
                    typeof(LateBindingDictionary<TKey, TValue>));
            }

            /// <summary>
            /// Populates a <see cref="SerializationInfo"/> with the data needed
            /// to serialize the <see cref="LateBindingCollection{TElement,TKey}"/>.
            /// </summary>
            /// <param name="info">
            /// The <see cref="SerializationInfo"/> to populate with data.
            /// </param>
            /// <param name="context">
            /// The destination (see <see cref="StreamingContext"/>) for this
            /// serialization.
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// If info is null.
            /// </exception>
            [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
            public override void GetObjectData(
                SerializationInfo info,
                StreamingContext context)
            {
                info.AddValue(
                    "LateBindingDictionary::ValueCollection::m_dict",
                    m_dict, typeof(LateBindingDictionary<TKey, TValue>));

                base.GetObjectData(info, context);
            }
        }

        #endregion
    }

}
