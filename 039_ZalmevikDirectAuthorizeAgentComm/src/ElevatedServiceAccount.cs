/*
 * Elevation as a fixed account identified by one sid. Serialization writes the base version, then
 * its own Int16 version, then Sid, and rejects a stored version above 1. Equals and GetHashCode
 * depend only on Sid, and a null Sid hashes to 0. ElevatedAccount.Matches also creates one from
 * the caller's sid when comparing a self account that has no groups.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class ElevatedServiceAccount : ElevatedAccount
    {
        private const short Version = 1;
        public SerializableSid Sid { get; set; }
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Sid);
        }
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            base.Deserialize(simpleBinaryReader);
            var versionFromBinary = simpleBinaryReader.ReadInt16();
            if (versionFromBinary > Version) throw new IncompatibleVersionException(this, Version, versionFromBinary);
            Sid = simpleBinaryReader.Read<SerializableSid>();
        }
        public override bool Equals(object obj)
        {
            var other = obj as ElevatedServiceAccount;
            if (other == null) return false;
            return other.Sid == Sid;
        }
        public override int GetHashCode()
        {
            return Sid != null ? Sid.GetHashCode() : 0;
        }
        public override string ToString()
        {
            return SafeFormat.Format(
                "(ElevatedServiceAccount, Sid='{0}')",
                Sid == null ? "<none>" : Sid.ToString());
        }
    }
}
