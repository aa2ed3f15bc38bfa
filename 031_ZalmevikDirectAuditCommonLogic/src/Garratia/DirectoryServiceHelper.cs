// Zalmevik.Garratia (070) helper that 003 calls and 070 does not hold yet.
using System.Collections;
using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Searches that span a whole directory service (every domain of a forest).
    /// </summary>
    public static class DirectoryServiceHelper
    {
        public static IDirectoryObjectCollection Find(DirectoryService ds, SearchFilter filter, params AttributeType[] propertiesToLoad)
        {
            return new DirectoryObjectList(ds.Find(filter, propertiesToLoad));
        }

        /// <summary>
        /// The objects found, owned by the collection (disposed with it).
        /// </summary>
        private class DirectoryObjectList : IDirectoryObjectCollection
        {
            private readonly List<DirectoryObject> m_objects;

            public DirectoryObjectList(IEnumerable<DirectoryObject> objects)
            {
                m_objects = new List<DirectoryObject>(objects);
            }

            public int Count
            {
                get { return m_objects.Count; }
            }

            public DirectoryObject GetOne()
            {
                return FirstOne();
            }

            public DirectoryObject FirstOne()
            {
                return m_objects.Count == 0 ? null : m_objects[0];
            }

            public DirectoryObject FirstOne(bool useOnlyCachedValues)
            {
                return FirstOne();
            }

            public IEnumerator<DirectoryObject> GetEnumerator()
            {
                return m_objects.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Dispose()
            {
                foreach (DirectoryObject obj in m_objects)
                {
                    obj.Dispose();
                }
                m_objects.Clear();
            }
        }
    }
}
