using System;
using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// The older form of a security identifier, kept for the callers that still pass it; it
    /// wraps a SecurityIdentifier.
    /// </summary>
    [Serializable]
    public class Sid : IComparable<Sid>, IComparable
    {
        private readonly SecurityIdentifier m_sid;

        protected Sid(SecurityIdentifier sid)
        {
            m_sid = sid;
        }

        public static Sid Get(byte[] binaryForm)
        {
            return new Sid(new SecurityIdentifier(binaryForm, 0));
        }

        public static Sid Get(string sddlForm)
        {
            return new Sid(new SecurityIdentifier(sddlForm));
        }

        public static Sid Get(SecurityIdentifier sid)
        {
            return new Sid(sid);
        }

        public SecurityIdentifier SecurityIdentifier
        {
            get { return m_sid; }
        }

        /// <summary>
        /// The SDDL form, S-1-5-...
        /// </summary>
        public string Value
        {
            get { return m_sid.Value; }
        }

        public bool IsWellKnown(WellKnownSidType type)
        {
            return m_sid.IsWellKnown(type);
        }

        public IdentityReference Translate(Type targetType)
        {
            return m_sid.Translate(targetType);
        }

        public static explicit operator byte[](Sid sid)
        {
            byte[] binaryForm = new byte[sid.m_sid.BinaryLength];
            sid.m_sid.GetBinaryForm(binaryForm, 0);
            return binaryForm;
        }

        public int CompareTo(Sid other)
        {
            return other == null ? 1 : m_sid.CompareTo(other.m_sid);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as Sid);
        }

        public override bool Equals(object obj)
        {
            Sid other = obj as Sid;
            return other != null && m_sid.Equals(other.m_sid);
        }

        public override int GetHashCode()
        {
            return m_sid.GetHashCode();
        }

        public override string ToString()
        {
            return m_sid.Value;
        }
    }
}
