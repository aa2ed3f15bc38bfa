/*
 * Base of every pipe message and the decoder that picks the concrete type. Each message starts
 * with a 16-bit ID taken from MessageType. Subclasses call base.Serialize first and then append
 * their fields. DeserializeMessage reads the ID, creates the matching type and lets its
 * Deserialize read only the fields. A reply ID is its request ID with the top bit set.
 */
using System;
using System.IO;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Dz
{
    public abstract class WdadMessage : Serializable
    {
        #region enumerations

        /// <summary>
        /// IDs are 16-bit, and a reply sets bit 15. For example, SwitchDesktopRequest 0x0003
        /// becomes SwitchDesktopReply 0x8003, and the error reply is 0x8001.
        /// </summary>
        protected enum MessageID : ushort
        {
            WdadErrorRequestNotUsed     = 0x0001,
            ReplyFlag                   = 1 << 15,

            UpdateAuditStateRequest     = 0x0002,

            WdadErrorReply              = ReplyFlag | WdadErrorRequestNotUsed,
            UpdateAuditStateReply       = ReplyFlag | UpdateAuditStateRequest,

            SwitchDesktopRequest        = 0x0003,
            SwitchDesktopReply          = ReplyFlag | SwitchDesktopRequest,

            SendAuditNotificationRequest = 0x0004,
            SendAuditNotificationReply   = ReplyFlag | SendAuditNotificationRequest,

            GetGpAuditInfoRequest       = 0x0005,
            GetGpAuditInfoReply         = ReplyFlag | GetGpAuditInfoRequest,
        };
        #endregion

        /// <summary>
        /// Set by each subclass constructor; this is the value written first on the wire.
        /// </summary>
        protected MessageID     MessageType;

        #region public static functions

        public static WdadMessage DeserializeMessage(System.IO.Stream stream)
        {
            SimpleBinaryReader simpleBinaryReader = new SimpleBinaryReader(stream);
            WdadMessage result;

            // Read directly from the stream with no length prefix, so each Deserialize must
            // consume exactly the bytes its Serialize wrote.
            ushort receivedMessageID = simpleBinaryReader.ReadUInt16();
            switch ((MessageID)receivedMessageID)
            {
                case MessageID.WdadErrorReply:
                    result = new WdadErrorReply();
                    break;

                case MessageID.UpdateAuditStateRequest:
                    result = new UpdateAuditStateRequest();
                    break;

                case MessageID.UpdateAuditStateReply:
                    result = new UpdateAuditStateReply();
                    break;

                case MessageID.SwitchDesktopRequest:
                    result = new SwitchDesktopRequest();
                    break;

                case MessageID.SwitchDesktopReply:
                    result = new SwitchDesktopReply();
                    break;

                case MessageID.SendAuditNotificationRequest:
                    result = new SendAuditNotificationRequest();
                    break;

                case MessageID.SendAuditNotificationReply:
                    result = new SendAuditNotificationReply();
                    break;

                case MessageID.GetGpAuditInfoRequest:
                    result = new GetGpAuditInfoRequest();
                    break;

                case MessageID.GetGpAuditInfoReply:
                    result = new GetGpAuditInfoReply();
                    break;

                // Any other ID throws, including 0x0001, which serves only to build the error
                // reply ID.
                default:
                    throw new Exception(SafeFormat.Format("Unknown message type {0}", (MessageID)receivedMessageID));
            }

            result.Deserialize(simpleBinaryReader);

            return result;
        }

        /// <summary>
        /// Decodes a message held in a byte array through a read-only MemoryStream.
        /// </summary>
        public static WdadMessage FromByteArray(byte[] serializedMessage)
        {
            return DeserializeMessage(new MemoryStream(serializedMessage, false));
        }

        #endregion

        #region IDSerializable Member Functions

        /// <summary>
        /// Writes only the ID as an unsigned 16-bit value; each override calls this first so the ID
        /// comes before its fields.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write((UInt16)MessageType);
        }
        #endregion
    }
}
