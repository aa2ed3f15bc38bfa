/*
 * Wraps every service-to-collector message in the same 12-byte header as requests (type, sequence
 * and flags), followed by the payload. Deserialize picks the payload class from the type code, and
 * Serialize writes the header and then the payload bytes.
 */
namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// The base class of packet flowed from audit service to collector.
    /// </summary>
    public class ResponsePacket : Packet
    {
        /// <summary>
        /// Codes at 0x8000 and above read back as negative shorts, and the cast to this ushort enum
        /// restores them. Wire bytes 80 01 give -32767, which becomes Ack.
        /// </summary>
        public enum PayloadType : ushort
        {
            Unknown = 0x0000,

            /// <summary>
            /// Response with the collector information requested.
            /// </summary>
            CollectorInfoResponse = 0x8000,

            /// <summary>
            /// Response with an ACK corresponding to a request.
            /// </summary>
            Ack = 0x8001,
   
            /// <summary>
            /// Response with an exception.
            /// </summary>
            Exception = 0xffff,
        }

        protected PayloadType m_type;
        protected long m_sequence;
        protected short m_flags;
        protected Packet m_payload;

        public PayloadType Type
        {
            get
            {
                return m_type;
            }
        }

        public long Sequence
        {
            get
            {
                return m_sequence;
            }
        }

        public short Flags
        {
            get
            {
                return m_flags;
            }
        }

        public Packet Payload
        {
            get
            {
                return m_payload;
            }
        }

        /// <summary>
        /// There is no parameterless constructor, so this class cannot be parsed through
        /// ReadPayload, which needs new().
        /// </summary>
        public ResponsePacket(byte[] buffer)
        {
            Deserialize(buffer, 0);
        }

        public ResponsePacket(PayloadType type, long sequence, Packet payload)
        {
            m_type = type;
            m_sequence = sequence;
            // Responses built with this constructor always carry zero flags.
            m_flags = 0x0000;
            m_payload = payload;
        }

        public override byte[] Serialize()
        {
            WriteShort((short)m_type);
            WriteInteger64(Sequence);
            WriteShort(m_flags);
            WritePayload(Payload);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_type = (PayloadType)ReadShort();
            m_sequence = ReadInteger64();
            m_flags = ReadShort();
            // Unknown and any other unlisted code match no case and do not throw, so Payload can
            // be null after a parse that succeeds.
            switch (m_type)
            {
                case PayloadType.Ack:
                    m_payload = ReadPayload<AckPacket>();
                    break;
                case PayloadType.CollectorInfoResponse:
                    m_payload = ReadPayload<CollectorInfoResponsePacket>();
                    break;
                case PayloadType.Exception:
                    m_payload = ReadPayload<ExceptionPacket>();
                    break;
            }
        }
    }
}
