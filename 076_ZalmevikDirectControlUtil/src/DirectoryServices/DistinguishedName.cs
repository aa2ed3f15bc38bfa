using System;
using System.DirectoryServices;
using Zalmevik.DirectControl.Util.AD;

namespace Zalmevik.DirectControl.Util.DirectoryServices
{
    /// <summary>
    /// Represents a distinguished name of the directory object.
    /// </summary>
    public class DistinguishedName
    {
        private const string ATTRIBUTE_DN = "distinguishedName";
        private string m_dn;
        private CanonicalName m_canonicalName;
        private DistinguishedName m_parentDN;

        /// <summary>
        /// Instances come only from the two CreateInstance overloads.
        /// </summary>
        private DistinguishedName()
        {
        }

        /// <summary>
        /// Reads the entry's distinguishedName attribute; a missing value leaves m_dn null.
        /// </summary>
        internal static DistinguishedName CreateInstance(DirectoryEntry de)
        {
            DistinguishedName dn = new DistinguishedName();
            dn.m_dn = (string)
                DirectoryEntryEx.GetProperties(de, ATTRIBUTE_DN).Value;
            return dn;
        }

        /// <summary>
        /// The string is stored as given, without parsing or validation.
        /// </summary>
        internal static DistinguishedName CreateInstance(string dn)
        {
            DistinguishedName o = new DistinguishedName();
            o.m_dn = dn;
            return o;
        }

        /// <summary>
        /// Gets CanonicalName object of this <see cref="DistinguishedName"/> object.
        /// </summary>
        public CanonicalName CanonicalName
        {
            get
            {
                if (m_canonicalName == null)
                {
                    m_canonicalName = CanonicalName.CreateInstanceFromDN(m_dn);
                }
                return m_canonicalName;
            }
        }

        /// <summary>
        /// Gets DistinguishedName of the parent object of this
        /// <see cref="DistinguishedName"/> object.
        /// </summary>
        public DistinguishedName ParentDN
        {
            get
            {
                if (m_parentDN == null)
                {
                    // Drops the first RDN at the first comma, so "CN=a,OU=b,DC=c" gives
                    // "OU=b,DC=c". A DN with no comma has no second part, and indexing [1] throws
                    // IndexOutOfRangeException.
                    string dn = m_dn.Split(new char[]{','}, 2)[1];
                    m_parentDN = DistinguishedName.CreateInstance(dn);
                }
                return m_parentDN;
            }
        }

        /// <summary>
        /// Returns the distinuished name formated as a string.
        /// </summary>
        /// <returns>
        /// Formated string of <see cref="DistinguishedName"/> object.
        /// </returns>
        public override string ToString()
        {
            return m_dn;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/>
        /// is equal to the current <see cref="DistinguishedName"/> object.
        /// </summary>
        /// <param name="obj">
        /// The <see cref="System.Object"/> to compare with the current
        /// <see cref="DistinguishedName"/> object.</param>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <c>true</c> if the specified object is equal to
        /// the current <see cref="DistinguishedName"/> object.
        /// </item>
        /// <item>
        /// <c>false</c> if the specified object is not equal to
        /// the current <see cref="DistinguishedName"/> object.
        /// </item>
        /// </list>
        /// </returns>
        public override Boolean Equals(Object obj)
        {
            DistinguishedName o = obj as DistinguishedName;
            // Comparison is ordinal and case-sensitive, so "CN=a,DC=b" and "cn=a,dc=b" are not
            // equal.
            return (o != null && m_dn.Equals(o.m_dn));
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="DistinguishedName"/> object.
        /// </returns>
        public override int GetHashCode()
        {
            return m_dn.GetHashCode();
        }
    }
}
