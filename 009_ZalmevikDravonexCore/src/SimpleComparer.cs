namespace Zalmevik.Dravonex.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A simple IEqualityComparer<T> implementation which relies on the
    /// equality implementation of a specific field.
    /// </summary>
    /// <typeparam name="T">The type that should be compared</typeparam>
    /// <typeparam name="Tid">The type of the comparison field</typeparam>
    public class SimpleComparer<T, Tid> : IEqualityComparer<T>
        where Tid : class
    {
        protected Func<T, Tid> m_idfunc;
        /// <summary>
        /// Keys must not change while an item sits in a hash set or dictionary that uses this
        /// comparer.
        /// </summary>
        public SimpleComparer(Func<T, Tid> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            // The passed function is used to extract the comparison key.
            // It seems a bit complicated, but greatly simplifies the creation of comparers
            // for future developers (passing a simple lambda instead of writing a full class)
            m_idfunc = func;
        }

        /// <summary>
        /// The key function is called on x and y directly, so it must accept every value compared,
        /// including null if callers pass it. Two null keys are equal; a single null key is not.
        /// </summary>
        public bool Equals(T x, T y)
        {
            Tid vx = m_idfunc(x);
            Tid vy = m_idfunc(y);

            if (vx == null && vy == null)
            {
                return true;
            }

            if (vx == null)
            {
                return false;
            }

            // Relies on the key type's own Equals, which must agree with its GetHashCode for
            // hash-based collections.
            if (vx.Equals(vy))
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(T obj)
        {
            // A null object and a null key both hash to 0. The key function is not called for a
            // null object.
            if (obj == null)
            {
                return 0;
            }

            Tid key = m_idfunc(obj);

            if (key != null)
            {
                return key.GetHashCode();
            }

            return 0;
        }

        public static IEqualityComparer<T> GetComparer(Func<T, Tid> func)
        {
            return new SimpleComparer<T, Tid>(func);
        }
    }
}
