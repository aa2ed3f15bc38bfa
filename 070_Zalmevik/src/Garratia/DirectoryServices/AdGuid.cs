using System;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// A directory object's GUID together with the DNS name of its domain, so the object can
    /// be found from any domain. Its text form is "domain/guid"; a bare GUID has no domain.
    /// </summary>
    [Serializable]
    public class AdGuid
    {
        private const char Separator = '/';
        private readonly Guid m_guid;
        private readonly string m_domainName;

        public AdGuid(Guid guid, string domainName)
        {
            m_guid = guid;
            m_domainName = domainName;
        }

        /// <summary>
        /// Parses the form ToString writes; FormatException when the GUID part is no GUID.
        /// </summary>
        public AdGuid(string text)
        {
            int pos = text.LastIndexOf(Separator);
            m_domainName = pos < 0 ? null : text.Substring(0, pos);
            m_guid = new Guid(text.Substring(pos + 1));
        }

        public Guid Guid
        {
            get { return m_guid; }
        }

        public string DomainName
        {
            get { return m_domainName; }
        }

        public override bool Equals(object obj)
        {
            AdGuid other = obj as AdGuid;
            return other != null && m_guid == other.m_guid &&
                string.Equals(m_domainName, other.m_domainName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return m_guid.GetHashCode();
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(m_domainName) ? m_guid.ToString() : m_domainName + Separator + m_guid.ToString();
        }
    }
}
