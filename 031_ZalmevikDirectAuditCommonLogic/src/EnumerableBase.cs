using System.Collections;
using System.Collections.Generic;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// A collection that reads its rows (TData) anew on each enumeration and hands out one item
    /// (T) for each row. A null row source enumerates as empty.
    /// </summary>
    public abstract class EnumerableBase<T, TData> : IEnumerable<T>
    {
        protected abstract T CreateItem(TData itemData);

        protected abstract IEnumerable<TData> GetInternalCollection();

        protected virtual bool MoveInternalCollection(IEnumerator<TData> enumerator)
        {
            return enumerator.MoveNext();
        }

        public IEnumerator<T> GetEnumerator()
        {
            IEnumerable<TData> collection = GetInternalCollection();
            if (collection == null)
            {
                yield break;
            }
            using (IEnumerator<TData> enumerator = collection.GetEnumerator())
            {
                while (MoveInternalCollection(enumerator))
                {
                    yield return CreateItem(enumerator.Current);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
