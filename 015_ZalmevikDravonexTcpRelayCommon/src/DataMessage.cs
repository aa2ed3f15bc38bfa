using System;
using System.IO;
using Zalmevik.Dravonex.TcpRelay.Common;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// Carries a relayed data payload between endpoints
    /// </summary>
    public class DataMessage : ControlMessage
    {
        //
        // Signify version of this message by which fields are included in serialization
        // 1: Original msg
        // 2: Append Continues flag (generally true for all TLS messages except terminal chunk of a multi-message transmit)
        // 3: Append MessageSendTime
        private const byte CURRENT_PACKET_VERSION = 3;

        /// <summary>
        /// Only the slice Buffer[m_offset, m_offset + m_length) is sent, so callers can pass a
        /// larger shared array.
        /// </summary>
        protected int m_offset;
        protected int m_length;

        public string TargetId { get; private set; }

        public string SourceId { get; set; }

        public byte[] Buffer { get; private set; }

        public bool Success { get; private set; }

        public string Error { get; private set; }

        public bool Continues { get; set; }

        public bool IsBroadcast { get; set; }

        public long MessageSendTime { get; set; }

        /// <summary>
        /// Default constructor
        /// De-serialization only!
        /// </summary>
        internal DataMessage()
        {
            // Defaults hold when older frames omit the trailing fields.
            IsBroadcast = false;
            Continues = false;
        }

        /// <summary>
        /// Default constructor
        /// To be sent by either host or client
        /// </summary>
        public DataMessage(string channel, string target, string source, byte[] buffer)
            :this(channel, target, source, buffer, 0, buffer.Length, true, "")
        {
            IsBroadcast = false;
            Continues = false;
        }

        /// <summary>
        /// Default constructor
        /// To be sent by either host or client
        /// </summary>
        public DataMessage(string channel, string target, string source, byte[] buffer, int offset, int length, bool success, string error)
        {
            this.OperationId = channel;
            this.TargetId = target;
            this.Buffer = buffer;
            this.SourceId = source;
            this.Success = success;
            this.Error = error ?? "";

            m_offset = offset;
            m_length = length;

            IsBroadcast = false;
            Continues = false;
            MessageSendTime = 0;
        }

        /// <summary>
        /// Return the type of message for reconstruction as the appropriate class
        /// </summary>
        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.Data;
            }
        }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            writer.Write(TargetId);
            writer.Write(SourceId);
            writer.Write(this.Success);
            writer.Write(this.Error);

            // Length prefix lets the reader take exactly the payload; a zero length writes no
            // payload bytes.
            writer.Write(m_length);
            if (m_length > 0)
            {
                writer.Write(Buffer, m_offset, m_length);
            }

            // Trailing layout is a byte 1, IsBroadcast, the packet version, Continues, then
            // MessageSendTime, and Deserialize depends on that order.
            writer.Write((byte)1);
            writer.Write(IsBroadcast);

            writer.Write(CURRENT_PACKET_VERSION);
            writer.Write(Continues);

            writer.Write(MessageSendTime);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            TargetId = reader.ReadString();
            SourceId = reader.ReadString();
            Success = reader.ReadBoolean();
            Error = reader.ReadString();

            // After deserialization m_offset is 0 and the whole Buffer is the payload; with a zero
            // length Buffer stays null.
            m_length = reader.ReadInt32();
            if (m_length > 0)
            {
                Buffer = reader.ReadBytes(m_length);
            }
            
            // Older frames end after the payload, leaving IsBroadcast, Continues and
            // MessageSendTime at their defaults.
            if (reader.BaseStream.Position != reader.BaseStream.Length)
            { 
                // This first byte is read into version but replaced by the byte after IsBroadcast
                // when that byte is present.
                byte version = reader.ReadByte();
                IsBroadcast = reader.ReadBoolean();

                if (reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    version = reader.ReadByte();
                }

                // Each later field is read only if the version allows it and bytes remain, so
                // short frames do not throw.
                if (version >= 2 && reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    Continues = reader.ReadBoolean();
                }

                if (version >= 3 && reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    MessageSendTime = reader.ReadInt64();
                } else
                {
                    MessageSendTime = 0;
                }
            }
        }        
    }
}
