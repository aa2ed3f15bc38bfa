using System;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Identifies a role by its name and zone.
    /// </summary>
    public class RoleReference : Serializable
    {
        private string m_zoneDn;
        /// <summary>
        /// Role name
        /// </summary>
        public string RoleName { get; set; }
        /// <summary>
        /// Zone name, derived from ZoneDn if present
        /// </summary>
        public string ZoneName { get; private set; }
        /// <summary>
        /// Zone DN
        /// </summary>
        public string ZoneDn
        {
            get { return m_zoneDn; }
            set
            {
                // ZoneName starts out as the full value. It is replaced only when the value looks
                // like a DN with a parent.
                ZoneName = m_zoneDn = value;
                if (!String.IsNullOrEmpty(m_zoneDn) && m_zoneDn.Contains(','))
                {
                    DistinguishedName distinguishedName = DistinguishedName.Get(m_zoneDn);
                    if (distinguishedName != null && distinguishedName.ParentDN != null)
                    {
                        // The first RDN is taken by trimming off the parent DN and its comma.
                        // Example: "CN=Z1,OU=Zones,DC=x" gives "CN=Z1", and ZoneName becomes "Z1".
                        // This assumes the RDN begins with the three characters "CN=".
                        string subcontainerDn = m_zoneDn.Substring(0, m_zoneDn.Length - distinguishedName.ParentDN.ToString().Length - 1);
                        // strip off the leading CN= (don't do anything fancy like use LDAPConnection.GetRDNsFromDN because
                        // it doesn't handle escapes properly, particularly for leading spaces)
                        ZoneName = subcontainerDn.Substring("CN=".Length).Replace("\\", "");
                    }
                }
            }
        }
        /// <summary>
        /// Create a new RoleReference object (default accessor)
        /// </summary>
        public RoleReference()
        {
        }

        /// <summary>
        /// Create a new RoleReference object from a string of the form rolename/zonedn
        /// </summary>
        /// <param name="reference">String reference</param>
        public RoleReference(string reference)
        {
            if (String.IsNullOrEmpty(reference))
            {
                throw new ArgumentException("Role reference may not be null or empty", "reference");
            }
            // Note: roles and zones cannot have / in them
            string[] parts = reference.Split(new char[] { '/' }, 2);
            if (parts.Length != 2)
            {
                throw new ArgumentException("Role reference must be of form 'rolename/zonedn' or 'rolename/zonename'");
            }
            RoleName = parts[0];
            // Setting ZoneDn also works out ZoneName, and a plain zone name with no comma is kept
            // as it is.
            ZoneDn = parts[1];
        }

        /// <inheritdoc/>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(RoleName);
            simpleBinaryWriter.Write(ZoneDn);
        }

        /// <inheritdoc/>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            RoleName = simpleBinaryReader.ReadString();
            // ZoneDn is read back through its setter, so ZoneName is derived again instead of
            // being stored.
            ZoneDn = simpleBinaryReader.ReadString();
        }

        /// <inheritdoc/>
        public override bool Equals(Object obj)
        {
            if (obj == null || !(obj is RoleReference))
            {
                return false;
            }
            RoleReference other = (RoleReference)obj;
            // Both parts are compared without regard to case. GetHashCode lowercases both so that
            // equal references give equal hashes.
            return String.Equals(other.RoleName, RoleName, StringComparison.OrdinalIgnoreCase)
                && String.Equals(other.ZoneDn, ZoneDn, StringComparison.OrdinalIgnoreCase);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hashcode = 0;
            if (RoleName != null)
            {
                hashcode ^= RoleName.ToLower().GetHashCode();
            }
            if (ZoneDn != null)
            {
                hashcode ^= ZoneDn.ToLower().GetHashCode();
            }
            return hashcode;
        }

        /// <summary>
        /// Short readable string for the reference
        /// </summary>
        /// <returns>readable string</returns>
        public string ToShortString()
        {
            return SafeFormat.Format("{0}/{1}", Utilities.NoneIfNullOrEmpty(RoleName), Utilities.NoneIfNullOrEmpty(ZoneName));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return SafeFormat.Format("{0}/{1}", Utilities.NoneIfNullOrEmpty(RoleName), Utilities.NoneIfNullOrEmpty(ZoneDn));
        }
    }
}
