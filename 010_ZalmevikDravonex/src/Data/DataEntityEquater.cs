using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Dravonex.Data
{
    /// <summary>
<<<<<<< HEAD
    /// Compares two entities by content: the same property names (apart from the ignored ones)
    /// with equal values, nested entities and lists compared the same way.
=======
    /// Compares two DataEntity bags by content: the same property names (less the ignored
    /// ones) holding equal values. Nested entities and lists are compared by content too.
>>>>>>> part-10
    /// </summary>
    public class DataEntityEquater : IEqualityComparer<DataEntity>
    {
        private readonly HashSet<string> m_ignored;

<<<<<<< HEAD
        public DataEntityEquater() : this(new string[0])
=======
        public DataEntityEquater() : this(new string[] { })
>>>>>>> part-10
        {
        }

        public DataEntityEquater(IEnumerable<string> ignoredProperties)
        {
<<<<<<< HEAD
            m_ignored = new HashSet<string>(ignoredProperties ?? new string[0]);
=======
            m_ignored = new HashSet<string>(ignoredProperties ?? new string[] { });
>>>>>>> part-10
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
<<<<<<< HEAD
            if (a is DataEntity || b is DataEntity)
                return Equals(a as DataEntity, b as DataEntity);
            if (a is IEnumerable && b is IEnumerable && !(a is string) && !(b is string))
            {
                var aItems = ((IEnumerable)a).Cast<object>().ToList();
                var bItems = ((IEnumerable)b).Cast<object>().ToList();
                return aItems.Count == bItems.Count && aItems.Zip(bItems, ValuesEqual).All(e => e);
            }
            return object.Equals(a, b);
=======
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            if (a is DataEntity && b is DataEntity)
                return Equals((DataEntity)a, (DataEntity)b);
            if (!(a is string) && a is IEnumerable && !(b is string) && b is IEnumerable)
            {
                var la = ((IEnumerable)a).Cast<object>().ToList();
                var lb = ((IEnumerable)b).Cast<object>().ToList();
                return la.Count == lb.Count && la.Zip(lb, ValuesEqual).All(e => e);
            }
            return a.Equals(b);
>>>>>>> part-10
        }

        public int GetHashCode(DataEntity obj)
        {
<<<<<<< HEAD
            return obj == null ? 0 : obj.PropertyNames.Where(n => !m_ignored.Contains(n)).Count();
=======
            return obj == null ? 0 : obj.PropertyNames.Count(n => !m_ignored.Contains(n));
>>>>>>> part-10
        }
    }
}
