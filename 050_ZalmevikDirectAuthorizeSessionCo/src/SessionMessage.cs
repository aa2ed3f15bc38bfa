/*
 * Every session message derives from this base class, which also decodes incoming messages. Each
 * message begins with one byte naming its type. Serialize here writes that byte, and each subclass
 * calls it first and then appends its own fields. DeserializeMessage reverses this: it reads the
 * byte, builds the matching subclass and lets that subclass's Deserialize read only the fields
 * that follow. A reply id is the request id with the top bit set, so each request and its reply
 * differ only by ReplyFlag.
 */
using System;
using System.IO;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public abstract class SessionMessage : Serializable
    {
        /// <summary>
        /// Each id is stored as a single byte on the wire, so every value must fit in 0 to 255.
        /// Requests take low values, and replies combine them with ReplyFlag. For example,
        /// CreateDesktopRequest 3 becomes CreateDesktopReply 0x80 | 3 = 0x83, which is 131.
        /// </summary>
        protected enum MessageId : byte
        {
            // request messages
            SessionErrorRequestNotUsed      = 1,
            ExitRequest                     = 2,
            CreateDesktopRequest            = 3,
            DeleteDesktopRequest            = 4,
            GetDesktopsRequest              = 5,
            GetDesktopNameRequest           = 6,
            DeleteAllDesktopsRequest        = 7,
            SwitchToDesktopRequest          = 8,
            SetDesktopBackgroundRequest     = 9,
            GetActiveDesktopNameRequest     = 10,

            // reply messages
            ReplyFlag                       = 0x80,
            /// <summary>
            /// Bit 0x80 marks a reply, so request ids must stay below 0x80 to keep the request and
            /// reply ranges apart. Here 0x80 | 1 gives 0x81.
            /// </summary>
            SessionErrorReply               = ReplyFlag | SessionErrorRequestNotUsed,
            ExitReply                       = ReplyFlag | ExitRequest,
            CreateDesktopReply              = ReplyFlag | CreateDesktopRequest,
            DeleteDesktopReply              = ReplyFlag | DeleteDesktopRequest,
            GetDesktopsReply                = ReplyFlag | GetDesktopsRequest,
            GetDesktopNameReply             = ReplyFlag | GetDesktopNameRequest,
            DeleteAllDesktopsReply          = ReplyFlag | DeleteAllDesktopsRequest,
            SwitchToDesktopReply            = ReplyFlag | SwitchToDesktopRequest,
            SetDesktopBackgroundReply       = ReplyFlag | SetDesktopBackgroundRequest,
            GetActiveDesktopNameReply       = ReplyFlag | GetActiveDesktopNameRequest,
        }

        /// <summary>
        /// Each subclass constructor sets this field. Serialize writes it as the first byte, and
        /// DeserializeMessage switches on it, so each subclass's value must match the switch case
        /// that builds that subclass.
        /// </summary>
        protected MessageId MessageType;

        /// <summary>
        /// The method reads from the stream's current position. It consumes the type byte plus
        /// whatever fields the chosen subclass reads, and it neither closes nor rewinds the stream.
        /// </summary>
        public static SessionMessage DeserializeMessage(Stream stream)
        {
            var simpleBinaryReader = new SimpleBinaryReader(stream);
            SessionMessage result;

            // The cast accepts any byte value. Values with no case below, such as 0 or 0x7F, fall
            // through to default.
            var messageType = (MessageId)simpleBinaryReader.ReadByte();

            switch (messageType)
            {
                case MessageId.SessionErrorReply:
                    result = new SessionErrorReply();
                    break;

                case MessageId.ExitRequest:
                    result = new ExitRequest();
                    break;

                case MessageId.ExitReply:
                    result = new ExitReply();
                    break;

                case MessageId.CreateDesktopRequest:
                    result = new CreateDesktopRequest();
                    break;

                case MessageId.CreateDesktopReply:
                    result = new CreateDesktopReply();
                    break;

                case MessageId.DeleteDesktopRequest:
                    result = new DeleteDesktopRequest();
                    break;

                case MessageId.DeleteDesktopReply:
                    result = new DeleteDesktopReply();
                    break;

                case MessageId.DeleteAllDesktopsRequest:
                    result = new DeleteAllDesktopsRequest();
                    break;

                case MessageId.DeleteAllDesktopsReply:
                    result = new DeleteAllDesktopsReply();
                    break;

                case MessageId.GetDesktopsRequest:
                    result = new GetDesktopsRequest();
                    break;

                case MessageId.GetDesktopsReply:
                    result = new GetDesktopsReply();
                    break;

                case MessageId.GetDesktopNameRequest:
                    result = new GetDesktopNameRequest();
                    break;

                case MessageId.GetDesktopNameReply:
                    result = new GetDesktopNameReply();
                    break;

                case MessageId.SwitchToDesktopRequest:
                    result = new SwitchToDesktopRequest();
                    break;

                case MessageId.SwitchToDesktopReply:
                    result = new SwitchToDesktopReply();
                    break;

                case MessageId.GetActiveDesktopNameRequest:
                    result = new GetActiveDesktopNameRequest();
                    break;

                case MessageId.GetActiveDesktopNameReply:
                    result = new GetActiveDesktopNameReply();
                    break;

                // An unknown id throws instead of returning null, so a caller never receives a
                // partly built message. The text shows the cast value; for example, 0x7F appears
                // as 127 because no enum name matches it.
                default:
                    throw new Exception(SafeFormat.Format("Unknown message type {0}", messageType));
            }
            // The same reader is passed on, so Deserialize continues right after the type byte.
            // This is why no subclass reads MessageType itself.
            result.Deserialize(simpleBinaryReader);
            return result;
        }

        public static SessionMessage FromByteArray(byte[] serializedMessage)
        {
            // The stream wraps the same array without writing to it and decodes from the start.
            // Any bytes after the message are left unread.
            var stream = new MemoryStream(serializedMessage, false);
            return DeserializeMessage(stream);
        }

        /// <summary>
        /// This writes only the type byte. Every subclass calls it before writing its own fields,
        /// so the byte always comes first, which matches what DeserializeMessage reads first.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write((byte)MessageType);
        }
    }
}
