using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// A directory reached through one server with one set of credentials (none: the caller's
    /// own). It hands out DirectoryObjects by DN, SID, GUID or canonical name, and knows the
    /// naming contexts and schema of that directory.
    /// </summary>
    [Serializable]
    public abstract class DirectoryService : IDisposable, ISerializable
    {
        private string m_server;
        private string m_userName;
        private string m_password;
        [NonSerialized]
        private Server m_boundServer;
        [NonSerialized]
        private List<NamingContext> m_namingContexts;
        [NonSerialized]
        private DirectorySchema m_schema;
        private bool m_hasDisposed;

        protected DirectoryService(string server, string userName, string password)
        {
            m_server = server;
            m_userName = userName;
            m_password = password;
        }

        protected DirectoryService(SerializationInfo info, StreamingContext context)
        {
            m_server = info.GetString("DirectoryService::m_server");
            m_userName = info.GetString("DirectoryService::m_userName");
            m_password = info.GetString("DirectoryService::m_password");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DirectoryService::m_server", m_server);
            info.AddValue("DirectoryService::m_userName", m_userName);
            info.AddValue("DirectoryService::m_password", m_password);
        }

        /// <summary>
        /// The server as given; null or empty binds serverless.
        /// </summary>
        public string Server
        {
            get { return m_server; }
        }

        public string UserName
        {
            get { return m_userName; }
        }

        public string Password
        {
            get { return m_password; }
        }

        protected Server BoundServer
        {
            get
            {
                if (m_boundServer == null)
                {
                    m_boundServer = new ActiveDirectory.DomainController(this, m_server);
                }
                return m_boundServer;
            }
        }

        /// <summary>
        /// DNS host name of the server this service is bound to.
        /// </summary>
        public virtual string ServerHostName
        {
            get { return BoundServer.ServerHostName; }
        }

        /// <summary>
        /// True once the bound server's root DSE has been read.
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                try
                {
                    return !string.IsNullOrEmpty(BoundServer.ServerHostName);
                }
                catch (Exception e)
                {
                    ZalmevikException.RethrowTerminationException(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Binds now, so a wrong server or credential fails here.
        /// </summary>
        public virtual void Connect()
        {
            string host = BoundServer.ServerHostName;
            Log.Verbose("Connected to directory server '{0}'", host);
        }

        /// <summary>
        /// Binds again as the given user: what was read with the earlier credentials is dropped.
        /// </summary>
        public virtual void Connect(string userName, string password)
        {
            m_userName = userName;
            m_password = password;
            if (m_boundServer != null)
            {
                m_boundServer.Dispose();
                m_boundServer = null;
            }
            m_namingContexts = null;
            m_schema = null;
            Connect();
        }

        public virtual Server GetServer(string serverName)
        {
            return new ActiveDirectory.DomainController(this, serverName);
        }

        internal DirectoryObject RootDse
        {
            get { return BoundServer.RootDse; }
        }

        /// <summary>
        /// Every naming context listed under the configuration's Partitions container.
        /// </summary>
        public virtual ICollection<NamingContext> NamingContexts
        {
            get
            {
                if (m_namingContexts == null)
                {
                    List<NamingContext> list = new List<NamingContext>();
                    string partitions = "CN=Partitions," + (string)RootDse.Properties[AttributeType.ConfigurationNamingContext];
                    using (DirectoryObject container = GetDirectoryObject(DistinguishedName.Get(partitions)))
                    {
                        if (container != null)
                        {
                            using (IDirectoryObjectCollection crossRefs = container.Find(SearchScope.OneLevel,
                                SearchFilter.And(SearchFilter.IsClass(ClassType.CrossRef), SearchFilter.Present(AttributeType.NCName)),
                                AttributeType.NCName, AttributeType.DnsRoot, AttributeType.TrustParent, AttributeType.NetBiosName, AttributeType.SystemFlags))
                            {
                                foreach (DirectoryObject crossRef in crossRefs)
                                {
                                    list.Add(NamingContext.CreateInstance(this, crossRef));
                                }
                            }
                        }
                    }
                    m_namingContexts = list;
                }
                return m_namingContexts;
            }
        }

        /// <summary>
        /// The schema read from the schema naming context: every classSchema and
        /// attributeSchema object whose name this library knows.
        /// </summary>
        public virtual DirectorySchema Schema
        {
            get
            {
                if (m_schema == null)
                {
                    Dictionary<ClassType, ClassSchema> classes = new Dictionary<ClassType, ClassSchema>();
                    Dictionary<AttributeType, AttributeSchema> attributes = new Dictionary<AttributeType, AttributeSchema>();
                    string schemaNC = (string)RootDse.Properties[AttributeType.SchemaNamingContext];
                    DirectoryObject container = GetDirectoryObject(DistinguishedName.Get(schemaNC));
                    if (container != null)
                    {
                        foreach (DirectoryObject obj in container.Find(SearchScope.OneLevel, SearchFilter.Present(AttributeType.LdapDisplayName), AttributeType.LdapDisplayName, AttributeType.ObjectClass))
                        {
                            string name = (string)obj.Properties[AttributeType.LdapDisplayName];
                            ClassType cls = ClassType.Get(name);
                            AttributeType attr = AttributeType.Get(name);
                            if (obj.ClassType == ClassType.SchemaClass && cls != null && !classes.ContainsKey(cls))
                            {
                                classes.Add(cls, ClassSchema.GetClassSchema(obj));
                            }
                            else if (attr != null && !attributes.ContainsKey(attr))
                            {
                                attributes.Add(attr, AttributeSchema.GetAttributeSchema(obj));
                            }
                        }
                    }
                    m_schema = DirectorySchema.CreateInstance(classes, attributes);
                }
                return m_schema;
            }
        }

        public virtual AttributeType GetAttributeType(string name)
        {
            return AttributeType.Get(name);
        }

        public virtual ICollection<AttributeType> GetAttributeTypes()
        {
            return AttributeType.GetAttributes();
        }

        public virtual ClassType GetClassType(string name)
        {
            return ClassType.Get(name);
        }

        public virtual DirectoryObject GetDirectoryObject(DistinguishedName dn)
        {
            return BoundServer.GetDirectoryObject(dn);
        }

        public virtual DirectoryObject GetDirectoryObject(CanonicalName canonicalName)
        {
            return BoundServer.GetDirectoryObject(canonicalName);
        }

        /// <summary>
        /// Binds &lt;GUID=...&gt; on the bound server; null when no object has the GUID.
        /// </summary>
        public virtual DirectoryObject GetDirectoryObject(Guid guid)
        {
            return Bind(SafeFormat.Format("<GUID={0}>", guid.ToString("D")));
        }

        /// <summary>
        /// Binds &lt;SID=...&gt; on the bound server; null when no object has the SID.
        /// </summary>
        public virtual DirectoryObject GetDirectoryObject(SecurityIdentifier sid)
        {
            return Bind(SafeFormat.Format("<SID={0}>", sid.Value));
        }

        public virtual DirectoryObject GetDirectoryObject(Sid sid)
        {
            return GetDirectoryObject(sid.SecurityIdentifier);
        }

        private DirectoryObject Bind(string name)
        {
            DirectoryObject obj = DirectoryObject.CreateInstance(this, BoundServer.GetADsPath(name));
            if (!obj.IsExists)
            {
                obj.Dispose();
                return null;
            }
            return obj;
        }

        /// <summary>
        /// Searches the whole of every domain naming context.
        /// </summary>
        public virtual DirectoryObjectList Find(SearchFilter filter, params AttributeType[] propertiesToLoad)
        {
            DirectoryObjectList found = new DirectoryObjectList();
            foreach (NamingContext nc in NamingContexts)
            {
                if (nc is ActiveDirectory.ADDomain && nc.DirectoryObject != null)
                {
                    foreach (DirectoryObject obj in nc.DirectoryObject.Find(SearchScope.Subtree, filter, propertiesToLoad))
                    {
                        found.Add(obj);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// As Find, with the objects' values kept from the search (no reload when read).
        /// </summary>
        public virtual DirectoryObjectList Find(SearchFilter filter, bool useOnlyCachedValues, params AttributeType[] propertiesToLoad)
        {
            DirectoryObjectList found = new DirectoryObjectList();
            foreach (NamingContext nc in NamingContexts)
            {
                if (nc is ActiveDirectory.ADDomain && nc.DirectoryObject != null)
                {
                    foreach (DirectoryObject obj in nc.DirectoryObject.Find(SearchScope.Subtree, filter, useOnlyCachedValues, propertiesToLoad))
                    {
                        found.Add(obj);
                    }
                }
            }
            return found;
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_hasDisposed)
            {
                m_hasDisposed = true;
                if (isDisposing)
                {
                    if (m_namingContexts != null)
                    {
                        foreach (NamingContext nc in m_namingContexts)
                        {
                            nc.Dispose();
                        }
                    }
                    if (m_boundServer != null)
                    {
                        m_boundServer.Dispose();
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
