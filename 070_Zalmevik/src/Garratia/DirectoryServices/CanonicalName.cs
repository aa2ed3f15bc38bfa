using System;
using System.DirectoryServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// CanonicalName represents an object's distinguishedname object. This object
    /// can be converted to DistinguishedName object. Also, you can get the distinguishedname
    /// from this object directly.
    /// 
    /// Normally, you can construct a canonicaname object from Directoryentry attribute
    /// "canonicalname". But it seems to be a better way in invokation layer.
    /// But anyway, the factory methods in ObjectName that is compatible with
    /// Directoryentry.attributes["canonicalname"]
    /// </summary>
    [Serializable]
    public class CanonicalName : ISerializable
    {
        #region external refer well-known strings

        /// <summary>
        /// The ldap object attribute name for canonicalname
        /// </summary>
        private const string ATTRIBUTE_CANONICALNAME = "canonicalName";

        #endregion external refer well-known strings

        #region local fields

        /// <summary>
        /// The member variale - represents the canonical name.
        /// </summary>
        private ObjectName m_name;

        /// <summary>
        /// The parent canonical name object
        /// </summary>
        private CanonicalName m_parent = null;

        #endregion local fields

        /// <summary>
        /// Private constructor, so client can not instantiate it directly
        /// </summary>
        private CanonicalName()
        {
        }

        /// <summary>
        /// This factory method allows client instantiate from 
        /// a canonical string
        /// e.g. corp.example/users/custom/mixedcase
        /// 
        /// Note this is the different compare to ObjectName.CreateInstance method
        /// becausde ObjectName.CreateInstance treat string as DistinguishedName form
        /// And CanonicalName treat string as CanonicalName form...
        /// 
        /// </summary>
        /// <param name="canonicalName">The canonical name string</param>
        /// <returns>The CanonicalName</returns>
        internal static CanonicalName CreateInstance(string canonicalName)
        {
            CanonicalName cn = new CanonicalName();
            cn.m_name = ObjectName.CreateInstanceFromCanonicalName(canonicalName);
            return cn;
        }

        /// <summary>
        /// This factory method allows client instantiate a canonicalname
        /// from a Directoryentry object
        /// </summary>
        /// <param name="de">The directoryentry object</param>
        /// <returns>The CanonicalName</returns>
        internal static CanonicalName CreateInstance(DirectoryEntry de)
        {
            // The canonicalName attribute must have been loaded on the entry; a missing value
            // gives a null string to the parser.
            return CreateInstance((string)de.Properties[ATTRIBUTE_CANONICALNAME].Value);
        }

        /// <summary>
        /// Get a new instance of the CanonicalName Class
        /// </summary>
        /// <param name="canonicalName">CanonicalName string of object</param>
        /// <returns>New instance of the CanonicalName Class</returns>
        public static CanonicalName Get(string canonicalName)
        {
            return CanonicalName.CreateInstance(canonicalName);
        }

        /// <summary>
        /// Factory method for client to get the distinguishedname object
        /// from this canonicalname. Note, the DistinguishedName object is
        /// guaranteed to be OK for the ADInvoker, in the runtime, the returned
        /// value are DistingushedNameLDAPV3 or DistingushedNameLDAPV2
        /// </summary>
        /// <param name="ds">The DirectoryService reference</param>
        /// <returns>The DistinguishedName object</returns>
        public DistinguishedName GetDistinguishedName(DirectoryService ds)
        {
            return m_name.GetDistinguishedNameObject(ds);
        }

        /// <summary>
        /// Domain DNS name  e.g. corp.example
        /// </summary>
        public string Domain
        {
            get { return m_name.Domain; }
        }

        /// <summary>
        /// Get the Parent Canonical Name
        /// </summary>
        public CanonicalName Parent
        {
            get
            {
                if (m_parent == null)
                {
                    Log.Trace("Begin construct parent canonical name from '{0}'...", m_name.CanonicalNameString);
                    string canonicalName = m_name.CanonicalNameString;
                    char escaper = '\\';
                    char sep = '/';
                    string parentCanonicalName = string.Empty;
                    for (int i = canonicalName.Length - 1; i >= 0; i--)
                    {
                        // The name is scanned from the end, so the parent is everything before the
                        // last unescaped separator; e.g. "corp.example/users/custom" gives
                        // "corp.example/users".
                        if (sep == canonicalName[i])
                        {
                            // A separator at index 0 or one preceded by a backslash is part of a
                            // name, not a boundary, and is skipped.
                            if (i > 0 && canonicalName[i - 1] != escaper)
                            {
                                parentCanonicalName = canonicalName.Substring(0, i);
                                Log.Trace("Parent Canonical Name: {0}", parentCanonicalName);
                                break;
                            }
                        }
                    }

                    // A parent without any separator is a domain root and needs a trailing separator
                    if (parentCanonicalName.IndexOf(sep) < 0)
                    {
                        // When the last separator was the only one, e.g. "corp.example/users"
                        // gives "corp.example", which becomes "corp.example/" so it parses as a
                        // domain root; if no separator was found the parent is just "/".
                        parentCanonicalName += sep.ToString();
                    }

                    Log.Trace("Begin construct parent canonical name from '{0}'...", m_name.CanonicalNameString);
                    // The parent is built once and cached; since the name field is not changed
                    // after creation, the cached value stays consistent.
                    m_parent = CanonicalName.Get(parentCanonicalName);
                }
                return m_parent;
            }
        }

        /// <summary>
        /// Override the ToString method. To displayt the CanonicalName
        /// </summary>
        /// <returns>The canonical name string</returns>
        public override string ToString()
        {
            return m_name.CanonicalNameString;
        }

        /// <summary>
        /// Calculate the equals for two CanonicalName objects, just use the name for equal
        /// because the parent canonical name normally is navigated by system
        /// </summary>
        /// <param name="obj">the another object</param>
        /// <returns>TRUE if equal, otherwise return FALSE</returns>
        public override bool Equals(object obj)
        {
            CanonicalName cn = obj as CanonicalName;
            // Comparison is ordinal and case-sensitive on the whole canonical string; the cached
            // parent plays no part, matching GetHashCode.
            return cn != null && m_name.CanonicalNameString.Equals(cn.m_name.CanonicalNameString);
        }

        /// <summary>
        /// Calculate the hascode
        /// </summary>
        /// <returns>The hascode</returns>
        public override int GetHashCode()
        {
            return m_name.CanonicalNameString.GetHashCode();
        }

        #region ISerializable members

        /// <summary>
        /// ISerializable constructor.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected CanonicalName(SerializationInfo info, StreamingContext context) : base()
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Only the name is serialized; the parent is rebuilt lazily after deserialization.
            this.m_name = (ObjectName)info.GetValue("CanonicalName::m_name", typeof(ObjectName));
        }

        /// <summary>
        /// This method is called when serializing this class.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue("CanonicalName::m_name", this.m_name, typeof(ObjectName));
        }

        #endregion ISerializable members
    }
}
