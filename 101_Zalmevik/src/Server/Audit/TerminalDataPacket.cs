/*
 * Carries one chunk of a session's terminal stream: a GUID, a timestamp, a 1-byte stream code and
 * the data as a length-prefixed blob.
 */
using System;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Contains terminal data.
    /// </summary>
    /// <remarks>
    /// A collector MAY send multiple packets of this type before closing a terminal session.
    /// </remarks>
    public class TerminalDataPacket : Packet
    {
        public enum StreamType : byte
        {
            StandardOut = 0x00,
            StandardIn = 0x01,
            StandardError = 0x02,
        }

        protected Guid m_guid;
        protected DateTime m_timestamp;
        protected StreamType m_streamID;
        protected byte[] m_data;

        public Guid Guid
        {
            get
            {
                return m_guid;
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
        }

        public StreamType StreamID
        {
            get
            {
                return m_streamID;
            }
        }

        public byte[] Data
        {
            get
            {
                return m_data;
            }
        }

        public TerminalDataPacket()
        {
        }

        /// <summary>
        /// The stream byte is cast without a check, so values other than 0 to 2 are kept as plain
        /// numbers.
        /// </summary>
        public TerminalDataPacket(Guid guid, DateTime timestamp, byte streamID, byte[] data)
        {
            m_guid = guid;
            m_timestamp = timestamp;
            m_streamID = (StreamType)streamID;
            m_data = data;
        }

        public override byte[] Serialize()
        {
            WriteGuid(m_guid);
            WriteTimestamp(m_timestamp);
            WriteByte((byte)m_streamID);
            // m_data must be non-null. An empty array writes only the 4-byte zero length, for 29
            // bytes in all, and reads back as an empty array.
            WriteBlob(m_data);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_guid = ReadGuid();
            m_timestamp = ReadTimestamp();
            m_streamID = (StreamType)ReadByte();
            // ReadBlob throws CorruptedPacketException for a negative length or for one longer
            // than the bytes that remain.
            m_data = ReadBlob();
        }
    }
}
