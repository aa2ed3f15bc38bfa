/*
 * Base class for every audit packet: it builds outgoing bytes and parses incoming ones over one
 * shared cursor. Writers append one byte array per field to m_items, and Serialize joins them into
 * m_buffer; subclasses write their own fields first and then call base.Serialize. Readers call
 * base.Deserialize first to set the buffer and cursor, then read fields in write order. Each read
 * checks bounds and throws CorruptedPacketException when data is short. Integers travel
 * big-endian, and nested packets share the parent's buffer and cursor.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zalmevik.Server.Audit
{
    public class Packet
    {
        /// <summary>
        /// Holds either the assembled output or the received bytes. Once it is set, Serialize
        /// returns it as is.
        /// </summary>
        protected byte[] m_buffer;
        /// <summary>
        /// Public so that ReadPayload can take over a nested packet's cursor after that packet has
        /// parsed.
        /// </summary>
        public int m_ptr;
        protected List<byte[]> m_items = new List<byte[]>();

        /// <summary>
        /// Example: items of 2, 8 and 2 bytes give a 12-byte buffer with fields at offsets 0, 2 and
        /// 10. If m_buffer is already set, by an earlier call or by Deserialize, the items just
        /// written are cleared and the old buffer is returned.
        /// </summary>
        public virtual byte[] Serialize()
        {
            if (m_buffer == null)
            {
                int totalSize = 0;
                foreach (byte[] buffer in m_items)
                {
                    totalSize += buffer.Length;
                }

                m_buffer = new byte[totalSize];
                int destPtr = 0;
                foreach (byte[] buffer in m_items)
                {
                    buffer.CopyTo(m_buffer, destPtr);
                    destPtr += buffer.Length;
                }
            }

            m_items.Clear();
            return m_buffer;
        }

        public virtual void Deserialize(byte[] buffer, int ptr)
        {
            m_buffer = buffer;
            m_ptr = ptr;
        }

        /// <summary>
        /// True when fewer than size bytes remain. For example, length 10, cursor 8 and size 4 give
        /// 10 &lt; 12, so it returns true.
        /// </summary>
        private bool IsBufferOverflow(int size)
        {
            return m_buffer.Length < m_ptr + size;
        }

        /// <summary>
        /// A nested packet counts as at its end only when no bytes follow it anywhere in the
        /// buffer.
        /// </summary>
        protected bool IsAtEnd()
        {
            return m_buffer.Length <= m_ptr;
        }

        protected byte ReadByte()
        {
            if (IsBufferOverflow(1))
            {
                throw new CorruptedPacketException($"Expect 1 byte of data at {m_ptr}");
            }

            return m_buffer[m_ptr++];
        }

        /// <summary>
        /// BitConverter reads in host order and NetworkToHostOrder then swaps if needed, so the
        /// wire is big-endian on any host. Bytes 00 05 read as 5, and writing 5 as an int queues 00
        /// 00 00 05.
        /// </summary>
        protected short ReadShort()
        {
            if (IsBufferOverflow(2))
            {
                throw new CorruptedPacketException($"Expect 2 bytes of data at {m_ptr}");
            }

            short ret = BitConverter.ToInt16(m_buffer, m_ptr);
            m_ptr += 2;
            return IPAddress.NetworkToHostOrder(ret);
        }

        protected int ReadInteger()
        {
            if (IsBufferOverflow(4))
            {
                throw new CorruptedPacketException($"Expect 4 bytes of data at {m_ptr}");
            }

            int ret = BitConverter.ToInt32(m_buffer, m_ptr);
            m_ptr += 4;
            return IPAddress.NetworkToHostOrder(ret);
        }

        protected long ReadInteger64()
        {
            if (IsBufferOverflow(8))
            {
                throw new CorruptedPacketException($"Expect 8 bytes of data at {m_ptr}");
            }

            long ret = BitConverter.ToInt64(m_buffer, m_ptr);
            m_ptr += 8;
            return IPAddress.NetworkToHostOrder(ret);
        }

        /// <summary>
        /// The 16 bytes keep Guid's own byte layout, which matches ToByteArray in WriteGuid, and
        /// they are not byte-swapped.
        /// </summary>
        protected Guid ReadGuid()
        {
            if (IsBufferOverflow(16))
            {
                throw new CorruptedPacketException($"Expect 16 bytes of data at {m_ptr}");
            }

            byte[] guidBytes = new byte[16];
            Array.Copy(m_buffer, m_ptr, guidBytes, 0, 16);
            m_ptr += 16;
            return new Guid(guidBytes);
        }

        /// <summary>
        /// Reads timestamp more precisely by reading two 4 octets holding seconds and microseconds values.
        /// 
        /// Reference:
        /// https://en.wikipedia.org/wiki/Filetime
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724284(v=vs.85).aspx
        /// https://stackoverflow.com/questions/1674535/can-i-calculate-the-differences-between-two-filetimes-without-using-the-win32-l
        /// </summary>
        protected DateTime ReadTimestamp()
        {
            // Both halves are checked before either is read, so a truncated timestamp fails before
            // the seconds are consumed. Example: seconds 2 and microseconds 500 give file time
            // 116444736000000000 + 20000000, plus 5000 ticks.
            if (IsBufferOverflow(8))
            {
                throw new CorruptedPacketException($"Expect 8 bytes of data at {m_ptr}");
            }

            // all objects must be declared in [DateTimeKind.Utc]

            int secs = ReadInteger();

            // convert to 100ns
            DateTime datetime =
                (DateTime.FromFileTimeUtc((10 * 1000 * 1000L * secs + 116444736000000000L)));

            int ticks = ReadInteger();
            ticks *= 10; // convert microseconds to ticks

            datetime = datetime.AddTicks(ticks);

            return datetime;
        }

        /// <summary>
        /// The length is a byte count. A length of zero gives an empty string, and 3 followed by 61
        /// 62 63 gives "abc".
        /// </summary>
        protected string ReadString()
        {
            int length = ReadInteger();
            if (length < 0)
            {
                throw new CorruptedPacketException($"Expect non-negative number for the string length at {m_ptr}");
            }

            if (IsBufferOverflow(length))
            {
                throw new CorruptedPacketException($"Expect {length} bytes of data at {m_ptr}");
            }

            string ret = System.Text.Encoding.UTF8.GetString(m_buffer, m_ptr, length);
            m_ptr += length;
            return ret;
        }

        /// <summary>
        /// Zero returns early because ReadByteArray treats a count of zero as the rest of the
        /// buffer.
        /// </summary>
        protected byte[] ReadBlob()
        {
            int blobLength = ReadInteger();
            if (blobLength < 0)
            {
                throw new CorruptedPacketException($"Expect non-negative number for the blob length at {m_ptr}");
            }

            if (blobLength == 0)
            {
                return new byte[0];
            }

            if (blobLength > 0 && IsBufferOverflow(blobLength))
            {
                throw new CorruptedPacketException($"Expect {blobLength} bytes of data at {m_ptr}");
            }

            return ReadByteArray(blobLength);
        }

        /// <summary>
        /// Does no bounds check of its own. A positive count copies exactly that many bytes; zero
        /// or less copies everything left and moves the cursor to the end.
        /// </summary>
        protected byte[] ReadByteArray(int count)
        {
            byte[] data;
            if (count > 0)
            {
                data = new byte[count];
                Array.Copy(m_buffer, m_ptr, data, 0, count);
                m_ptr += count;
            }
            else
            {
                data = new byte[m_buffer.Length - m_ptr];
                Array.Copy(m_buffer, m_ptr, data, 0, m_buffer.Length - m_ptr);
                m_ptr = m_buffer.Length;
            }
            return data;
        }
        
        /// <summary>
        /// The nested packet parses the same buffer from the current cursor, and this packet then
        /// continues after it. T needs a parameterless constructor.
        /// </summary>
        protected Packet ReadPayload<T>() where T : Packet, new()
        {
            T packet = new T();
            packet.Deserialize(m_buffer, m_ptr);
            m_ptr = packet.m_ptr;
            return packet;
        }

        protected void WriteByte(byte data)
        {
            byte[] buffer = new byte[1];
            buffer[0] = data;
            m_items.Add(buffer);
        }

        protected void WriteShort(short data)
        {
            byte[] buffer = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data));
            m_items.Add(buffer);
        }

        protected void WriteInteger(int data)
        {
            byte[] buffer = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data));
            m_items.Add(buffer);
        }

        protected void WriteInteger64(long data)
        {
            byte[] buffer = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data));
            m_items.Add(buffer);
        }

        protected void WriteGuid(Guid data)
        {
            byte[] buffer = data.ToByteArray();
            m_items.Add(buffer);
        }

        /// <summary>
        /// The first value is whole seconds past the offset, truncated; the second is the
        /// sub-second part in microseconds. A fraction of 1234567 ticks gives 123456, so up to 9
        /// ticks are lost on the round trip.
        /// </summary>
        protected void WriteTimestamp(DateTime data)
        {
            long filetime = data.ToFileTimeUtc();
            int sec = (int) ((filetime - 116444736000000000L) / (1000 * 1000 * 10));
            WriteInteger(sec);
            int ticks = (int) (data.Ticks % (1000 * 1000 * 10)/10);
            WriteInteger(ticks);
        }

        /// <summary>
        /// The prefix counts UTF-8 bytes, not characters, so one character may take several bytes.
        /// A null string throws in GetBytes.
        /// </summary>
        protected void WriteString(string data)
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(data);
            WriteInteger(buffer.Length);
            m_items.Add(buffer);
        }

        protected void WriteBlob(byte[] data)
        {
            WriteInteger(data.Length);
            m_items.Add(data);
        }

        /// <summary>
        /// The nested packet is serialized at once and appended with no length prefix, so a reader
        /// needs its type code to parse it.
        /// </summary>
        protected void WritePayload(Packet p)
        {
            byte[] payload = p.Serialize();
            m_items.Add(payload);
        }
    }
}
