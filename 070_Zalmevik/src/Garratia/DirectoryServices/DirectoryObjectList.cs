using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// The objects a search over several naming contexts found, gathered in one list; disposing
    /// it disposes them.
    /// </summary>
    public class DirectoryObjectList : List<DirectoryObject>, IDirectoryObjectCollection
    {
        public DirectoryObject GetOne()
        {
            return Count > 0 ? this[0] : null;
        }

        public DirectoryObject FirstOne()
        {
            return GetOne();
        }

        public DirectoryObject FirstOne(bool useOnlyCachedValues)
        {
            return GetOne();
        }

        public void Dispose()
        {
            foreach (DirectoryObject obj in this)
            {
                obj.Dispose();
            }
        }
    }
}
