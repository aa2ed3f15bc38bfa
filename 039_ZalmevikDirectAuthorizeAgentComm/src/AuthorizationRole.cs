/*
 * Carries one role: its flags, logon type, available hours, custom attributes, and the full list
 * of rights it grants. The record is written to and read from a binary stream by position. Rights
 * are nested, so each AuthorizationRight writes and reads its own fields inside this stream.
 * ToString renders the role and all of its rights on one line. GetCustomAttributes parses the
 * packed attribute string when it is called.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Use to send Role information from the Login Service data store to the Standalone Server which will return an Authorization
    /// </summary>
    /// <seealso cref="Zalmevik.Garratia.Serializable" />
    public class AuthorizationRole : Serializable
    {
        public RoleReference RoleReference { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public LogonType LogonType { get; set; }

        public bool AuditRequested { get; set; }

        public bool AuditRequired { get; set; }

        public bool RescueRight { get; set; }

        public string CanonicalName { get; set; }

        /// <summary>
        /// Written with Write and read with ReadTimeMap. ToString shows a null value as "all".
        /// </summary>
        public TimeMap AvailableHours { get; set; }

        /// <summary>
        /// The nested rights list. A change to the AuthorizationRight layout also changes the bytes
        /// of every serialized role.
        /// </summary>
        public List<AuthorizationRight> Rights { get; set; }

        public bool MfaRequired { get; set; }

        /// <summary>
        /// Contains roll up of listing the 'custom' properties that are defined for the role.
        /// </summary>
        public string CustomAttributesString { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // This sequence is the wire layout. LogonType goes out as Int32, and the list goes
            // through WriteList, which Deserialize pairs with ReadInt32 and ReadList in the same
            // positions.
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write(IsActive);
            simpleBinaryWriter.Write((Int32)LogonType);
            simpleBinaryWriter.Write(AuditRequested);
            simpleBinaryWriter.Write(AuditRequired);
            simpleBinaryWriter.Write(RescueRight);
            simpleBinaryWriter.Write(CanonicalName);
            simpleBinaryWriter.Write(AvailableHours);
            simpleBinaryWriter.WriteList<AuthorizationRight>(Rights);
            simpleBinaryWriter.Write(MfaRequired);
            simpleBinaryWriter.Write(CustomAttributesString);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Mirrors Serialize field for field. Reading the wrong width for LogonType, or a
            // different time-map call for AvailableHours, shifts every later field.
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            Description = simpleBinaryReader.ReadString();
            IsActive = simpleBinaryReader.ReadBool();
            LogonType = (LogonType)simpleBinaryReader.ReadInt32();
            AuditRequested = simpleBinaryReader.ReadBool();
            AuditRequired = simpleBinaryReader.ReadBool();
            RescueRight = simpleBinaryReader.ReadBool();
            CanonicalName = simpleBinaryReader.ReadString();
            AvailableHours = simpleBinaryReader.ReadTimeMap();
            Rights = simpleBinaryReader.ReadList<AuthorizationRight>();
            MfaRequired = simpleBinaryReader.ReadBool();
            CustomAttributesString = simpleBinaryReader.ReadString();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(RoleReference='{0}', Description='{1}', IsActive={2}, LogonType={3}, AuditRequested={4}, AuditRequired={5}, RescueRight={6}, CanonicalName={7}, AvailableHours={8}, Rights={9}, MfaRequired={10}, CustomAttributesString={11})",
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                Description.NoneIfNullOrEmpty(),
                IsActive,
                LogonType,
                AuditRequested,
                AuditRequired,
                RescueRight,
                CanonicalName.NoneIfNullOrEmpty(),
                AvailableHours == null ? "all" : AvailableHours.ToString(),
                Rights == null ? "<none>" : Rights.ListToString(),
                MfaRequired,
                CustomAttributesString ?? string.Empty);
        }

        /// <summary>
        /// Parses CustomAttributesString again on each call through
        /// AuthorizationCustomAttribute.ParseString and keeps no cached result.
        /// </summary>
        public IEnumerable<AuthorizationCustomAttribute> GetCustomAttributes()
        {
            return AuthorizationCustomAttribute.ParseString(CustomAttributesString);
        }
    }
}
