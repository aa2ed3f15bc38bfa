/*
 * A Right that adds only a version number, written after the base Right data and checked on read.
 * Deserialize accepts versions up to 1 and throws IncompatibleVersionException for anything newer.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class DesktopRight : Right
    {
        private const short Version = 1;
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Version);
        }
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            base.Deserialize(simpleBinaryReader);
            var versionFromBinary = simpleBinaryReader.ReadInt16();
            if (versionFromBinary > Version) throw new IncompatibleVersionException(this, Version, versionFromBinary);
        }
    }
}
