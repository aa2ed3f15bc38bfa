/*
 * ZoneRoleAssignment adds no fields of its own to RoleAssignment. It writes the base data and then
 * appends its own format version. Deserialize reads the base data and that version in the same
 * order, and throws for a version newer than its own.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Zone role assignment. Role Assignment has a zone component.
    /// </summary>
    public class ZoneRoleAssignment : RoleAssignment
    {
        private const short Version = 1;

        /// <inheritdoc />
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // The version comes after the base fields, so Deserialize must read the base fields
            // before reading it.
            simpleBinaryWriter.Write(Version);
        }

        /// <inheritdoc />
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            base.Deserialize(simpleBinaryReader);
            short version = simpleBinaryReader.ReadInt16();
            if (version > Version)
            {
                throw new IncompatibleVersionException(this, Version, version);
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return SafeFormat.Format(@"(Zone Role Assignment, {0})", BaseToString());
        }
    }
}
