using System;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A group SID of an access token with its attribute flags
    /// </summary>
    public class SidAndAttributes : Serializable, ICloneable, IEquatable<SidAndAttributes>
    {
        public SidAndAttributes()
        {
        }

        public SidAndAttributes(SerializableSid sid, GroupAttributes attributes)
        {
            Sid = sid;
            Attributes = attributes;
        }

        public SerializableSid Sid { get; set; }
        public GroupAttributes Attributes { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Sid);
            simpleBinaryWriter.Write((uint)Attributes);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Sid = simpleBinaryReader.Read<SerializableSid>();
            Attributes = (GroupAttributes)simpleBinaryReader.ReadUInt32();
        }

        public object Clone()
        {
            return new SidAndAttributes(Sid == null ? null : (SerializableSid)Sid.Clone(), Attributes);
        }

        public bool Equals(SidAndAttributes other)
        {
            return other != null && Equals(Sid, other.Sid) && Attributes == other.Attributes;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SidAndAttributes);
        }

        public override int GetHashCode()
        {
            return (Sid == null ? 0 : Sid.GetHashCode()) ^ (int)Attributes;
        }

        /// <summary>
        /// The attribute flags by name ("Mandatory, Enabled"), for dumps.
        /// </summary>
        public static string FormatAttributes(GroupAttributes attributes)
        {
            return attributes == 0 ? "None" : attributes.ToString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("({0}, 0x{1:x})", Sid, (uint)Attributes);
        }
    }
}
