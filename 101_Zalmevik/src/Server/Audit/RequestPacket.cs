/*
 * Wraps every collector-to-service message in a 12-byte header (a 2-byte type code, an 8-byte
 * sequence and 2-byte flags), followed directly by the payload packet. Deserialize reads the
 * header and uses the type code to choose the payload class, which then parses on from the same
 * buffer. Serialize writes the header and then the payload's own bytes. The type code is the only
 * record of the payload's class, so it must match the payload passed to the constructor.
 */
using Zalmevik.Garratia;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// The base class of packet flowed from collector to audit service.
    /// </summary>
    public class RequestPacket : Packet
    {
        /// <summary>
        /// Values are the 2-byte type codes on the wire. Every value has a case in Deserialize, and
        /// a new value needs a matching case there or parsing throws.
        /// </summary>
        public enum PayloadType : ushort
        {
            /// <summary>
            /// Request a new connection.
            /// </summary>
            RequestConnection = 0,

            /// <summary>
            /// Request the ACK for last packet.
            /// </summary>
            AckRequest = 1,

            /// <summary>
            /// Start a terminal session.
            /// </summary>
            StartTerminalSession = 2,

            /// <summary>
            /// Terminate a terminal session.
            /// </summary>
            EndTerminalSession = 3,

            /// <summary>
            /// Stream a terminal session.
            /// </summary>
            TerminalData = 4,

            /// <summary>
            /// Request the window size change for a session.
            /// </summary>
            WindowSize = 5,

            /// <summary>
            /// Request the collector information.
            /// </summary>
            CollectorInfoRequest = 6,

            /// <summary>
            /// Request the active session list.
            /// </summary>
            ActiveSessionList = 7,

            /// <summary>
            /// Request the audit service to process a meta message.
            /// </summary>
            MetaMessage = 8,

            /// <summary>
            /// Continue a terminal session.
            /// </summary>
            ContinueTerminalSession = 9,
        }

        /// <summary>
        /// Bit value meant for the 2-byte flags field; this class itself stores and writes flags
        /// without reading their bits.
        /// </summary>
        public static short ACK_REQUIRED = 0x0001;

        protected PayloadType m_type;
        protected long m_sequence;
        protected Packet m_payload;
        protected short m_flags;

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

        public RequestPacket()
        {
        }

        /// <summary>
        /// Parses a complete request starting at offset 0. It throws CorruptedPacketException on
        /// short data or an unknown type.
        /// </summary>
        public RequestPacket(byte[] buffer)
        {
            Deserialize(buffer, 0);
        }

        /// <summary>
        /// Type and payload are stored as given; nothing here checks that the type code matches the
        /// payload's class.
        /// </summary>
        public RequestPacket(PayloadType type, long sequence, short flags, Packet payload)
        {
            m_type = type;
            m_sequence = sequence;
            m_flags = flags;
            m_payload = payload;
        }

        /// <summary>
        /// With a WindowSize payload the output is 12 header bytes plus the payload's 40 bytes, 52
        /// in all. m_payload must be non-null.
        /// </summary>
        public override byte[] Serialize()
        {
            WriteShort((short)m_type);
            WriteInteger64(m_sequence);
            WriteShort(m_flags);
            WritePayload(m_payload);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            // ReadShort returns a signed value and the cast keeps its bits, so 00 05 on the wire
            // becomes WindowSize.
            m_type = (PayloadType)ReadShort();
            m_sequence = ReadInteger64();
            m_flags = ReadShort();
            switch (m_type)
            {
                case PayloadType.RequestConnection:
                    m_payload = ReadPayload<RequestConnectionPacket>();
                    break;

                case PayloadType.AckRequest:
                    m_payload = ReadPayload<AckRequestPacket>();
                    break;

                case PayloadType.CollectorInfoRequest:
                    m_payload = ReadPayload<CollectorInfoRequestPacket>();
                    break;

                case PayloadType.StartTerminalSession:
                    m_payload = ReadPayload<StartTerminalSessionPacket>();
                    break;

                case PayloadType.ContinueTerminalSession:
                    m_payload = ReadPayload<ContinueTerminalSessionPacket>();
                    break;

                case PayloadType.EndTerminalSession:
                    m_payload = ReadPayload<EndTerminalSessionPacket>();
                    break;

                case PayloadType.TerminalData:
                    m_payload = ReadPayload<TerminalDataPacket>();
                    break;

                case PayloadType.WindowSize:
                    m_payload = ReadPayload<WindowSizePacket>();
                    break;

                case PayloadType.ActiveSessionList:
                    m_payload = ReadPayload<ActiveSessionListPacket>();
                    break;

                case PayloadType.MetaMessage:
                    m_payload = ReadPayload<MetaMessagePacket>();
                    break;

                // Unknown codes are rejected here because payloads carry no length, so there is no
                // way to skip over one.
                default:
                    throw new CorruptedPacketException($"Unknown payload type: {m_type}");
            }
        }
    }
}
