using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.Util.AD;

namespace Zalmevik.DirectControl.Util.DirectoryServices
{
    /// <summary>
    /// Provides methods and properties to logically navigate between objects stored in
    /// an Active Directory directory service.
    /// </summary>
    public abstract class DirectoryService : IDisposable
    {
        /// <summary>
        /// Gets the host name of the server where this <see cref="DirectoryService"/> object is connected.
        /// </summary>
        abstract public string ServerHostName { get; }

        /// <summary>
        /// Gets the collection of naming contexts of the directory service.
        /// </summary>
        abstract public ICollection<NamingContext> NamingContexts { get; }

        /// <summary>
        /// Gets the schema object of the directory service.
        /// </summary>
        abstract public Schema Schema { get; }

        /// <summary>
        /// Gets a <see cref="DirectoryObject"/> object specified by
        /// <paramref name="dn"/>.
        /// </summary>
        /// <param name="dn">
        /// Distinguished name of the directory object.
        /// </param>
        /// <returns>
        /// Directory object specified by <paramref name="dn"/>.
        /// </returns>
        abstract public DirectoryObject GetDirectoryObject(DistinguishedName dn);

        /// <summary>
        /// Gets a <see cref="DirectoryObject"/> object specified by
        /// <paramref name="guid"/>.
        /// </summary>
        /// <param name="guid">
        /// GUID of the directory object.
        /// </param>
        /// <returns>
        /// Directory object specified by <paramref name="guid"/>.
        /// </returns>
        abstract public DirectoryObject GetDirectoryObject(Guid guid);

        /// <summary>
        /// Gets a <see cref="DirectoryObject"/> object specified by
        /// <paramref name="canonicalName"/>.
        /// </summary>
        /// <param name="canonicalName">
        /// Canonical name of the directory object.
        /// </param>
        /// <returns>
        /// Directory object specified by <paramref name="canonicalName"/>.
        /// </returns>
        abstract public DirectoryObject GetDirectoryObject(CanonicalName canonicalName);

        /// <summary>
        /// Gets a <see cref="DirectoryObject"/> object specified by
        /// <paramref name="sid"/>.
        /// </summary>
        /// <param name="sid">
        /// SID of the directory object.
        /// </param>
        /// <returns>
        /// Directory object specified by <paramref name="sid"/>.
        /// </returns>
        abstract public DirectoryObject GetDirectoryObject(Sid sid);

        /// <summary>
        /// Find all of the directory object in the domain.
        /// </summary>
        /// <param name="filter">
        /// Filter options.
        /// </param>
        /// <param name="propertiesToLoad">
        /// Attribute types to load.
        /// </param>
        /// <returns>
        /// Found directory entries.
        /// </returns>
        abstract public ICollection<DirectoryObject> Find(
            SearchFilter filter,
            params SchemaAttribute.AttributeType[] propertiesToLoad);

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryService"/> class.
        /// </summary>
        /// <param name="server">
        /// specifying server name
        /// </param>
        protected internal DirectoryService(string server)
        {
            // Stored as given; Server returns it unchanged.
            m_server = server;
        }

        private readonly string m_server;

        private bool m_hasDisposed;

        /// <summary>
        /// This base holds no resources. A subclass that does should override this, release them
        /// when isDisposing is true, and call the base so m_hasDisposed is set.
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

        /// <summary>
        /// Because this finalizer exists, each instance waits for finalization unless Dispose
        /// suppresses it.
        /// </summary>
        ~DirectoryService()
        {
            // C# compiler translates the following to finalizer.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="DirectoryService"/> object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subclass members should call this first. After Dispose it throws
        /// ObjectDisposedException, named via ToString.
        /// </summary>
        protected void CheckDisposed()
        {
            if (m_hasDisposed)
            {
                throw new ObjectDisposedException(ToString());
            }
        }

        public string Server
        {
            get
            {
                return m_server;
            }
        }
    }
}
