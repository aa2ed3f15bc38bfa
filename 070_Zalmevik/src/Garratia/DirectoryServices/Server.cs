/*
 * Represents a directory server to bind against. It builds LDAP ADsPaths from an optional server
 * name and a DN, and lazily binds RootDSE with the service's credentials. RootDSE supplies the DNS
 * host name and the highest committed USN. Object lookups build their paths from that host name,
 * so RootDSE must be reachable before any object bind. RootDSE is cached and disposed with the
 * server.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.DirectoryServices;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Constructors are protected, so instances come only from derived types.
    /// </summary>
    [Serializable]
    public class Server : ISerializable, IDisposable
    {
        #region Constructors
        protected DirectoryService m_ds;
        protected string m_server;
        /// <summary>
        /// Cached from RootDSE on first use. It is not serialized, so it is read again after
        /// deserialization.
        /// </summary>
        protected string m_serverHostName;

        /// <summary>
        /// Represents a server that is contacted when binding to a directory object.
        /// </summary>
        /// <param name="ds">DirectoryService</param>
        /// <param name="server">server value, can be null/blank for server-less bind</param>
        protected Server(DirectoryService ds, string server)
        {
            m_ds = ds;
            m_server = server;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Constructor after deserializing.
        /// </summary>
        protected Server(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // Keys use the "DomainController::" prefix and must match those written by
            // GetObjectData.
            m_ds = (DirectoryService)info.GetValue("DomainController::m_ds", typeof(DirectoryService));
            m_server = info.GetString("DomainController::m_server");
        }

        /// <summary>
        /// <see cref="ISerializable.GetObjectData"/>
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // m_ds must be non-null here, because its runtime type is read.
            info.AddValue("DomainController::m_ds", m_ds, m_ds.GetType());
            info.AddValue("DomainController::m_server", m_server);
        }
        #endregion

        #region Bind
        private const string DN_ROOT_DSE = "RootDSE";

        /// <summary>
        /// Bound on first access to RootDse and released by Dispose.
        /// </summary>
        private DirectoryObject m_rootDse;

        /// <summary>
        /// get ADsPath. "LDAP://<server>/DcName"
        /// </summary>
        /// <param name="server">null or empty server is serverless</param>
        /// <param name="objectName">DN or RootDSE</param>
        /// <returns></returns>
        private static string GetADsPath(string server, string objectName)
        {
            // '/' is escaped as well, because it separates the server part from the DN in the
            // path.
            string dn = DirectoryObject.EscapeDN(objectName, new char[] { '/' });

            string path;
            if (server == null || server.Length <= 0)
            {
                path = string.Format(CultureInfo.InvariantCulture, "LDAP://{0}", dn);
            }
            else
            {
                path = string.Format(CultureInfo.InvariantCulture, "LDAP://{0}/{1}", server, dn);
            }
            return path;
        }

        public DirectoryObject RootDse
        {
            get
            {
                if (m_rootDse == null)
                {
                    // RootDSE binds through m_server, which may be blank, using the service's
                    // credentials and Secure authentication.
                    DirectoryEntry deRootDse = DirectoryEntryHelper.GetDirectoryEntry(GetADsPath(m_server, DN_ROOT_DSE),
                                                                              m_ds.UserName, m_ds.Password,
                                                                              AuthenticationTypes.Secure);
                    m_rootDse = DirectoryObject.CreateInstance(m_ds, deRootDse);
                }
                return m_rootDse;
            }
        }

        public virtual string ServerHostName
        {
            get
            {
                // The first access triggers the RootDSE bind.
                if (m_serverHostName == null)
                    m_serverHostName = (string)RootDse.Properties[AttributeType.DnsHostName];
                return m_serverHostName;
            }
        }

        internal string GetADsPath(string objectName)
        {
            // Object paths use the host name RootDSE reports, not m_server, so even a serverless
            // Server binds objects to one specific host.
            return GetADsPath(ServerHostName, objectName);
        }

        /// <summary>
        /// Gets the directory object.
        /// </summary>
        /// <param name="objectName">DN or RootDSE</param>
        /// <returns></returns>
        internal DirectoryObject GetDirectoryObject(string objectName)
        {
            string adsPath = GetADsPath(objectName);
            return DirectoryObject.CreateInstance(m_ds, adsPath);
        }

        public virtual long HighestCommittedUsn
        {
            // Not cached here; the value is read from RootDSE's properties on each access.
            get { return (long)RootDse.Properties[AttributeType.HighestCommittedUSN]; }
        }

        public virtual NamingContext LocalNamingContext
        {
            // Base servers have no known local naming context, so derived types must override this
            // to support it.
            get { throw new NotSupportedException("Cannot get local naming context from unknown server."); }
        }

        /// <summary>
        /// Get a directory object with <see cref="CanonicalName"/>
        /// </summary>
        /// <param name="canonicalName">Name of the CNAME to bind.</param>
        /// <returns></returns>
        public virtual DirectoryObject GetDirectoryObject(CanonicalName canonicalName)
        {
            if (canonicalName == null)
            {
                throw new ArgumentNullException("canonicalName");
            }

            DistinguishedName dn = null;
            try
            {
                // A translation failure is logged as a warning and turned into a null result.
                // Other exceptions propagate.
                dn = canonicalName.GetDistinguishedName(m_ds);
            }
            catch (TranslationException te)
            {
                Log.Warning(@"Failed to translate the canonical name '{0}' to DN: {1}", canonicalName.ToString(), te.Message);
            }
            if (dn != null)
                return GetDirectoryObject(dn);
            return null;
        }

        /// <summary>
        /// Get a directory object with <see cref="DistinguishedName"/>
        /// </summary>
        /// <param name="dn">Name of the DN to bind.</param>
        public virtual DirectoryObject GetDirectoryObject(DistinguishedName dn)
        {
            if (dn == null)
            {
                throw new ArgumentNullException("dn");
            }

            DirectoryObject dirObject = GetDirectoryObject(dn.ToString());
            // An object that does not exist yields null instead of a DirectoryObject.
            if (!dirObject.IsExists)
                return null;
            return dirObject;
        }
        #endregion

        #region Disposable support
        private bool m_hasDisposed;

        ~Server()
        {
            Dispose(false);
        }

        /// <summary>
        /// Release allocated resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // The lock keeps concurrent Dispose calls from racing. RootDSE is disposed only on the
            // explicit path, but the flag is set either way.
            lock (this)
            {
                if (!m_hasDisposed)
                {
                    if (isDisposing)
                    {
                        if (m_rootDse != null)
                            m_rootDse.Dispose();
                    }
                }
                m_hasDisposed = true;
            }
        }
        #endregion
    }
}
