using System;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// The GUID of an Active Directory object together with the domain it lives in, written
    /// "domain/guid" (a bare GUID has no domain).
    /// </summary>
    public class AdGuid : IEquatable<AdGuid>
    {
        public AdGuid(Guid guid, string domainName)
        {
            Guid = guid;
            DomainName = domainName;
        }

        public AdGuid(string adGuid)
        {
            if (adGuid == null)
                throw new ArgumentNullException("adGuid");
            int separator = adGuid.LastIndexOf('/');
            DomainName = separator > 0 ? adGuid.Substring(0, separator) : null;
            Guid = new Guid(adGuid.Substring(separator + 1));
        }

        public Guid Guid { get; private set; }
        public string DomainName { get; private set; }

        public bool Equals(AdGuid other)
        {
            return other != null && Guid == other.Guid &&
                string.Equals(DomainName, other.DomainName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AdGuid);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(DomainName) ? Guid.ToString() : DomainName + "/" + Guid;
        }
    }
}
