using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Dravonex.Data
{
    /// <summary>
    /// Compares two entities by content: the same property names (apart from the ignored ones)
    /// with equal values, nested entities and lists compared the same way.
    /// </summary>
    public class DataEntityEquater : IEqualityComparer<DataEntity>
    {
        private readonly HashSet<string> m_ignored;

        public DataEntityEquater() : this(new string[0])
        {
        }

        public DataEntityEquater(IEnumerable<string> ignoredProperties)
        {
            m_ignored = new HashSet<string>(ignoredProperties ?? new string[0]);
        }

        public bool Equals(DataEntity x, DataEntity y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            var xNames = x.PropertyNames.Where(n => !m_ignored.Contains(n)).ToList();
            var yNames = y.PropertyNames.Where(n => !m_ignored.Contains(n)).ToList();
            if (xNames.Count != yNames.Count || xNames.Except(yNames).Any())
                return false;
            return xNames.All(n => ValuesEqual(x.Properties[n], y.Properties[n]));
        }

        private bool ValuesEqual(object a, object b)
        {
            if (a is DataEntity || b is DataEntity)
                return Equals(a as DataEntity, b as DataEntity);
            if (a is IEnumerable && b is IEnumerable && !(a is string) && !(b is string))
            {
                var aItems = ((IEnumerable)a).Cast<object>().ToList();
                var bItems = ((IEnumerable)b).Cast<object>().ToList();
                return aItems.Count == bItems.Count && aItems.Zip(bItems, ValuesEqual).All(e => e);
            }
            return object.Equals(a, b);
        }

        public int GetHashCode(DataEntity obj)
        {
            return obj == null ? 0 : obj.PropertyNames.Where(n => !m_ignored.Contains(n)).Count();
        }
    }
}
