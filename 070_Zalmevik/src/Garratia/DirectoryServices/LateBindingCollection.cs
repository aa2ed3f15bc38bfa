/*
 * Presents a read-only collection of values that are fetched key by key on demand and then
 * remembered. A subclass supplies the keys through GetKeysEnumerator and loads one value through
 * GetReturnValue. GetReturnValueCached sits between them and the rest of the class, so within one
 * instance the subclass is asked about each key at most once, and keys with no value are
 * remembered as well. The nested Enumerator walks the keys and yields only the values that were
 * found. Count and Contains first run one full enumeration to fill the caches, then answer from
 * them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zalmevik.Garratia.Properties;

namespace Zalmevik.Garratia.DirectoryServices
{
    [Serializable]
    internal abstract class LateBindingCollection<TKey, TValue> :
        ICollection<TValue>,
        IDisposable,
        ISerializable
    {
        protected LateBindingCollection()
        {
        }

        /// <summary>
        /// Restores the caches written by GetObjectData.
        /// </summary>
        protected LateBindingCollection(SerializationInfo info, StreamingContext context)
        {
            // The keys must match the names written in GetObjectData. The field initializers have
            // already run by this point, so these assignments replace the empty caches.
            m_hasRetrievedAllItems = info.GetBoolean("LateBindingCollection::m_hasRetrievedAllItems");
            m_cachedValues = (Dictionary<TKey, TValue>)info.GetValue("LateBindingCollection::m_cachedValues", typeof(Dictionary<TKey, TValue>));
            m_cachedNoValueKeys = (System.Collections.ObjectModel.Collection<TKey>)info.GetValue("LateBindingCollection::m_cachedNoValueKeys", typeof(System.Collections.ObjectModel.Collection<TKey>));
        }

        /// <summary>
        /// Stores the completion flag and both caches. The disposed flag is not stored, so a
        /// deserialized collection starts out usable. An override must keep writing these three
        /// entries, because the deserialization constructor reads each of them back.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LateBindingCollection::m_hasRetrievedAllItems", m_hasRetrievedAllItems);
            info.AddValue("LateBindingCollection::m_cachedValues", m_cachedValues, typeof(Dictionary<TKey, TValue>));
            info.AddValue("LateBindingCollection::m_cachedNoValueKeys", m_cachedNoValueKeys, typeof(System.Collections.ObjectModel.Collection<TKey>));
        }


        #region IEnumerable<TValue> メンバ

        /// <summary>
        /// Each call creates a new, independent Enumerator. Values that are already cached are not
        /// requested from the subclass again.
        /// </summary>
        public IEnumerator<TValue> GetEnumerator()
        {
            CheckDisposed();

            return new Enumerator(this);
        }

        #endregion

        #region IEnumerable メンバ

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Set once a full enumeration has finished. After that, Count and Contains skip the walk
        /// and rely on m_cachedValues alone.
        /// </summary>
        private bool m_hasRetrievedAllItems;

        /// <summary>
        /// Values found so far, keyed by the key that produced them.
        /// </summary>
        private Dictionary<TKey, TValue> m_cachedValues = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Keys for which GetReturnValue returned false, kept so that a missing value is not
        /// requested again. Contains on a Collection searches linearly, so every cache check grows
        /// with the number of recorded misses.
        /// </summary>
        private System.Collections.ObjectModel.Collection<TKey> m_cachedNoValueKeys =
                new System.Collections.ObjectModel.Collection<TKey>();
        /// <summary>
        /// Answers from m_cachedValues first, then from m_cachedNoValueKeys, and only then asks the
        /// subclass, recording the outcome in one of the two caches. Example: the first request for
        /// key K calls GetReturnValue. If that returns true with V, then K→V is stored and every
        /// later request returns V without another call. If it returns false, every later request
        /// returns false with default(TValue).
        /// </summary>
        private bool GetReturnValueCached(TKey key, out TValue value)
        {
            bool retval;

            if (m_cachedValues.ContainsKey(key))
            {
                value = m_cachedValues[key];

                retval = true;
            }
            else if (m_cachedNoValueKeys.Contains(key))
            {
                value = default(TValue);

                retval = false;
            }
            else
            {
                retval = GetReturnValue(key, out value);
                if (retval)
                {
                    m_cachedValues.Add(key, value);
                }
                else
                {
                    m_cachedNoValueKeys.Add(key);
                }
            }

            return retval;
        }

        /// <summary>
        /// Supplies the keys as untyped objects. The enumerator casts each one to TKey, calls this
        /// lazily at most once per enumerator, and calls Reset on the result when the enumerator is
        /// reset.
        /// </summary>
        protected abstract System.Collections.IEnumerator GetKeysEnumerator();
        /// <summary>
        /// Loads the value for a single key and returns false when the key has none.
        /// GetReturnValueCached records either outcome.
        /// </summary>
        protected abstract bool GetReturnValue(TKey key, out TValue value);

        /// <summary>
        /// Runs one full enumeration only for its side effect: every key passes through
        /// GetReturnValueCached, which fills both caches, and foreach disposes the enumerator
        /// afterwards. Count, Contains and CopyTo depend on this happening before they read
        /// m_cachedValues.
        /// </summary>
        protected void RetrieveAllItems()
        {
            if (!m_hasRetrievedAllItems)
            {
                foreach (TValue value in this)
                {
                }
                m_hasRetrievedAllItems = true;
            }
        }

        private bool m_hasDisposed;


        /// <summary>
        /// Holds no resources of its own. It only marks the collection as disposed, so that
        /// CheckDisposed makes later calls throw ObjectDisposedException. Enumerators created
        /// earlier keep their own flag and go on working.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_hasDisposed)
            {
                if (isDisposing)
                {
                }
                // Unmanaged resources
            }
            m_hasDisposed = true;
        }

        ~LateBindingCollection()
        {
            // C# compiler translates the following to finalizer.
            Dispose(false);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void CheckDisposed()
        {
            if (m_hasDisposed)
            {
                throw new ObjectDisposedException(ToString());
            }
        }

        #region ICollection<TValue> メンバ

        #region NotImplemented
        public void Add(TValue item)
        {
            throw new NotImplementedException(Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
        }

        public void Clear()
        {
            throw new NotImplementedException(Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
        }
        #endregion

        /// <summary>
        /// Uses the dictionary's default equality comparer for TValue. Only values actually found
        /// for some key take part.
        /// </summary>
        public bool Contains(TValue item)
        {
            CheckDisposed();

            RetrieveAllItems();

            return m_cachedValues.ContainsValue(item);
        }

        /// <summary>
        /// Example: with Count 3 and an array of length 5, arrayIndex 2 fills slots 2 to 4. With
        /// arrayIndex 3 the check sees 6 &gt; 5 and throws before anything is written. Reading
        /// Count forces the full retrieval, so the foreach below takes every value from the caches.
        /// </summary>
        public void CopyTo(TValue[] array, int arrayIndex)
        {
            CheckDisposed();

            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Index out of range.");
            }
            if (arrayIndex + Count > array.Length)
            {
                throw new ArgumentException("Index out of range.", "array");
            }
            foreach (TValue item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        /// <summary>
        /// Counts only keys that produced a value. Keys recorded in m_cachedNoValueKeys are
        /// excluded.
        /// </summary>
        public virtual int Count
        {
            get
            {
                CheckDisposed();

                RetrieveAllItems();
                return m_cachedValues.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                CheckDisposed();

                return true;
            }
        }

        public bool Remove(TValue item)
        {
            throw new NotImplementedException(Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
        }

        #endregion

        /// <summary>
        /// Reads one item ahead: m_next and m_isNextValid hold the item that the following MoveNext
        /// will expose. For that reason the constructor, MoveNext and Reset each end by calling
        /// GetNextItem.
        /// </summary>
        private class Enumerator : IEnumerator<TValue>
        {
            private bool m_isCurrentValid;
            private TValue m_current;
            private bool m_isNextValid;
            private TValue m_next;

            private readonly LateBindingCollection<TKey, TValue> m_collection;
            /// <summary>
            /// Created on first use through KeysEnumerator and kept for the enumerator's lifetime.
            /// Dispose releases it when it implements IDisposable.
            /// </summary>
            private System.Collections.IEnumerator m_keysEnumerator;

            public Enumerator(LateBindingCollection<TKey, TValue> collection)
            {
                CheckDisposed();

                m_collection = collection;
                GetNextItem();
            }

            private System.Collections.IEnumerator KeysEnumerator
            {
                get
                {
                    CheckDisposed();

                    if (m_keysEnumerator == null)
                    {
                        m_keysEnumerator = m_collection.GetKeysEnumerator();
                    }
                    return m_keysEnumerator;
                }
            }

            /// <summary>
            /// Advances through the keys until one yields a value, skipping keys whose lookup
            /// returns false; when the keys run out, m_isNextValid becomes false. Example: with
            /// keys K1, K2 and K3 where only K2 has a value, the loop stops at K2 with m_next set.
            /// The next call consumes K3, finds nothing and ends with m_isNextValid false.
            /// </summary>
            private void GetNextItem()
            {
                CheckDisposed();

                bool isNextValid = false;
                while (!isNextValid && KeysEnumerator.MoveNext())
                {
                    TKey key = (TKey)m_keysEnumerator.Current;
                    isNextValid = m_collection.GetReturnValueCached(key, out m_next);
                }

                m_isNextValid = isNextValid;
            }

            /// <summary>
            /// Releases the unmanaged resources used by the enumerator
            /// and optionally releases the managed resources.
            /// </summary>
            /// <param name="isDisposing">
            /// If true, this method call comes from Dispose() method;
            /// otherwise, it comes from C# finalizer.
            /// </param>
            protected virtual void Dispose(bool isDisposing)
            {
                if (!m_hasDisposed)
                {
                    if (isDisposing)
                    {
                        if (m_keysEnumerator != null &&
                            m_keysEnumerator is IDisposable)
                        {
                            ((IDisposable)m_keysEnumerator).Dispose();
                        }
                    }
                    // Unmanaged resources
                }
                m_hasDisposed = true;
            }

            ~Enumerator()
            {
                // C# compiler translates the following to finalizer.
                Dispose(false);
            }

            /// <summary>
            /// Releases all resources used by this <see cref="Enumerator"/> object.
            /// </summary>
            public void Dispose()
            {
                // No exceptions should be thrown from Dispose().
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private bool m_hasDisposed;

            protected void CheckDisposed()
            {
                if (m_hasDisposed)
                {
                    throw new ObjectDisposedException(ToString());
                }
            }

            #region IEnumerator<TValue> メンバ

            /// <summary>
            /// Throws InvalidOperationException before the first MoveNext, after Reset, and after
            /// MoveNext has returned false.
            /// </summary>
            public TValue Current
            {
                get
                {
                    CheckDisposed();

                    if (!m_isCurrentValid)
                    {
                        throw new InvalidOperationException();
                    }

                    return m_current;
                }
            }

            #endregion

            #region IEnumerator メンバ

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            /// <summary>
            /// Promotes the prefetched item to current, then prefetches the next. The return value
            /// reflects whether the promoted item was valid.
            /// </summary>
            public bool MoveNext()
            {
                CheckDisposed();

                m_current = m_next;
                m_isCurrentValid = m_isNextValid;
                GetNextItem();

                return m_isCurrentValid;
            }

            /// <summary>
            /// Needs the subclass's keys enumerator to support Reset. On the second pass, values
            /// already fetched come from the collection's caches.
            /// </summary>
            public void Reset()
            {
                CheckDisposed();

                KeysEnumerator.Reset();

                m_current = default(TValue);
                m_isCurrentValid = false;
                GetNextItem();
            }

            #endregion






        }
    }
}
