/*
 * Exposes the results of one directory search as DirectoryObjects, together with the service and
 * the property names the search loaded. It works in two modes. In live mode, m_results is set and
 * each SearchResult becomes a DirectoryObject only when enumerated. In materialized mode, reached
 * after GetObjectData or deserialization, all results sit in m_dsObjects and m_results is null.
 * Count, GetEnumerator and GetOne choose their source by whether m_dsObjects is null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.DirectoryServices;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Represents an collection of FOUND directory objects (DirectoryObject).
    /// </summary>
    [Serializable]
    public class FoundDirectoryObjects : IDirectoryObjectCollection, ISerializable
    {
        #region IEnumerable<DirectoryObject> implementation

        /// <summary>
        /// Each read of Current builds a new DirectoryObject and disposes the previous one. A
        /// yielded object is therefore valid only until the next Current read or Dispose, and
        /// reading Current twice at one position disposes the first copy.
        /// </summary>
        private class Enumerator : IEnumerator<DirectoryObject>
        {
            private FoundDirectoryObjects m_parent;
            private System.Collections.IEnumerator m_enumerator;
            private bool m_useOnlyCachedValues;
            private DirectoryObject m_current;

            public Enumerator(FoundDirectoryObjects parent, bool useOnlyCachedValues)
            {
                m_parent = parent;
                // Enumerates the parent's own SearchResultCollection instead of a copy.
                m_enumerator = m_parent.m_results.GetEnumerator();
                m_useOnlyCachedValues = useOnlyCachedValues;
            }

            private IDisposable StartDirectoryAccess(string cmd)
            {
                // Each directory call runs inside an access scope labelled with this enumerator's
                // hash code and the command, closed by the caller's using.
                return DirectoryObject.StartDirectoryAccess(string.Format("Search ({0}) [{1}]", GetHashCode(), cmd));
            }

            #region IEnumerator implementation

            public DirectoryObject Current
            {
                get
                {
                    // Stays null, and null is returned, when the underlying current item is not a
                    // SearchResult.
                    DirectoryObject element = null;

                    // dispose old object
                    if (m_current != null)
                        m_current.Dispose();

                    using (StartDirectoryAccess("current"))
                    {
                        SearchResult result = m_enumerator.Current as SearchResult;
                        if (result != null)
                        {
                            // Kept so that the next Current read or Dispose can release it.
                            m_current = DirectoryObject.CreateInstance(m_parent.m_ds, result, m_parent.m_loadedProperties, m_useOnlyCachedValues);
                            element = m_current;
                        }
                    }
                    return element;
                }
            }

            #endregion

            #region Disposable pattern implementation

            private bool m_hasDisposed;

            /// <summary>
            /// Releases the last created object and the underlying enumerator only on the explicit
            /// path. The flag is set either way.
            /// </summary>
            protected virtual void Dispose(bool isDisposing)
            {
                if (!m_hasDisposed)
                {
                    if (isDisposing)
                    {
                        if (m_current != null)
                            m_current.Dispose();

                        if (m_enumerator is IDisposable)
                            ((IDisposable)m_enumerator).Dispose();
                    }
                }
                m_hasDisposed = true;
            }

            ~Enumerator()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            #region IEnumerator<SearchResult> Members
            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            /// <summary>
            /// Advancing does not dispose the current object; that waits for the next Current read.
            /// </summary>
            public bool MoveNext()
            {
                bool ret;
                using (StartDirectoryAccess("move next"))
                {
                    ret = m_enumerator.MoveNext();
                }
                return ret;
            }

            public void Reset()
            {
                // Runs without an access scope and leaves m_current as it is.
                m_enumerator.Reset();
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Service passed to every DirectoryObject created from a result.
        /// </summary>
        private DirectoryService m_ds;
        /// <summary>
        /// Live results. Set to null once materialized and never restored by deserialization.
        /// </summary>
        private SearchResultCollection m_results;
        /// <summary>
        /// Passed to CreateInstance for live enumeration and materialization.
        /// </summary>
        private bool m_useOnlyCachedValues;

        /// <summary>
        /// Non-null only in materialized mode. It then takes over Count and enumeration.
        /// </summary>
        private List<DirectoryObject> m_dsObjects;

        #region Constructors

        /// <summary>
        /// Property names the search loaded, handed to each created DirectoryObject.
        /// </summary>
        private string[] m_loadedProperties;

        /// <summary>
        /// Represents an collection of directory objects found.
        /// </summary>
        /// <param name="ds">DirectoryService</param>
        /// <param name="results">SearchResultCollection</param>
        /// <param name="loadedProperties">Properties loaded by the search</param>
        public FoundDirectoryObjects(DirectoryService ds, SearchResultCollection results, params string[] loadedProperties)
        {
            // The public constructor always uses false for useOnlyCachedValues.
            m_ds = ds;
            m_results = results;
            m_useOnlyCachedValues = false;
            m_loadedProperties = loadedProperties;
        }

        /// <summary>
        /// Lets internal callers choose useOnlyCachedValues.
        /// </summary>
        internal FoundDirectoryObjects(DirectoryService ds, SearchResultCollection results, bool useOnlyCachedValues, params string[] loadedProperties)
        {
            m_ds = ds;
            m_results = results;
            m_useOnlyCachedValues = useOnlyCachedValues;
            m_loadedProperties = loadedProperties;
        }

        #endregion

        #region Serialize/Deserialize

        /// <summary>
        /// Only the service and the materialized list come back. m_results and m_loadedProperties
        /// stay null, and useOnlyCachedValues is false.
        /// </summary>
        protected FoundDirectoryObjects(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            m_ds = (DirectoryService)info.GetValue("FoundDirectoryObject::m_ds", typeof(DirectoryService));
            m_dsObjects = (List<DirectoryObject>)info.GetValue("FoundDirectoryObject::m_dsObjects", typeof(List<DirectoryObject>));
        }

        /// <summary>
        /// <see cref="ISerializable.GetObjectData"/>
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // enumerate results and create objects to serialize
            if (m_results != null)
            {
                // Materializes every result once. After this the instance stays in materialized
                // mode, so later Count and enumeration use the list.
                List<DirectoryObject> results = new List<DirectoryObject>();
                foreach (SearchResult result in m_results)
                {
                    results.Add(DirectoryObject.CreateInstance(m_ds, result, m_loadedProperties, m_useOnlyCachedValues));
                }
                m_dsObjects = results;
                // The live collection is released here because its results are now held as
                // objects.
                m_results.Dispose();
                m_results = null;
            }

            if (info == null)
                throw new ArgumentNullException("info");
            info.AddValue("FoundDirectoryObject::m_ds", m_ds, typeof(DirectoryService));
            info.AddValue("FoundDirectoryObject::m_dsObjects", m_dsObjects, typeof(List<DirectoryObject>));
        }

        #endregion

        #region Disposable support

        private bool m_hasDisposed;

        /// <summary>
        /// Only live results are released. DirectoryObjects held in m_dsObjects are not disposed
        /// here.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_hasDisposed)
            {
                if (isDisposing)
                {
                    if (m_results != null)
                        m_results.Dispose();
                }
            }
            m_hasDisposed = true;
        }

        ~FoundDirectoryObjects()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases allocated resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Get the first directory objec found. Return null if nothing found.
        /// This function is for ONE LEVEL search only, and will return first result found, and shouldn't be used other way.
        /// </summary>
        /// <returns></returns>
        public DirectoryObject GetOne()
        {
            // In live mode this defers to FirstOne with the collection's own flag. In materialized
            // mode it returns the first list item, or null when the list is empty.
            DirectoryObject obj = null;
            if (m_dsObjects == null)
                return FirstOne(m_useOnlyCachedValues);
            foreach (DirectoryObject directoryObject in this)
            {
                obj = directoryObject;
                break;
            }
            return obj;
        }

        /// <summary>
        /// Always asks for cached values only, whatever flag the collection was built with.
        /// </summary>
        public DirectoryObject FirstOne()
        {
            return FirstOne(true);
        }

        public DirectoryObject FirstOne(bool useOnlyCachedValues)
        {
            DirectoryObject directoryObject = null;
            // Once materialized, m_results is null, so this returns null even when objects exist;
            // GetOne covers that case.
            if (m_results != null)
            {
                foreach (SearchResult result in m_results)
                {
                    // The created object is not tracked or disposed by this collection.
                    directoryObject = DirectoryObject.CreateInstance(m_ds, result, m_loadedProperties, useOnlyCachedValues);
                    break;
                }
            }
            return directoryObject;
        }

        /// <summary>
        /// Total count of SearchResults.
        /// </summary>
        public int Count
        {
            get
            {
                // In live mode this depends on m_results, which is null after materialization, so
                // the list branch must serve that case.
                if (m_dsObjects == null)
                    return m_results.Count;
                else
                    return m_dsObjects.Count;
            }
        }

        public IEnumerator<DirectoryObject> GetEnumerator()
        {
            if (m_dsObjects == null)
            {
                // The live enumerator creates objects lazily and disposes each one as it moves on.
                return new Enumerator(this, m_useOnlyCachedValues);
            }
            else
            {
                // The list enumerator yields the same stored objects on every pass and disposes
                // none of them.
                return m_dsObjects.GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
