using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Class representing a RoleDefinition.
    /// </summary>
    public class RoleDefinition : Serializable
    {
        /// <summary>
        /// Version number for use when serializing
        /// </summary>
        private const short Version = 3;

        /// <summary>
        /// Reference to the role
        /// </summary>
        public RoleReference RoleReference { get; set; }

        /// <summary>
        /// User-specified description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Hours in which the role can be activated (null = all hours)
        /// </summary>
        public TimeMap AvailableTimes { get; set; }

        /// <summary>
        /// Allowed logon type(s)
        /// </summary>
        public LogonType PermittedLogonTypes { get; set; }

        /// <summary>
        /// True if auditing has been requested for this role
        /// </summary>
        public bool AuditRequested { get; set; }

        /// <summary>
        /// True if auditing is required for this role and cannot be overridden by client
        /// </summary>
        public bool AuditRequired { get; set; }

        /// <summary>
        /// True if this role represents an emergency access role
        /// </summary>
        public bool RescueRight { get; set; }

        /// <summary>
        /// Canonical name - may return name + "*" if names aren't unique.
        /// Format: domain\rolename/zonename.
        /// </summary>
        public string CanonicalName { get; set; }

        /// <summary>
        /// Says whether the role has at least one network right
        /// </summary>
        public bool HasNetworkRights { get; set; }

        /// <summary>
        /// The list of Rights (server objects) which define privileges
        /// </summary>
        public List<RightReference> RightReferences { get; set; }

        /// <summary>
        /// List of handles of the Rights which define privileges (client objects)
        /// </summary>
        public List<string> RightHandles { get; set; }

        /// <summary>
        /// Is MFA required to activate this role?
        /// </summary>
        public bool MfaRequired { get; set; }

        /// <summary>
        /// Collection of custom attributes stored in a colon seperated string.
        /// Format - P1_NAME:P1_VALUE|P2_NAME:P2_VALUE
        /// </summary>
        public string CustomAttributesString { get; set; }

        #region serialization

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="simpleBinaryWriter">The SimpleBinaryWriter to write to</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Version 3 layout; new fields go after CustomAttributesString and need a version
            // bump.
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write(AvailableTimes);
            // Logon types are stored in one byte, so LogonType values above 255 would be
            // truncated.
            simpleBinaryWriter.Write((byte) PermittedLogonTypes);
            simpleBinaryWriter.Write(AuditRequested);
            simpleBinaryWriter.Write(AuditRequired);
            simpleBinaryWriter.Write(RescueRight);
            simpleBinaryWriter.Write(CanonicalName);
            simpleBinaryWriter.Write(HasNetworkRights);
            // Lists are written with their own count prefix, so null or empty lists round-trip
            // through the helpers.
            simpleBinaryWriter.WriteList(RightReferences);
            simpleBinaryWriter.WriteStringList(RightHandles);
            simpleBinaryWriter.Write(MfaRequired);
            simpleBinaryWriter.Write(CustomAttributesString);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <exception cref="IncompatibleVersionException">Thrown when the version number in the byte stream is wrong</exception>
        /// <param name="simpleBinaryReader">The SimpleBinaryReader to read from</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            var version = simpleBinaryReader.ReadInt16();
            // Older streams are accepted and later fields defaulted below.
            if (version > Version)
                throw new IncompatibleVersionException(this, Version, version);

            RoleReference = simpleBinaryReader.Read<RoleReference>();
            Description = simpleBinaryReader.ReadString();
            AvailableTimes = simpleBinaryReader.ReadTimeMap();
            PermittedLogonTypes = (LogonType) simpleBinaryReader.ReadByte();
            AuditRequested = simpleBinaryReader.ReadBool();
            AuditRequired = simpleBinaryReader.ReadBool();
            RescueRight = simpleBinaryReader.ReadBool();
            CanonicalName = simpleBinaryReader.ReadString();
            HasNetworkRights = simpleBinaryReader.ReadBool();
            RightReferences = simpleBinaryReader.ReadList<RightReference>();
            RightHandles = simpleBinaryReader.ReadStringList();
            // Version 1 streams predate MFA, so it defaults to not required.
            MfaRequired = version >= 2 ? simpleBinaryReader.ReadBool() : false;
            // Only version 3 streams carry custom attributes; earlier ones leave the property
            // null.
            CustomAttributesString = (version >= 3) ? simpleBinaryReader.ReadString() : null;
        }
        #endregion

        /// <summary>
        /// See base class.
        /// </summary>
        /// <returns>String representation of this object</returns>
        public override string ToString()
        {
            return SafeFormat.Format("(RoleReference='{0}', Description='{1}', AvailableTimes={2}, PermittedLogonTypes={3}, AuditRequested={4}, AuditRequired={5}, RescueRight={6}, CanonicalName={7}, HasNetworkRights={8}, RightReferences={9}, RightHandles={10}, MfaRequired={11}, CustomAttributesString='{12}')",
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                Description.NoneIfNullOrEmpty(),
                AvailableTimes == null ? "(all hours)" : AvailableTimes.ToString(),
                PermittedLogonTypes,
                AuditRequested,
                AuditRequired,
                RescueRight,
                CanonicalName.NoneIfNullOrEmpty(),
                HasNetworkRights,
                RightReferences == null ? "<none>" : RightReferences.ListToString(),
                RightHandles == null ? "<none>" : RightHandles.ListToString(),
                MfaRequired,
                CustomAttributesString ?? string.Empty);
        }
    }
}
