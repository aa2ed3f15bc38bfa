using System;
using System.IO;
using System.Text;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Builds a message in memory. Numbers are written big-endian when networkOrder is set,
    /// little-endian otherwise; strings and byte arrays carry an Int32 length in front, strings
    /// as UTF-8 with -1 for null; a timestamp is the UTC ticks as Int64.
    /// </summary>
    public class MemoryWriter
    {
        private readonly MemoryStream m_stream = new MemoryStream();
        private readonly bool m_networkOrder;

        public MemoryWriter(bool networkOrder)
        {
            m_networkOrder = networkOrder;
        }

        public bool NetworkOrder
        {
            get { return m_networkOrder; }
        }

        public int Length
        {
            get { return (int)m_stream.Length; }
        }

        private void PutNumber(byte[] bytes)
        {
            if (m_networkOrder == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            m_stream.Write(bytes, 0, bytes.Length);
        }

        public void Put(byte value)
        {
            m_stream.WriteByte(value);
        }

        public void Put(bool value)
        {
            m_stream.WriteByte(value ? (byte)1 : (byte)0);
        }

        public void Put(short value)
        {
            PutNumber(BitConverter.GetBytes(value));
        }

        public void Put(int value)
        {
            PutNumber(BitConverter.GetBytes(value));
        }

        public void Put(uint value)
        {
            PutNumber(BitConverter.GetBytes(value));
        }

        public void Put(long value)
        {
            PutNumber(BitConverter.GetBytes(value));
        }

        public void Put(Guid value)
        {
            PutRaw(value.ToByteArray());
        }

        public void Put(DateTime value)
        {
            Put(value.ToUniversalTime().Ticks);
        }

        public void Put(string value)
        {
            if (value == null)
            {
                Put(-1);
                return;
            }
            Put(Encoding.UTF8.GetBytes(value));
        }

        public void Put(byte[] value)
        {
            if (value == null)
            {
                Put(-1);
                return;
            }
            Put(value.Length);
            PutRaw(value);
        }

        /// <summary>
        /// Appends the bytes with no length in front.
        /// </summary>
        public void PutRaw(byte[] value)
        {
            m_stream.Write(value, 0, value.Length);
        }

        public byte[] ToArray()
        {
            return m_stream.ToArray();
        }
    }

    /// <summary>
    /// Reads what MemoryWriter wrote, from a slice of a byte array.
    /// </summary>
    public class MemoryReader
    {
        private readonly byte[] m_data;
        private readonly int m_end;
        private readonly bool m_networkOrder;
        private int m_position;

        public MemoryReader(byte[] data, int offset, int length, bool networkOrder)
        {
            if (offset < 0 || length < 0 || offset + length > data.Length)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            m_data = data;
            m_position = offset;
            m_end = offset + length;
            m_networkOrder = networkOrder;
        }

        public int Remaining
        {
            get { return m_end - m_position; }
        }

        private byte[] Take(int count)
        {
            if (count < 0 || count > Remaining)
            {
                throw new EndOfStreamException(SafeFormat.Format("MemoryReader: {0} bytes wanted, {1} left", count, Remaining));
            }
            byte[] bytes = new byte[count];
            Buffer.BlockCopy(m_data, m_position, bytes, 0, count);
            m_position += count;
            return bytes;
        }

        private byte[] TakeNumber(int size)
        {
            byte[] bytes = Take(size);
            if (m_networkOrder == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public byte GetByte()
        {
            return Take(1)[0];
        }

        public bool GetBoolean()
        {
            return GetByte() != 0;
        }

        public short GetInt16()
        {
            return BitConverter.ToInt16(TakeNumber(2), 0);
        }

        public int GetInt32()
        {
            return BitConverter.ToInt32(TakeNumber(4), 0);
        }

        public uint GetUInt32()
        {
            return BitConverter.ToUInt32(TakeNumber(4), 0);
        }

        public long GetInt64()
        {
            return BitConverter.ToInt64(TakeNumber(8), 0);
        }

        public Guid GetGuid()
        {
            return new Guid(Take(16));
        }

        public DateTime GetTimestamp()
        {
            return new DateTime(GetInt64(), DateTimeKind.Utc);
        }

        public string GetString()
        {
            byte[] bytes = GetBytes();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public byte[] GetBytes()
        {
            int length = GetInt32();
            return length < 0 ? null : Take(length);
        }

        public byte[] GetRemainingBytes()
        {
            return Take(Remaining);
        }
    }
}
