using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// A dictionary that remembers when each value was stored, so values older than an age can be
    /// taken out (the run-as sessions a client never ended).
    /// </summary>
    public class AgingDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, DateTime> m_stored = new Dictionary<TKey, DateTime>();

        public new TValue this[TKey key]
        {
            get { return base[key]; }
            set
            {
                base[key] = value;
                m_stored[key] = DateTime.UtcNow;
            }
        }

        public new void Add(TKey key, TValue value)
        {
            base.Add(key, value);
            m_stored[key] = DateTime.UtcNow;
        }

        public new bool Remove(TKey key)
        {
            m_stored.Remove(key);
            return base.Remove(key);
        }

        public new void Clear()
        {
            m_stored.Clear();
            base.Clear();
        }

        /// <summary>
        /// Removes and returns the values stored longer ago than the age.
        /// </summary>
        public List<TValue> Clean(TimeSpan age)
        {
            DateTime limit = DateTime.UtcNow - age;
            var oldKeys = m_stored.Where(entry => entry.Value < limit).Select(entry => entry.Key).ToList();
            var oldValues = new List<TValue>();
            foreach (TKey key in oldKeys)
            {
                TValue value;
                if (TryGetValue(key, out value))
                    oldValues.Add(value);
                Remove(key);
            }
            return oldValues;
        }
    }
}
