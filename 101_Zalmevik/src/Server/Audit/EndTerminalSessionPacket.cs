using System;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Request for the end of a terminal session.
    /// </summary>
    /// <remarks>
    /// A collector MUST send this packet immediately before closing a terminal session.
    /// </remarks>
    public class EndTerminalSessionPacket : Packet
    {
        protected Guid m_guid;
        protected DateTime m_timestamp;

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

        public EndTerminalSessionPacket()
        {
        }

        public EndTerminalSessionPacket(Guid guid, DateTime timestamp)
        {
            m_guid = guid;
            m_timestamp = timestamp;
        }

        /// <summary>
        /// Body is the 16-byte session Guid and an 8-byte timestamp, 24 bytes in all.
        /// Sub-microsecond precision of the timestamp is lost on the round trip.
        /// </summary>
        public override byte[] Serialize()
        {
            WriteGuid(m_guid);
            WriteTimestamp(m_timestamp);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_guid = ReadGuid();
            m_timestamp = ReadTimestamp();
        }
    }
}
