using System;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Class representing a role.
    /// </summary>
    public class Role : Serializable
    {
        /// <summary>
        /// Role name
        /// </summary>
        public string Name { get; set; }

        private string m_zoneDn;
        /// <summary>
        /// Dn of the Zone
        /// </summary>
        public string ZoneDn
        {
            get
            {
                return m_zoneDn;
            }
            set
            {
                // ZoneName starts as the whole value and is only narrowed when the value looks
                // like a multi-part DN.
                m_zoneDn = ZoneName = value;
                if (!string.IsNullOrEmpty(m_zoneDn) && m_zoneDn.Contains(','))
                {
                    var zoneDn = DistinguishedName.Get(m_zoneDn);
                    if (zoneDn != null && zoneDn.ParentDN != null)
                    {
                        // Strips the parent DN and its separating comma: for
                        // "CN=Zone1,CN=Zones,DC=x" the parent is "CN=Zones,DC=x", leaving
                        // "CN=Zone1".
                        var directParentDn = m_zoneDn.Substring(0, m_zoneDn.Length - zoneDn.ParentDN.ToString().Length - 1);
                        // Assumes the first component starts with "CN="; removing escaping
                        // backslashes gives the plain zone name, e.g. "Zone1".
                        ZoneName = directParentDn.Substring("CN=".Length).Replace(@"\", "");
                    }
                }
            }
        }

        /// <summary>
        /// Name of the Zone the Role is in
        /// </summary>
        public string ZoneName { get; private set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Indicates whether the role grants network access
        /// </summary>
        public bool IsNetwork { get; set; }

        /// <summary>
        /// Indicates whether the role is activated
        /// </summary>
        public bool IsActivated { get; set; }

        #region serialization

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="simpleBinaryWriter">The SimpleBinaryWriter to write to</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Role writes no version number, so its field order is fixed for every existing
            // stream.
            simpleBinaryWriter.Write(Name);
            simpleBinaryWriter.Write(ZoneDn);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write(IsNetwork);
            simpleBinaryWriter.Write(IsActivated);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="simpleBinaryReader">The SimpleBinaryReader to read from</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Name = simpleBinaryReader.ReadString();
            // Assigning through the ZoneDn setter also recomputes ZoneName, which is not
            // serialized itself.
            ZoneDn = simpleBinaryReader.ReadString();
            Description = simpleBinaryReader.ReadString();
            IsNetwork = simpleBinaryReader.ReadBool();
            IsActivated = simpleBinaryReader.ReadBool();
        }
        #endregion

        /// <summary>
        /// See base class
        /// </summary>
        public override string ToString()
        {
            return SafeFormat.Format("(Name='{0}', ZoneDn='{1}', Description='{2}', IsNetwork={3}, IsActivated={4})",
                Name.NoneIfNullOrEmpty(),
                ZoneDn.NoneIfNullOrEmpty(),
                Description.NoneIfNullOrEmpty(),
                IsNetwork,
                IsActivated);
        }

        /// <summary>
        /// Convert a Role to a RoleReference.
        /// </summary>
        /// <returns>A RoleReference constructed from this role</returns>
        public RoleReference ToRoleReference()
        {
            // Only the name and zone DN are carried; description and flags are dropped.
            return new RoleReference { RoleName = Name, ZoneDn = ZoneDn };
        }
    }
}
