/*
 * Defines the exception response and the kinds of payload it can carry. ExceptionPacket writes a
 * sequence number, a 4-byte type code and then the nested payload with no length prefix, so the
 * reader picks the payload class from the type code alone. Each payload class either carries one
 * length-prefixed UTF-8 reason or carries nothing and adds no bytes.
 */
using System;
using Zalmevik.Garratia;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Reponse with an exception.
    /// </summary>
    public class ExceptionPacket : Packet
    {
        /// <summary>
        /// Values are sent as 4-byte integers. Deserialize maps each of the five to its payload
        /// class, so a new value needs a new case there.
        /// </summary>
        public enum PayloadType
        {
            FatalError = 0x0000,
            Shutdown = 0x0001,
            ServerBusy = 0x0002,
            SqlError = 0x0003,
            SessionError = 0x0004,
        }

        protected long m_sequenceNumber;
        protected PayloadType m_type;
        protected Packet m_payload;

        public Packet Payload
        {
            get
            {
                return m_payload;
            }
        }

        public ExceptionPacket()
        {
        }

        public ExceptionPacket(long sequenceNumber, PayloadType type, Packet payload)
        {
            m_sequenceNumber = sequenceNumber;
            m_type = type;
            m_payload = payload;
        }

        /// <summary>
        /// Written order is the 8-byte sequence, the 4-byte type, then the payload bytes. m_payload
        /// must be non-null because its Serialize is called directly.
        /// </summary>
        public override byte[] Serialize()
        {
            Log.Verbose("- Exception type: {0}", m_type);
            WriteInteger64(m_sequenceNumber);
            WriteInteger((int)m_type);
            WritePayload(m_payload);
            return base.Serialize();
        }

        /// <summary>
        /// Calls base first so the cursor starts at ptr, then reads fields in write order. The
        /// chosen payload parses from where the type code ends and moves this cursor past itself.
        /// </summary>
        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_sequenceNumber = ReadInteger64();
            // A code outside the enum is kept as its cast number and matches no case, which leaves
            // the payload null instead of throwing.
            m_type = (PayloadType)ReadInteger();
            switch (m_type)
            {
                case PayloadType.FatalError:
                    m_payload = ReadPayload<FatalErrorExceptionPacket>();
                    break;

                case PayloadType.ServerBusy:
                    m_payload = ReadPayload<ServerBusyExceptionPacket>();
                    break;

                case PayloadType.Shutdown:
                    m_payload = ReadPayload<ShutdownExceptionPacket>();
                    break;

                case PayloadType.SqlError:
                    m_payload = ReadPayload<SqlErrorExceptionPacket>();
                    break;
                case PayloadType.SessionError:
                    m_payload = ReadPayload<SessionErrorExceptionPacket>();
                    break;
            }
        }
    }

    /// <summary>
    /// Fatal error occurred on audit service.
    /// </summary>
    public class FatalErrorExceptionPacket : Packet
    {
        /// <summary>
        /// Filled by the constructor or by Deserialize. Serialize needs it non-null because the
        /// string is UTF-8 encoded.
        /// </summary>
        protected string m_reason;

        public string Reason
        {
            get
            {
                return m_reason;
            }
        }

        public FatalErrorExceptionPacket()
        {
        }

        public FatalErrorExceptionPacket(string reason)
        {
            m_reason = reason;
        }

        public override byte[] Serialize()
        {
            Log.Verbose("- Reason: {0}", m_reason);
            WriteString(m_reason);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_reason = ReadString();
        }
    }
    
    /// <summary>
    /// Audit service is shutting down.
    /// </summary>
    /// <remarks>
    /// After receiving this packet, a collector MUST close the connection.
    /// </remarks>
    public class ShutdownExceptionPacket : Packet
    {
    }

    /// <summary>
    /// Audit service has too many connections.
    /// </summary>
    /// <remarks>
    /// After receiving this packet, a collector MUST close the connection.
    /// </remarks>
    public class ServerBusyExceptionPacket : Packet
    {
    }

    public class SessionErrorExceptionPacket : Packet
    {
        public string Reason { get; set; }

        /// <summary>
        /// Both constructors keep Reason non-null so Serialize can encode it; only the public
        /// setter can put null back.
        /// </summary>
        public SessionErrorExceptionPacket()
        {
            Reason = string.Empty;
        }

        public SessionErrorExceptionPacket(string reason)
        {
            Reason = reason ?? string.Empty;
        }

        public override byte[] Serialize()
        {
            WriteString(Reason);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            Reason = ReadString();
        }
    }

    /// <summary>
    /// Error happened while database operations.
    /// </summary>
    public class SqlErrorExceptionPacket : Packet
    {
        /// <summary>
        /// Uses the same layout as the fatal-error payload: one length-prefixed UTF-8 reason, which
        /// must be non-null to serialize.
        /// </summary>
        protected string m_reason;

        public string Reason
        {
            get
            {
                return m_reason;
            }
        }

        public SqlErrorExceptionPacket()
        {
        }

        public SqlErrorExceptionPacket(string reason)
        {
            m_reason = reason;
        }

        public override byte[] Serialize()
        {
            Log.Verbose("- Reason: {0}", m_reason);
            WriteString(m_reason);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_reason = ReadString();
        }
    }
}
