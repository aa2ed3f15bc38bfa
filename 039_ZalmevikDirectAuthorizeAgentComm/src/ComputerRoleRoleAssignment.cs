using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Use to send Assignment information from the Login Service data store to the Standalone Server which will return an Authorization
    /// </summary>
    /// <seealso cref="RoleAssignment" />
    public class ComputerRoleRoleAssignment : RoleAssignment
    {
        /// <summary>
        /// Use to validate that right and role are the correct version
        /// </summary>
        private const Int16 Version = 1;

        /// <summary>
        /// The role/group assignment computer role name relative DN
        /// </summary>
        public string ComputerRoleName { get; set; }

        /// <summary>
        /// The help desk role assignment description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Group UPN to be engaged to call ComputerRole.CheckIsMember
        /// </summary>
        public string GroupUpn { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The base fields come first, then the Int16 version, then the three strings, which
            // Deserialize reads in the same order.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(ComputerRoleName);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write(GroupUpn);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            base.Deserialize(simpleBinaryReader);
            Int16 readVersion = simpleBinaryReader.ReadInt16();
            // Data written by a higher Version throws rather than being misread. Equal or lower
            // versions continue with this layout.
            if (readVersion > Version)
                throw new IncompatibleVersionException(this, Version, readVersion);

            // These three reads must keep the write order of ComputerRoleName, Description, then
            // GroupUpn.
            ComputerRoleName = simpleBinaryReader.ReadString();
            Description = simpleBinaryReader.ReadString();
            GroupUpn = simpleBinaryReader.ReadString();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(Computer Role Assignment, {0}, ComputerRoleName='{1}', Description='{2}', GroupUpn='{3}')",
                    BaseToString(), ComputerRoleName.NoneIfNullOrEmpty(), Description.NoneIfNullOrEmpty(), GroupUpn.NoneIfNullOrEmpty());
        }
    }
}
