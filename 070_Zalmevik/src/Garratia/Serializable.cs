using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A message or value that writes itself to a SimpleBinaryWriter and reads itself back
    /// from a SimpleBinaryReader, field by field in the same order.
    /// </summary>
    public abstract class Serializable
    {
        public virtual void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
        }

        public virtual void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        /// <summary>
        /// The bytes Serialize writes
        /// </summary>
        public byte[] ToByteArray()
        {
            return Serialize(this);
        }

        /// <summary>
        /// True for a class that is one of several serialized under a common base (its readers
        /// must know the concrete class).
        /// </summary>
        public virtual bool IsInClassHierarchy
        {
            get { return false; }
        }

        public static byte[] Serialize(Serializable value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                value.Serialize(new SimpleBinaryWriter(stream));
                return stream.ToArray();
            }
        }

        public static T Deserialize<T>(byte[] bytes) where T : Serializable, new()
        {
            using (MemoryStream stream = new MemoryStream(bytes, false))
            {
                T value = new T();
                value.Deserialize(new SimpleBinaryReader(stream));
                return value;
            }
        }
    }

    /// <summary>
    /// Writes values little-endian. Strings, byte arrays, URIs, lists and nested values start
    /// with a presence flag, so null comes back as null.
    /// </summary>
    public class SimpleBinaryWriter
    {
        private readonly BinaryWriter m_writer;

        public SimpleBinaryWriter(Stream stream)
        {
            m_writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public void Write(bool value) { m_writer.Write(value); }
        public void Write(byte value) { m_writer.Write(value); }
        public void Write(short value) { m_writer.Write(value); }
        public void Write(ushort value) { m_writer.Write(value); }
        public void Write(int value) { m_writer.Write(value); }
        public void Write(uint value) { m_writer.Write(value); }
        public void Write(long value) { m_writer.Write(value); }
        public void Write(ulong value) { m_writer.Write(value); }
        public void Write(Guid value) { m_writer.Write(value.ToByteArray()); }
        public void Write(DateTime value) { Write((DateTime?)value); }

        /// <summary>
        /// A presence flag, then the time (DateTime.ToBinary), so null comes back as null.
        /// </summary>
        public void Write(DateTime? value)
        {
            m_writer.Write(value.HasValue);
            if (value.HasValue)
            {
                m_writer.Write(value.Value.ToBinary());
            }
        }
        public void Write(TimeSpan value) { m_writer.Write(value.Ticks); }

        public void Write(string value)
        {
            m_writer.Write(value != null);
            if (value != null)
            {
                m_writer.Write(value);
            }
        }

        public void Write(byte[] value)
        {
            m_writer.Write(value != null);
            if (value != null)
            {
                m_writer.Write(value.Length);
                m_writer.Write(value);
            }
        }

        public void Write(Uri value)
        {
            Write(value == null ? null : value.OriginalString);
        }

        public void Write(Serializable value)
        {
            m_writer.Write(value != null);
            if (value != null)
            {
                value.Serialize(this);
            }
        }

        public void WriteStringList(IList<string> values)
        {
            m_writer.Write(values != null);
            if (values != null)
            {
                m_writer.Write(values.Count);
                foreach (string value in values)
                {
                    Write(value);
                }
            }
        }

        public void WriteList<T>(IList<T> values) where T : Serializable
        {
            m_writer.Write(values != null);
            if (values != null)
            {
                m_writer.Write(values.Count);
                foreach (T value in values)
                {
                    Write(value);
                }
            }
        }

        public void Flush()
        {
            m_writer.Flush();
        }
    }

    /// <summary>
    /// Reads what SimpleBinaryWriter wrote.
    /// </summary>
    public class SimpleBinaryReader
    {
        private readonly BinaryReader m_reader;

        public SimpleBinaryReader(Stream stream)
        {
            m_reader = new BinaryReader(stream, Encoding.UTF8);
        }

        public bool ReadBool() { return m_reader.ReadBoolean(); }
        public byte ReadByte() { return m_reader.ReadByte(); }
        public short ReadInt16() { return m_reader.ReadInt16(); }
        public ushort ReadUInt16() { return m_reader.ReadUInt16(); }
        public int ReadInt32() { return m_reader.ReadInt32(); }
        public uint ReadUInt32() { return m_reader.ReadUInt32(); }
        public long ReadInt64() { return m_reader.ReadInt64(); }
        public Guid ReadGuid() { return new Guid(ReadExactly(16)); }
        public DateTime? ReadDateTime() { return m_reader.ReadBoolean() ? DateTime.FromBinary(m_reader.ReadInt64()) : null; }
        public TimeSpan ReadTimeSpan() { return new TimeSpan(m_reader.ReadInt64()); }

        private byte[] ReadExactly(int count)
        {
            byte[] bytes = m_reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException();
            }
            return bytes;
        }

        public string ReadString()
        {
            return m_reader.ReadBoolean() ? m_reader.ReadString() : null;
        }

        public byte[] ReadByteArray()
        {
            return m_reader.ReadBoolean() ? ReadExactly(m_reader.ReadInt32()) : null;
        }

        public Uri ReadUri()
        {
            string text = ReadString();
            return text == null ? null : new Uri(text, UriKind.RelativeOrAbsolute);
        }

        public T Read<T>() where T : Serializable, new()
        {
            if (!m_reader.ReadBoolean())
            {
                return null;
            }
            T value = new T();
            value.Deserialize(this);
            return value;
        }

        public List<string> ReadStringList()
        {
            if (!m_reader.ReadBoolean())
            {
                return null;
            }
            int count = m_reader.ReadInt32();
            List<string> values = new List<string>();
            for (int i = 0; i < count; i++)
            {
                values.Add(ReadString());
            }
            return values;
        }

        public List<T> ReadList<T>() where T : Serializable, new()
        {
            if (!m_reader.ReadBoolean())
            {
                return null;
            }
            int count = m_reader.ReadInt32();
            List<T> values = new List<T>();
            for (int i = 0; i < count; i++)
            {
                values.Add(Read<T>());
            }
            return values;
        }
    }

    /// <summary>
    /// A SecurityIdentifier that travels through SimpleBinaryWriter as its SDDL string.
    /// </summary>
    public class SerializableSid : Serializable, IEquatable<SerializableSid>, ICloneable, IComparable<SerializableSid>
    {
        private SecurityIdentifier m_sid;

        public SerializableSid()
        {
        }

        public SerializableSid(string sid)
        {
            m_sid = new SecurityIdentifier(sid);
        }

        public SerializableSid(SecurityIdentifier sid)
        {
            m_sid = sid;
        }

        public SecurityIdentifier Value
        {
            get { return m_sid; }
        }

        public object Clone()
        {
            return new SerializableSid(m_sid);
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(m_sid == null ? null : m_sid.Value);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            string value = simpleBinaryReader.ReadString();
            m_sid = value == null ? null : new SecurityIdentifier(value);
        }

        /// <summary>
        /// Orders by the SID's string form; null sorts first.
        /// </summary>
        public int CompareTo(SerializableSid other)
        {
            return string.CompareOrdinal(m_sid == null ? null : m_sid.Value, other == null || other.m_sid == null ? null : other.m_sid.Value);
        }

        public static implicit operator SecurityIdentifier(SerializableSid sid)
        {
            return sid == null ? null : sid.m_sid;
        }

        public static implicit operator SerializableSid(SecurityIdentifier sid)
        {
            return sid == null ? null : new SerializableSid(sid);
        }

        public bool Equals(SerializableSid other)
        {
            return other != null && Equals(m_sid, other.m_sid);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializableSid);
        }

        public override int GetHashCode()
        {
            return m_sid == null ? 0 : m_sid.GetHashCode();
        }

        public override string ToString()
        {
            return m_sid == null ? null : m_sid.Value;
        }
    }
}
