using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zalmevik.Garratia;
using System.Threading;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// A dictionary intended to be used to cache recent server responses.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class CacheDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable where TValue : Serializable, new()
    {
        /// <summary>
        /// This field is both the store and the monitor for Wait and Pulse. Every access to it,
        /// including from RemoveKey overrides, happens while holding this lock.
        /// </summary>
        private readonly IDictionary<TKey, CacheEntry> m_dictionary;

        #region Random Useful Methods

        /// <summary>
        /// Go through cache and wipe every entry that is older than the given age.
        /// </summary>
        /// <param name="expirationInterval">Expire cache entries older than this age.</param>
        public void CleanCache(TimeSpan expirationInterval)
        {
            lock (m_dictionary)
            {
                var list = new List<TKey>();
                // Keys are collected first because removing from a Dictionary while enumerating it
                // throws InvalidOperationException.
                foreach (KeyValuePair<TKey, CacheEntry> pair in m_dictionary)
                {
                    // Write-locked entries are kept. A pending fetch and the readers waiting in
                    // GetValues rely on the entry staying in place.
                    if ((pair.Value.Age > expirationInterval) && (!pair.Value.IsWriteLocked))
                    {
                        list.Add(pair.Key);
                    }
                }
                foreach (TKey key in list)
                {
                    // Removal goes through RemoveKey so subclasses can clean up. The override runs
                    // with the lock held.
                    RemoveKey(key);
                }
            }
        }
        
        /// <summary>
        /// Dump cache contents.
        /// </summary>
        /// <returns></returns>
        public List<CacheEntryInfo<TValue>> DumpCache()
        {
            lock (m_dictionary)
            {
                var data = new List<CacheEntryInfo<TValue>>();
                foreach (KeyValuePair<TKey, CacheEntry> pair in m_dictionary)
                {
                    CacheEntry entry = pair.Value;
                    data.Add(new CacheEntryInfo<TValue>
                    {
                        Key = pair.Key.ToString(),
                        HasValue = entry.HasValue,
                        Value = entry.Value,
                        Error = entry.Error,
                        Age = entry.Age,
                        WriteLocked = entry.IsWriteLocked
                    });
                }
                return data;
            }
        }

        #endregion

        #region Cache for RPC Agent API calls

        /// <summary>
        /// Get a value.  Block until the given maximum age is met.
        /// </summary>
        /// <param name="key">Key to get.</param>
        /// <param name="maximumAge">Maximum age of data that is acceptable.</param>
        /// <param name="timeout"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="Exception">If value can't for some reason.</exception>
        public bool TryGetValue(TKey key, TimeSpan maximumAge, TimeSpan timeout, out TValue value)
        {
            List<CacheResult<TKey, TValue>> results;
            GetValues(new[] { key }, maximumAge, timeout, out results);
            // GetValues adds exactly one result per key, in input order, so a single key yields
            // index 0.
            CacheResult<TKey, TValue> singleResult = results[0];
            if (singleResult.Exception != null)
            {
                // The original exception is kept as the inner exception, and its message is
                // copied.
                throw new Exception(singleResult.Exception.Message, singleResult.Exception);
            }
            value = singleResult.Value;
            return singleResult.Found;
        }

        /// <summary>
        /// Get some values.  Block until each key meets maximum age or times out.
        /// </summary>
        /// <param name="keys">Keys to get.</param>
        /// <param name="maximumAge">Maximum age of data that is acceptable.</param>
        /// <param name="timeout"></param>
        /// <param name="values">If a key is not found, that fact is marked in the CacheResult.Found and the placeholder TValue is added in.
        /// For good performance this function itself MUST NOT block waiting on network operations. Function is required to ensure that items will be in
        /// the dictionary by the time it returns, though.  This means that placeholders will probably be added for items not yet
        /// in the dictionary.</param>
        /// <returns></returns>
        /// <exception cref="Exception">If some cache entries could not be updated.</exception>
        public void GetValues(IEnumerable<TKey> keys, TimeSpan maximumAge, TimeSpan timeout, out List<CacheResult<TKey, TValue>> values)
        {
            lock (m_dictionary)
            {
                // Wait
                if (Utilities.WaitForCondition(m_dictionary, () => !UpdateInProgress(keys, maximumAge), timeout))
                {
                    throw new Exception("Timed out waiting for values");
                }

                // Build results
                values = new List<CacheResult<TKey, TValue>>();
                foreach (TKey key in keys)
                {
                    CacheEntry entry;
                    if (m_dictionary.TryGetValue(key, out entry))
                    {
                        bool found;
                        Exception exception;
                        TValue value;
                        try
                        {
                            found = entry.TryGetValue(maximumAge, out value);
                            exception = null;
                        }
                        catch (Exception ex)
                        {
                            // Found is set to true on an error so the caller does not read this as
                            // a miss and start another fetch. The failure is carried in Exception
                            // instead. A key listed twice in one call lands here: the first
                            // occurrence creates or claims a locked entry, and the second sees
                            // that pending lock and throws "Update of value is pending".
                            found = true;
                            value = default(TValue);
                            exception = ex;
                        }

                        // Add a regular result that tells you what happened
                        values.Add(new CacheResult<TKey, TValue>
                        {
                            Key = key,
                            Found = found,
                            Value = value,
                            Exception = exception
                        });
                    }
                    else
                    {
                        // Create a placeholder
                        m_dictionary[key] = new CacheEntry();
                        values.Add(new CacheResult<TKey, TValue>
                        {
                            Key = key,
                            Found = false,
                            Value = default(TValue),
                            Exception = null
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Set values.  Note that the dictionary default to using the current time to age-out values,
        /// so a failed response doesn't need to be cached. 
        /// </summary>
        /// <param name="results"></param>
        public void SetValues(IEnumerable<Result<TKey, TValue>> results)
        {
            lock (m_dictionary)
            {
                foreach (Result<TKey, TValue> result in results)
                {
                    Log.Verbose("Setting result {0}", result);
                    CacheEntry entry;
                    if (m_dictionary.TryGetValue(result.Key, out entry))
                    {
                        if (result.Exception != null)
                        {
                            SetException(result.Key, entry, result.Exception);
                        }
                        else
                        {
                            // An existing entry must be write-locked at this point. SetValue
                            // unlocks first, and Unlock throws on an entry that is already
                            // unlocked.
                            entry.SetValue(result.Value);
                            SetKey(result.Key, result.Value, null);
                        }
                    }
                    else
                    {
                        // A key with no entry, such as one removed after a skipped negative
                        // result, gets a fresh unlocked entry. An error creates one only when
                        // negative caching is enabled and the error is not a disconnection.
                        if (result.Exception != null)
                        {
                            // if don't need negative cache, just skip
                            if (AgentSettings.SkipNegativeCache)
                            {
                                Log.Verbose("Skip negative cache for cache entry: {0} : {1}", result.Key, result.Exception);
                            }
                            else
                            {
                                if (result.Exception is DisconnectedException)
                                {
                                    Log.Verbose("Ignore disconnected exception for cache entry: {0} : {1}", result.Key, result.Exception);
                                }
                                else
                                {
                                    Log.Verbose("Set negative cache for cache entry: {0} : {1}", result.Key, result.Exception);
                                    Error error = new Error(result.Exception);
                                    m_dictionary[result.Key] = new CacheEntry(error);
                                    SetKey(result.Key, default(TValue), error);
                                }
                            }
                        }
                        else
                        {
                            m_dictionary[result.Key] = new CacheEntry(result.Value);
                            SetKey(result.Key, result.Value, null);
                        }
                    }
                }
                // This wakes threads waiting on the m_dictionary monitor, such as the wait in
                // GetValues, so they re-check their keys after this batch.
                Monitor.PulseAll(m_dictionary);
            }
        }

        /// <summary>
        /// Set an exception corresponding to a particular key.
        /// </summary>
        /// <param name="key">Key of exception to add.</param>
        /// <param name="ex">Exception to add.</param>
        /// <remarks>If the key is not in the dictionary, an exception is thrown.</remarks>
        public void SetException(TKey key, Exception ex)
        {
            lock (m_dictionary)
            {
                CacheEntry entry;
                if (!m_dictionary.TryGetValue(key, out entry))
                {
                    throw new Exception("Key not found");
                }
                SetException(key, entry, ex);
                Monitor.PulseAll(m_dictionary);
            }
        }
        
        /// <summary>
        /// Just push an exception into the dictionary, don't worry about whether caller asked for the value.
        /// Used when speculatively fetching names we don't know yet.
        /// </summary>
        /// <param name="key">Key to add exception for.</param>
        /// <param name="error">Exception to store in the cache.</param>
        /// <remarks>Caller must pulse.</remarks>
        public void AddException(TKey key, Error error)
        {
            lock (m_dictionary)
            {
                // This replaces any existing entry, including a locked placeholder, and sets no
                // pulse. Waiters wake only when the caller pulses.
                m_dictionary[key] = new CacheEntry(error);
                SetKey(key, default(TValue), error);
            }
        }

        /// <summary>
        /// Set a value if doing so doesn't clobber a blocked read.
        /// </summary>
        /// <param name="key">Key to set.</param>
        /// <param name="value">Value to set.</param>
        /// <returns>True if value was set.</returns>
        public bool SetValueIfUnlocked(TKey key, TValue value)
        {
            lock (m_dictionary)
            {
                CacheEntry entry;
                if (!m_dictionary.TryGetValue(key, out entry))
                {
                    // A new key gets an unlocked entry, so later readers use it until it goes
                    // stale.
                    m_dictionary[key] = new CacheEntry(value);
                    SetKey(key, value, null);
                    return true;
                }

                // An entry locked by a pending fetch is left alone, so the fetched result wins
                // over this write.
                if (!entry.SetValueIfUnlocked(value))
                    return false;
                SetKey(key, value, null);
                return true;
            }
        }

        #endregion

        #region IDictionary implementation

        /// <summary>
        /// Class constructor.
        /// </summary>
        public CacheDictionary()
        {
            m_dictionary = new Dictionary<TKey, CacheEntry>();
        }

        /// <summary>
        /// Drops every entry.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Subclasses release what they keep the entries in before the entries are dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Clear();
        }

        /// <summary>
        /// Provide read access to the number of keys in the cache.
        /// </summary>
        public int Count
        {
            get
            {
                lock (m_dictionary)
                {
                    return m_dictionary.Count;
                }
            }
        }

        /// <summary>
        /// This dictionary is not read-only.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Dictionary indexer.  This method is thread-safe.  Find the
        /// entry, if not present, add a new entry.  Return the result.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TValue this[TKey key]
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                lock (m_dictionary)
                {
                    CacheEntry entry;
                    if (!m_dictionary.TryGetValue(key, out entry))
                    {
                        // Key not found
                        m_dictionary[key] = new CacheEntry(value);
                        SetKey(key, value, null);
                        return;
                    }
                    else
                    {
                        // The same rule as in SetValues applies: an existing entry must be
                        // write-locked, or SetValue throws when it unlocks.
                        entry.SetValue(value);
                        SetKey(key, value, null);
                    }

                    Monitor.PulseAll(m_dictionary);
                }
            }
        }

        /// <summary>
        /// Get a list of keys.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                lock (m_dictionary)
                {
                    return m_dictionary.Keys;
                } 
            }
        }

        /// <summary>
        /// Get a list of values.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Add a value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(TKey key, TValue value)
        {
            lock (m_dictionary)
            {
                if (m_dictionary.ContainsKey(key))
                {
                    // Unlike the indexer, Add refuses to overwrite an existing key.
                    throw new ArgumentException("Dictionary already contains value", "key");
                }
                m_dictionary[key] = new CacheEntry(value);
                SetKey(key, value, null);
            }
        }

        /// <summary>
        /// Add a KeyValuePair.
        /// </summary>
        /// <param name="item"></param>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Clear the cache, but not with write-lock values.
        /// </summary>
        public void Clear()
        {
            lock (m_dictionary)
            {
                var list = new List<TKey>();
                foreach (KeyValuePair<TKey, CacheEntry> pair in m_dictionary)
                {
                    if (!pair.Value.IsWriteLocked)
                    {
                        list.Add(pair.Key);
                    }
                }
                foreach (TKey key in list)
                {
                    // Removal goes through RemoveKey so subclasses can clean up, as in CleanCache.
                    RemoveKey(key);
                }
            }
        }

        /// <summary>
        /// Is an item contained in the cache?
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Is a key contained in the cache?
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(TKey key)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Remove an item from the cache.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Remove(item.Key);
        }

        /// <summary>
        /// Remove an item from the cache.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Remove(TKey key)
        {
            lock (m_dictionary)
            {
                CacheEntry entry;
                // A write-locked entry is not removed, and false is returned as if the key were
                // absent.
                if (m_dictionary.TryGetValue(key, out entry) && !entry.IsWriteLocked)
                {
                    RemoveKey(key);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Try to get a value from the cache.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (m_dictionary)
            {
                CacheEntry entry;
                if (m_dictionary.TryGetValue(key, out entry))
                {
                    // TimeSpan.MaxValue makes every entry count as fresh, so this never claims an
                    // entry for update. A pending placeholder or a cached error throws instead of
                    // returning false.
                    return entry.TryGetValue(TimeSpan.MaxValue, out value);
                }
                value = default(TValue);
                return false;
            }
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Called when a key will be removed from the cache.  Used by subclasses
        /// to clean up.
        /// </summary>
        /// <param name="key"></param>
        protected virtual void RemoveKey(TKey key)
        {
            m_dictionary.Remove(key);
        }

        /// <summary>
        /// Called (with the lock held) when a key gets a value, or an error (then the value is the
        /// default).  Used by subclasses that keep the entries elsewhere too.
        /// </summary>
        protected virtual void SetKey(TKey key, TValue value, Error error)
        {
        }

        /// <summary>
        /// Check if any of the keys has a write in progress.
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="maximumAge"></param>
        /// <returns></returns>
        private bool UpdateInProgress(IEnumerable<TKey> keys, TimeSpan maximumAge)
        {
            foreach (TKey key in keys)
            {
                CacheEntry entry;
                // A key with no entry does not cause a wait. GetValues then adds a placeholder for
                // it.
                if (m_dictionary.TryGetValue(key, out entry) && (entry.WaitNeeded(maximumAge)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set an exception for the given entry.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cacheEntry">Entry to add exception to.</param>
        /// <param name="ex">Exception to store in the cache.</param>
        /// <remarks>Caller must pulse.</remarks>
        private void SetException(TKey key, CacheEntry cacheEntry, Exception ex)
        {
            // Don't put disconnect exceptions in the cache
            if (ex is DisconnectedException || AgentSettings.SkipNegativeCache)
            {
                Log.Verbose("Ignore disconnected or (skip negative cache) exception for cache entry: {0} : {1}", key, ex);
                
                // An entry that already holds data keeps its old value or error and is only
                // unlocked. Its clock keeps running, so the data stays as stale as it was.
                if (cacheEntry.HasValue || cacheEntry.Error != null)
                {
                    // Someone must have called SetException before, just unlock
                    cacheEntry.Unlock();
                }
                else
                {
                    // do not cache negative case, remove key placeholder
                    m_dictionary.Remove(key);
                }
            }
            else
            {
                Log.Verbose("Set normal exception for cache entry: {0} : {1}", key, ex);
                // This unlocks the entry as well, so the entry must still be write-locked here.
                cacheEntry.SetException(new Error(ex));
                SetKey(key, default(TValue), cacheEntry.Error);
            }
        }
        #endregion

        #region CacheEntry

        ///<summary>Wrapper that stores a cached value or error together with an age counter.</summary>
        private class CacheEntry
        {
            private bool m_hasValue;
            private TValue m_value;
            private Error m_error;
            private Stopwatch m_ageStopwatch;
            private bool m_isWriteLocked;

            /// <summary>
            /// Class constructor.  Sets new time to now.
            /// </summary>
            /// <param name="value"></param>
            public CacheEntry(TValue value)
            {
                m_hasValue = true;
                m_value = value;
                m_error = null;
                m_ageStopwatch = Stopwatch.StartNew();
                m_isWriteLocked = false;
            }

            /// <summary>
            /// Class constructor.  Sets new time to now.
            /// </summary>
            /// <param name="error"></param>
            public CacheEntry(Error error)
            {
                m_hasValue = false;
                m_value = default(TValue);
                // A failed lookup gets its own age, so negative entries fall out of freshness
                // after maximumAge just as values do.
                m_error = error;
                m_ageStopwatch = Stopwatch.StartNew();
                m_isWriteLocked = false;
            }

            /// <summary>
            /// Class constructor.  Sets no value.  Marks the entry locked for write.
            /// </summary>
            public CacheEntry()
            {
                // A placeholder starts locked with an unstarted stopwatch, so its Age stays zero
                // until SetValue or SetException restarts the clock. With maximumAge 5s,
                // WaitNeeded sees a fresh entry holding neither value nor error and returns true.
                // With maximumAge zero it takes the stale branch and returns the lock flag, which
                // is also true. Either way readers wait.
                m_hasValue = false;
                m_value = default(TValue);
                m_error = null;
                m_ageStopwatch = new Stopwatch();
                m_isWriteLocked = true;
            }

            /// <summary>
            /// Is there a value?
            /// </summary>
            public bool HasValue => m_hasValue;

            /// <summary>
            /// Read-only accessor.
            /// </summary>
            public TValue Value => m_value;

            /// <summary>
            /// Read-only accessor.
            /// </summary>
            public Error Error => m_error;

            /// <summary>
            /// Is the entry locked for writing?
            /// </summary>
            public bool IsWriteLocked => m_isWriteLocked;

            /// <summary>
            /// How old is this entry?
            /// </summary>
            public TimeSpan Age => m_ageStopwatch.Elapsed;

            /// <summary>
            /// Get the value if it is fresh enough; otherwise lock the entry for an update.
            /// </summary>
            /// <param name="maximumAge">The maximum age of acceptable data.</param>
            /// <param name="value">The returned value</param>
            /// <returns>True if there is a value.</returns>
            /// <exception cref="Exception">If the entry holds an error or an update is pending.</exception>
            public bool TryGetValue(TimeSpan maximumAge, out TValue value)
            {
                // The comparison is strict. With maximumAge 5s, an entry aged exactly 5s counts as
                // stale, and a maximumAge of zero makes every entry stale.
                if (Age < maximumAge)
                {
                    // The entry should be fresh.
                    if (m_hasValue)
                    {
                        value = m_value;
                        return true;
                    }
                    else if (m_error != null)
                    {
                        throw m_error.Exception;
                    }
                    else if (!m_isWriteLocked)
                    {
                        throw new Exception("No value, no exception, and no pending write on cache entry");
                    }
                    else
                    {
                        throw new Exception("Update of value is pending");
                    }
                }
                else
                {
                    // The entry is too old.
                    if (m_isWriteLocked)
                    {
                        // method may be called in Cache_MT case, so can have two requests in parallel
                        // however it should be rare case, so we just throw exception here for now
                        // it has been safe, for we one pending call will fail, i.e. this sub request will fail in high CPU case
                        throw new Exception("Update of value is pending");
                    }
                    else
                    {
                        // fail to get value, lock it, wait thread to update it
                        m_isWriteLocked = true;
                        value = default(TValue);
                        return false;
                    }
                }
            }

            /// <summary>
            /// Determine if the caller should wait on a write lock before reading the entry.
            /// </summary>
            /// <param name="maximumAge">Maximum acceptable age.</param>
            /// <returns></returns>
            public bool WaitNeeded(TimeSpan maximumAge)
            {
                if (Age < maximumAge)
                {
                    // We have fresh data, return true if there is neither an error nor a value.
                    return !m_hasValue && m_error == null;
                }
                else
                {
                    // We have stale data.  Wait if the data is being updated.
                    return m_isWriteLocked;
                }
            }

            /// <summary>
            /// Set the value in the entry.
            /// </summary>
            /// <param name="value"></param>
            public void SetValue(TValue value)
            {
                Unlock();
                m_hasValue = true;
                m_value = value;
                m_error = null;
                // Reset followed by Start restarts the age at zero, so the new data is fresh for
                // the full maximumAge.
                m_ageStopwatch.Reset();
                m_ageStopwatch.Start();
            }

            /// <summary>
            /// Set an exception in the entry.
            /// </summary>
            /// <param name="error"></param>
            public void SetException(Error error)
            {
                Unlock();
                m_hasValue = false;
                m_value = default(TValue);
                m_error = error;
                m_ageStopwatch.Reset();
                m_ageStopwatch.Start();
            }

            /// <summary>
            /// Set a value if the entry is not write-locked.
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool SetValueIfUnlocked(TValue value)
            {
                // This path never calls Unlock, so it cannot throw on an unlocked entry the way
                // SetValue does.
                if (m_isWriteLocked)
                {
                    return false;
                }
                m_hasValue = true;
                m_value = value;
                m_error = null;
                m_ageStopwatch.Reset();
                m_ageStopwatch.Start();
                return true;
            }

            /// <summary>
            /// Unlock and entry.
            /// </summary>
            public void Unlock()
            {
                if (!m_isWriteLocked)
                {
                    // This guarantees that a pending write is released only once. Any set that
                    // goes through Unlock on an unlocked entry fails here.
                    throw new Exception("Cache entry is already unlocked");
                }
                m_isWriteLocked = false;
            }

            /// <summary>
            /// ToString method.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // We are explicitly trying to be safe.
                return SafeFormat.Format("(HasValue={0}, Value={1}, Exception={2}, Age={3}, WriteLocked={4})",
                                         m_hasValue, (m_value == null) ? "<none>" : m_value.ToString(), (m_error == null) ? "<none>" : m_error.ToString(), Age,
                                         m_isWriteLocked);
            }
        }

        #endregion
    }
}
