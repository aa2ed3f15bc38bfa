using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Use to send Assignment information from the Login Service data store to the Standalone Server which will return an Authorization
    /// </summary>
    /// <seealso cref="RoleAssignment" />
    public class ComputerRoleAssignment : RoleAssignment
    {
        /// <summary>
        /// Use to validate that right and role are the correct version
        /// </summary>
        private const Int16 Version = 1;

        /// <summary>
        /// The DNS name of the assignment
        /// </summary>
        public string DnsName { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The base fields come first, then this class's version, then DnsName. The version
            // must sit exactly between them for Deserialize to find it.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(DnsName);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            base.Deserialize(simpleBinaryReader);
            Int16 readVersion = simpleBinaryReader.ReadInt16();
            // Only newer versions are rejected. A stream at version 1 or lower is read with the
            // current layout.
            if (readVersion > Version)
                throw new IncompatibleVersionException(this, Version, readVersion);
            // DnsName is read with no per-version branch, so a future lower version is assumed to
            // share this layout.
            DnsName = simpleBinaryReader.ReadString();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(Computer Assignment, {0}, DnsName={1})",
                BaseToString(), DnsName.NoneIfNullOrEmpty());
        }
    }
}
