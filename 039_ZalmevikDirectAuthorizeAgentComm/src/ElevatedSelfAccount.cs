/*
 * Elevation as the elevating user plus an optional list of extra group sids. On the wire it
 * follows the base version with its own Int16 version and then the group list. Equals compares the
 * group lists through Utilities.IsListMatch, and the hash combines the group sids.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    // The options that allow elevation as the user taking the elevation.
    public class ElevatedSelfAccount : ElevatedAccount
    {
        private const short Version = 1;

        /// <summary>
        /// Read-only view of AdditionalGroupList; it is null whenever the list is null.
        /// </summary>
        public IEnumerable<SerializableSid> AdditionalGroups => AdditionalGroupList;
        public List<SerializableSid> AdditionalGroupList { get; set; }
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.WriteList(AdditionalGroupList);
        }
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            base.Deserialize(simpleBinaryReader);
            var versionFromBinary = simpleBinaryReader.ReadInt16();
            if (versionFromBinary > Version) throw new IncompatibleVersionException(this, Version, versionFromBinary);
            AdditionalGroupList = simpleBinaryReader.ReadList<SerializableSid>();
        }
        public override bool Equals(object obj)
        {
            ElevatedSelfAccount other = obj as ElevatedSelfAccount;
            if (other == null) return false;
            return Zalmevik.Garratia.Utilities.IsListMatch(AdditionalGroupList, other.AdditionalGroupList);
        }
        public override int GetHashCode()
        {
            int result = 0;
            if (AdditionalGroups != null)
            {
                // XOR makes the hash independent of order, and two equal sids cancel out, so [a,
                // a] hashes like an empty list. Null and empty both give 0.
                unchecked { foreach (var sid in AdditionalGroups) result ^= sid.GetHashCode(); }
            }
            return result;
        }
        public override string ToString()
        {
            return SafeFormat.Format(
                "(ElevatedSelfAccount, AdditionalGroups={0})",
                AdditionalGroupList == null ? "<none>" : AdditionalGroupList.ListToString());
        }
    }
}
