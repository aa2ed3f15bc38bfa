/*
 * Represents a directory naming context built from a crossRef object's attributes. It keeps the
 * context's name, DNS root and trust-parent DN as strings, and looks up directory objects only
 * when asked. CreateInstance hands domain crossRefs to ADDomain and builds a plain instance from
 * the three attributes otherwise. DirectoryObject and Parent then resolve and cache the root
 * object and the parent context through the shared DirectoryService. Dispose releases those cached
 * objects, and serialization writes every field under fixed keys that the deserialization
 * constructor reads back.
 */
using System;
using System.Text;
using System.DirectoryServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// A directory naming context, described by its crossRef object.
    /// </summary>
    [Serializable]
    public class NamingContext : IDisposable, ISerializable
    {
        #region "Fields"

        private DirectoryService m_ds;
        private string m_ncName;
        private string m_dnsRoot;
        /// <summary>
        /// Null or empty means there is no parent to resolve, so Parent returns null.
        /// </summary>
        protected string m_trustParentDN;
        /// <summary>
        /// These two fields are filled lazily by DirectoryObject and Parent, and this instance owns
        /// them: Dispose(true) disposes both.
        /// </summary>
        private DirectoryObject m_rootObj;
        private NamingContext m_parent;
        private bool m_hasDisposed;

        #endregion

        #region "Constructors and Destructors"
        protected NamingContext(
            DirectoryService ds, string ncName, string dnsRoot,
            string trustParentDN)
        {
            m_ds = ds;
            m_ncName = ncName;
            m_dnsRoot = dnsRoot;
            m_trustParentDN = trustParentDN;
        }

        /// <summary>
        /// The domain check comes first so that domain crossRefs get ADDomain's instance. Only
        /// other crossRefs are built directly from their name, DNS root and trust-parent
        /// attributes.
        /// </summary>
        internal static NamingContext CreateInstance(DirectoryService ds, DirectoryObject crossRef)
        {
            NamingContext namingContext;
            if (ADDomain.IsDomain(crossRef))
            {
                namingContext = ADDomain.CreateInstance(ds, crossRef);
            }
            else
            {
                string ncName = (string) crossRef.Properties[AttributeType.NCName];
                string dnsRoot = (string) crossRef.Properties[AttributeType.DnsRoot];
                string trustParent = (string) crossRef.Properties[AttributeType.TrustParent];

                namingContext = new NamingContext(ds, ncName, dnsRoot, trustParent);
            }

            return namingContext;
        }
        
        protected bool HasDisposed
        {
            get { return m_hasDisposed; }
        }

        /// <summary>
        /// The flag is set even on the finalizer path, so a later Dispose(true) will not dispose
        /// the cached objects. The lock keeps concurrent calls from disposing twice.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            lock (this)
            {
                if (!m_hasDisposed)
                {
                    if (isDisposing)
                    {
                        // Free other state (managed objects). 
                        if (m_rootObj != null)
                        {
                            m_rootObj.Dispose();
                        }
                        // Disposing the cached parent cascades up the chain, since each parent
                        // disposes its own cached parent in turn.
                        if (m_parent != null)
                        {
                            m_parent.Dispose();
                        }
                    }
                }
                m_hasDisposed = true;
            }
        }

        ~NamingContext()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region "ISerializable"
        /// <summary>
        /// The keys read here must match those written in GetObjectData exactly; renaming one on
        /// either side breaks round-tripping.
        /// </summary>
        protected NamingContext(
            SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            m_ds = (DirectoryService)info.GetValue(
                "NamingContext::m_ds", typeof(DirectoryService));
            m_ncName = info.GetString("NamingContext::m_ncName");
            m_dnsRoot = info.GetString("NamingContext::m_dnsRoot");
            m_trustParentDN = info.GetString("NamingContext::m_trustParentDN");
            m_hasDisposed = info.GetBoolean("NamingContext::m_hasDisposed");
            m_rootObj = (DirectoryObject)info.GetValue(
                "NamingContext::m_rootObj", typeof(DirectoryObject));
            m_parent = (NamingContext)info.GetValue(
                "NamingContext::m_parent", typeof(NamingContext));
        }
        
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public virtual void GetObjectData(
            SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // m_ds is written under its runtime type, which requires it to be set before
            // serializing.
            info.AddValue(
                "NamingContext::m_ds", m_ds, m_ds.GetType());
            info.AddValue(
                "NamingContext::m_ncName", m_ncName);
            info.AddValue(
                "NamingContext::m_dnsRoot", m_dnsRoot);
            info.AddValue(
                "NamingContext::m_trustParentDN", m_trustParentDN);
            info.AddValue(
                "NamingContext::m_hasDisposed", m_hasDisposed);
            // The root object and parent are written even when never resolved, in which case they
            // are null and stay lazy after deserialization.
            info.AddValue(
                "NamingContext::m_rootObj", m_rootObj, typeof(DirectoryObject));
            info.AddValue(
                "NamingContext::m_parent", m_parent, typeof(NamingContext));
        }
        #endregion

        #region "Properties and Methods"

        public DirectoryService DirectoryService
        {
            get { return m_ds; }
        }

        protected string DnsRoot
        {
            get { return m_dnsRoot; }
        }

        public virtual DirectoryObject DirectoryObject
        {
            get
            {
                if (m_rootObj == null)
                {
                    // First access looks up the root object from the naming context's name; later
                    // calls return the same cached instance.
                    m_rootObj = m_ds.GetDirectoryObject(DistinguishedName.Get(m_ncName));
                }

                return m_rootObj;
            }
        }

        public virtual string NCName
        {
            get { return m_ncName; }
        }

        public virtual NamingContext Parent
        {
            get
            {
                // Resolution only happens while no parent is cached and a trust-parent DN exists.
                // If the lookup yields null, m_parent stays null and the next access tries again.
                if ((m_parent == null) && !String.IsNullOrEmpty(m_trustParentDN))
                {
                    // The looked-up crossRef is disposed when the using block ends, so the context
                    // created from it must not depend on it afterwards.
                    using (DirectoryObject trustParent = m_ds.GetDirectoryObject(
                        DistinguishedName.Get(m_trustParentDN)))
                    {
                        if (trustParent != null)
                        {
                            m_parent = CreateInstance(m_ds, trustParent);
                        }
                    }
                }
 
                return m_parent;
            }
        }

        public override string ToString()
        {
            return NCName;
        }

        public override bool Equals(object obj)
        {
            bool isEqual = false;

            NamingContext nc = obj as NamingContext;
            if (nc != null)
            {
                // string.Equals is ordinal and case-sensitive, so "DC=a" and "dc=a" are different
                // contexts. This matches GetHashCode, which also uses NCName alone.
                isEqual = NCName.Equals(nc.NCName);
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            return NCName.GetHashCode();
        }

        #endregion
    }
}
