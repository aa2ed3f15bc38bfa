/*
 * Carries one cache entry, meaning its key, value or error, age and write-lock flag, as a
 * Cfw.Serializable object that can be written to and rebuilt from a binary stream. ToString gives
 * a readable dump for logging.
 */
using System;
using Cfw = Zalmevik.Garratia;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    public class CacheEntryInfo<TValue> : Cfw.Serializable where TValue : Cfw.Serializable, new()
    {
        public string Key { get; set; }
        public bool HasValue { get; set; }
        public TValue Value { get; set; }
        public Error Error { get; set; }
        public TimeSpan Age { get; set; }
        public bool WriteLocked { get; set; }

        /// <summary>
        /// Fields are written in a fixed order, and Deserialize must read them back in that same
        /// order. Changing the order here alone would misread every field after the change.
        /// </summary>
        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Key);
            simpleBinaryWriter.Write(HasValue);
            simpleBinaryWriter.Write(Value);
            simpleBinaryWriter.Write(Error);
            simpleBinaryWriter.Write(Age);
            simpleBinaryWriter.Write(WriteLocked);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            // Mirrors Serialize field by field, so the types must match too: a TimeSpan written
            // for Age is read back with ReadTimeSpan.
            Key = simpleBinaryReader.ReadString();
            HasValue = simpleBinaryReader.ReadBool();
            Value = simpleBinaryReader.Read<TValue>();
            Error = simpleBinaryReader.Read<Error>();
            Age = simpleBinaryReader.ReadTimeSpan();
            WriteLocked = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(Key='{0}', HasValue='{1}', Value={2}, Error={3}, Age={4}, WriteLocked={5})",
                Cfw.Utilities.NoneIfNullOrEmpty(Key), HasValue, Value == null ? "<none>" : Value.ToString(), Error == null ? "<none>" : Error.ToString(), Age, WriteLocked);
        }
    }
}
