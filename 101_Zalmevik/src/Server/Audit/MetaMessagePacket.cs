/*
 * Bundles several request packets. Each one is serialized and written as a length-prefixed blob,
 * one after another.
 */
using System.Collections.Generic;

namespace Zalmevik.Server.Audit
{
    public class MetaMessagePacket : Packet
    {
        protected List<RequestPacket> m_packets;

        public List<RequestPacket> RequestPackets
        {
            get
            {
                return m_packets;
            }
        }

        public MetaMessagePacket()
        {
        }

        public MetaMessagePacket(List<RequestPacket> packets)
        {
            m_packets = packets;
        }

        public override byte[] Serialize()
        {
            foreach (RequestPacket p in m_packets)
            {
                byte[] payload = p.Serialize();
                WriteBlob(payload);
            }
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_packets = new List<RequestPacket>();
            // Loops until the cursor reaches the end of the whole buffer, so the bundle must be
            // the last data in it. The length prefix is read only to step past it, and each
            // request then parses itself from the shared buffer.
            while (this.m_ptr < buffer.Length)
            {
                int blobLength = ReadInteger();
                RequestPacket packet = ReadPayload<RequestPacket>() as RequestPacket;
                m_packets.Add(packet);
            }
            
        }
    }
}
