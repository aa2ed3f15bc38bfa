using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// An object's distinguished name (CN=...,DC=...). Like CanonicalName it wraps an
    /// ObjectName, which turns one form into the other.
    /// </summary>
    [Serializable]
    public class DistinguishedName : ISerializable
    {
        private ObjectName m_name;

        private DistinguishedName()
        {
        }

        internal static DistinguishedName CreateInstance(string dn)
        {
            DistinguishedName instance = new DistinguishedName();
            instance.m_name = ObjectName.CreateInstanceFromDN(dn);
            return instance;
        }

        public static DistinguishedName Get(string dn)
        {
            return CreateInstance(dn);
        }

        /// <summary>
        /// DNS name of the domain, from the DC= parts.
        /// </summary>
        public string Domain
        {
            get { return m_name.Domain; }
        }

        public CanonicalName CanonicalName
        {
            get { return m_name.CanonicalNameObject; }
        }

        /// <summary>
        /// The parent's name; null at a domain root.
        /// </summary>
        public DistinguishedName ParentDN
        {
            get { return m_name.ParentDistinguishedNameObject; }
        }

        public override string ToString()
        {
            return m_name.DistinguishedNameString;
        }

        /// <summary>
        /// Distinguished names compare without regard to case.
        /// </summary>
        public override bool Equals(object obj)
        {
            DistinguishedName dn = obj as DistinguishedName;
            return dn != null && string.Equals(ToString(), dn.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return ToString().ToLowerInvariant().GetHashCode();
        }

        protected DistinguishedName(SerializationInfo info, StreamingContext context)
        {
            m_name = (ObjectName)info.GetValue("DistinguishedName::m_name", typeof(ObjectName));
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DistinguishedName::m_name", m_name, typeof(ObjectName));
        }
    }
}
