using System;
using System.IO;

using Zalmevik.Garratia;


namespace Zalmevik.DirectAudit.Common.Logic
{
    // http://en.wikipedia.org/wiki/Marker_(computing)
    // http://en.wikipedia.org/wiki/Recommended_Stream_Separator
    // http://en.wikipedia.org/wiki/Tag-length-value
    /// <summary>
    /// Session messages
    /// </summary>
    public abstract class WashSessionMessage : Serializable
    {
        /// <summary>
        /// Message types.
        /// </summary>
        protected enum MessageId : byte // only one byte on the wire
        {
            /// <summary>
            /// Not used request with code 1 is reserved. Did not implement now.
            /// </summary>
            WashSessionErrorRequestNotUsed = 1,

            /// <summary>
            /// Request Message type for Desktop switch request.
            /// </summary>
            DesktopSwitch = 2,

            /// <summary>
            /// Request Message type for Desktop info updation to ART service.
            /// </summary>
            DesktopInfoUpdate = 3,

            /// <summary>
            /// Request Message type for Video audit updation to ART service.
            /// </summary>
            VideoAuditInfo = 4,
            

            /// <summary>
            /// reply message is the request Message OR'ed with binary 1000 0000
            /// </summary>
            ReplyFlag = 0x80, // 1000 0000

            /// <summary>
            /// Reply to error request message ErrorRequestNotUsed.
            /// </summary>
            WashSessionErrorReply = WashSessionErrorRequestNotUsed | ReplyFlag,

            /// <summary>
            /// Reply to Desktop switch request.
            /// </summary>
            DesktopSwitchReply = DesktopSwitch | ReplyFlag,

            /// <summary>
            /// Reply to Desktop information updation request.
            /// </summary>
            DesktopInfoUpdateReply = DesktopInfoUpdate | ReplyFlag,

            /// <summary>
            /// Reply to Video audit updation request.
            /// </summary>
            VideoAuditInfoReply = VideoAuditInfo | ReplyFlag
            
        }

        /// <summary>
        /// Message type.
        /// </summary>
        protected MessageId MessageType;

        /// <summary>
        /// Deserialize the message with streaming. There will be unmatch issue when server and agent communicate
        /// with different version and if new version with additional fields during Deserialization.
        /// The new version just don't read remained part of message and receivor's length mis-align.
        /// </summary>
        /// <param name="stream">byte array stream</param>
        /// <returns></returns>
        public static WashSessionMessage DeserializeMessage(Stream stream)
        {
            // The reader and the message it builds share one position in the stream, so the tag
            // and the fields are read in the order the writer wrote them.
            SimpleBinaryReader r = new SimpleBinaryReader(stream);
            WashSessionMessage retVal;

            // The first byte is always the type tag written by the base Serialize; a cast to the
            // enum cannot fail, so an unknown value is only caught by the default case below.
            MessageId type = (MessageId)r.ReadByte();



            // Each tag maps to exactly one class, and that class's constructor sets the same tag;
            // a new message needs a case here and a matching MessageId value, or it cannot be read
            // back.
            switch (type)
            {
                // Deserialize the received error reply message from the server.
                case MessageId.WashSessionErrorReply:
                    // Only the reply form of the error message is readable; a tag of 1 without the
                    // reply flag falls through to the default case.
                    retVal = new WashSessionErrorReply();
                    break;


                // Deserialize the received desktop switch request message.
                case MessageId.DesktopSwitch:
                    retVal = new DesktopSwitchWashRequest();
                    break;


                // Deserialize the received desktop Switch reply message from the server.
                case MessageId.DesktopSwitchReply:
                    retVal = new DesktopSwitchWashReply();
                    break;


                // Deserialize the received desktop information update request message from the server.
                case MessageId.DesktopInfoUpdate:
                    retVal = new DesktopInfoUpdateWashRequest();
                    break;


                // Deserialize the received desktop information update reply message from the server.
                case MessageId.DesktopInfoUpdateReply:
                    retVal = new DesktopInfoUpdateWashReply();
                    break;


                // Deserialize the received video audit information update request message.
                case MessageId.VideoAuditInfo:
                    retVal = new VideoAuditUpdateWashRequest();
                    break;


                // Deserialize the received video audit information update reply message.
                case MessageId.VideoAuditInfoReply:
                    retVal = new VideoAuditUpdateWashReply();
                    break;


                default:
                    // Any tag not listed, such as 0 or 0x85, stops the read here before any field
                    // is consumed.
                    throw new Exception(SafeFormat.Format("Unknown message type {0}", type) );

            }
            // Deserialize reads only the fields after the tag, since the tag was already consumed
            // above.
            retVal.Deserialize(r);
            return retVal;

        }

        /// <summary>
        /// Converts byte array to a message object.
        /// </summary>
        /// <param name="serializedMessage">byte array</param>
        /// <returns>WashSessionMessage object</returns>
        public static WashSessionMessage FromByteArray(byte[] serializedMessage)
        {

            // The stream is opened read-only, and it covers the whole array, so the array must
            // start with the tag byte.
            return DeserializeMessage( new MemoryStream(serializedMessage,false) );

        }

        /// <summary>
        /// Serialize the message type of all messages. Derived messages shouldn't append
        /// anything in the serialized WashSessionMessage.
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The tag is always the first byte on the wire; derived classes call this first and
            // then append their fields in a fixed order.
            simpleBinaryWriter.Write((byte)this.MessageType);
        }
    }
}
