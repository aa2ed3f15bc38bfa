/*
 * Carries one role assignment as a flat record that can be written to a binary stream, read back
 * from it, and shown as a one-line diagnostic string. Serialize and Deserialize visit the same
 * sixteen properties in the same order with the same widths, because Deserialize reads each value
 * back by position alone. ToString puts readable placeholders in place of missing values.
 * GetCustomAttributes turns the packed CustomAttributesString into attribute objects on demand.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;
using System.Linq;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Use to send Assignment information from the Login Service data store to the Standalone Server which will return an Authorization
    /// </summary>
    /// <seealso cref="Zalmevik.Garratia.Serializable" />
    public class AuthorizationAssignment : Serializable
    {
        public RoleReference RoleReference { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// ToString shows a null value as "Immediate".
        /// </summary>
        public DateTime? EffectiveDateTime { get; set; }

        /// <summary>
        /// ToString shows a null value as "Never".
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }

        public string ZoneCanonicalName { get; set; }

        /// <summary>
        /// The scope type of the assignment.
        /// </summary>
        public ScopeType ScopeType { get; set; }

        /// <summary>
        /// Computer name
        /// </summary>
        public string Computer { get; set; }

        /// <summary>
        /// Computer role name/UPN/DN/RID
        /// </summary>
        public string ComputerRole { get; set; }

        /// <summary>
        /// The upn of the role to be authorized
        /// </summary>
        public string RoleUpn { get; set; }

        /// <summary>
        /// Descriptive information about this assignment.
        /// </summary>
        public string Description { get; set; }

        public bool IsLocalAssignment { get; set; }

        public bool IsNetworkAssignment { get; set; }

        public SamName SamName { get; set; }

        public string CanonicalName { get; set; }

        public string RoleHandle { get; set; }

        /// <summary>
        /// Holds the assignment's custom attributes packed into one string. GetCustomAttributes
        /// parses it, and ToString prints it raw, as an empty string when it is null.
        /// </summary>
        public string CustomAttributesString { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The order of these writes is the wire layout. Any write that is added, removed or
            // moved must be matched at the same place in Deserialize, or every later field is read
            // from the wrong position.
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.Write(IsActive);
            simpleBinaryWriter.Write(EffectiveDateTime);
            simpleBinaryWriter.Write(ExpirationDateTime);
            simpleBinaryWriter.Write(ZoneCanonicalName);
            // The enum goes out as a 32-bit integer, so Deserialize has to read it with ReadInt32.
            // A number with no matching member still round-trips, because a C# enum cast does not
            // check membership.
            simpleBinaryWriter.Write((Int32)ScopeType);
            simpleBinaryWriter.Write(Computer);
            simpleBinaryWriter.Write(ComputerRole);
            simpleBinaryWriter.Write(RoleUpn);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write(IsLocalAssignment);
            simpleBinaryWriter.Write(IsNetworkAssignment);
            simpleBinaryWriter.Write(SamName);
            simpleBinaryWriter.Write(CanonicalName);
            simpleBinaryWriter.Write(RoleHandle);
            simpleBinaryWriter.Write(CustomAttributesString);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads the values back in exactly the order Serialize wrote them. Nested types such
            // as RoleReference and SamName come back through the generic Read<T>, matching the
            // Write calls for the same properties.
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            IsActive = simpleBinaryReader.ReadBool();
            EffectiveDateTime = ((DateTime?)simpleBinaryReader.ReadDateTime());
            ExpirationDateTime = ((DateTime?)simpleBinaryReader.ReadDateTime());
            ZoneCanonicalName = simpleBinaryReader.ReadString();
            // The cast takes back the Int32 that Serialize wrote for ScopeType. Reading a
            // different width here would shift every later field.
            ScopeType = (ScopeType)simpleBinaryReader.ReadInt32();
            Computer = simpleBinaryReader.ReadString();
            ComputerRole = simpleBinaryReader.ReadString();
            RoleUpn = simpleBinaryReader.ReadString();
            Description = simpleBinaryReader.ReadString();
            IsLocalAssignment = simpleBinaryReader.ReadBool();
            IsNetworkAssignment = simpleBinaryReader.ReadBool();
            SamName = simpleBinaryReader.Read<SamName>();
            CanonicalName = simpleBinaryReader.ReadString();
            RoleHandle = simpleBinaryReader.ReadString();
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
            return SafeFormat.Format("(RoleReference='{0}', IsActive={1}, EffectiveDateTime={2}, ExpirationDateTime={3}, ZoneCanonicalName={4}, ScopeType={5}, Computer={6}, ComputerRole={7}, RoleUpn={8}, Description={9}, IsLocalAssignment={10}, IsNetworkAssignment={11}, SamName={12}, CanonicalName='{13}',RoleHandle='{14}', CustomAttributesString='{15}')",
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                IsActive,
                EffectiveDateTime == null ? "Immediate" : EffectiveDateTime.ToString(),
                ExpirationDateTime == null ? "Never" : ExpirationDateTime.ToString(),
                ZoneCanonicalName.NoneIfNullOrEmpty(),
                ScopeType,
                Computer.NoneIfNullOrEmpty(),
                ComputerRole.NoneIfNullOrEmpty(),
                RoleUpn.NoneIfNullOrEmpty(),
                Description.NoneIfNullOrEmpty(),
                IsLocalAssignment,
                IsNetworkAssignment,
                SamName == null ? "<none>" : SamName.ToString(),
                CanonicalName.NoneIfNullOrEmpty(),
                RoleHandle.NoneIfNullOrEmpty(),
                CustomAttributesString ?? string.Empty);
        }

        /// <summary>
        /// Calls ParseString on every call and caches nothing, so a later change to
        /// CustomAttributesString shows up the next time this runs. Handling of a null or empty
        /// string is left to ParseString.
        /// </summary>
        public IEnumerable<AuthorizationCustomAttribute> GetCustomAttributes()
        {
            return AuthorizationCustomAttribute.ParseString(CustomAttributesString);
        }
    }
}
