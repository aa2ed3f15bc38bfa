/*
 * Carries one 64-bit sequence number as the payload of an Ack response. Serialize queues it as 8
 * big-endian bytes before the buffer is assembled, and Deserialize reads those 8 bytes back from
 * the given offset.
 */
using Zalmevik.Garratia;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// ACK of a requested packet.
    /// </summary>
    public class AckPacket : Packet
    {
        protected long m_sequenceNumber;
        
        public AckPacket()
        {
        }

        public AckPacket(long sequenceNumber)
        {
            m_sequenceNumber = sequenceNumber;
        }
        
        public override byte[] Serialize()
        {
            Log.Verbose("- Sequence: {0}", m_sequenceNumber);
            WriteInteger64(m_sequenceNumber);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_sequenceNumber = ReadInteger64();
        }
    }
}
