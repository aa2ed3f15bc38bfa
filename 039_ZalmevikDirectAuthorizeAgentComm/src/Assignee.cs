/*
 * Names who a right is assigned to, by handle and SID, with an IsGroup flag, and writes or reads
 * these after a version number in the binary stream.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using System;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class Assignee : Serializable
    {
        const short Version = 1;
        public string AssigneeHandle { get; set; }
        public SerializableSid Sid { get; set; }
        public bool IsGroup { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(AssigneeHandle);
            simpleBinaryWriter.Write(Sid);
            simpleBinaryWriter.Write(IsGroup);
        }

        /// <summary>
        /// Reads the version, handle, SID and group flag in the order Serialize wrote them; a
        /// version above 1 throws before any field is read.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            short version = simpleBinaryReader.ReadInt16();
            if (version > Version)
            {
                throw new IncompatibleVersionException(this, Version, version);
            }
            AssigneeHandle = simpleBinaryReader.ReadString();
            Sid = simpleBinaryReader.Read<SerializableSid>();
            IsGroup = simpleBinaryReader.ReadBool();
        }
        public override string ToString()
        {
            return SafeFormat.Format("(AssigneeHandle={0}, Sid={1}, IsGroup={2})",
                AssigneeHandle.NoneIfNullOrEmpty(),
                Sid == null ? "<none>" : Sid.ToString(),
                IsGroup);
        }
    }
}
