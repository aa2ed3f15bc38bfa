using System.IO;

using Zalmevik.Garratia;


namespace Zalmevik.DirectAudit.Common.Logic
{
    // http://en.wikipedia.org/wiki/Marker_(computing)
    // http://en.wikipedia.org/wiki/Recommended_Stream_Separator
    // http://en.wikipedia.org/wiki/Tag-length-value

    /// <summary>
    /// Video audit information reply message.
    /// </summary>
    public class VideoAuditUpdateWashReply : WashSessionMessage
    {

        /// <summary>
        /// Error codes of video audit information reply messages.
        /// </summary>
        public enum errorCode : byte
        {
            /// <summary>
            /// Video audit information updation is accepted.
            /// </summary>
            videoAuditInfoAccepted = 0x01,

            /// <summary>
            /// Video audit information updation is rejected.
            /// </summary>
            videoAuditInfoRejected = 0x02

        }

        /// <summary>
        /// Error code for the video audit information updation
        /// </summary>
        public errorCode ErrorCode { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public VideoAuditUpdateWashReply()
        {
            // Tag 0x84 is VideoAuditInfo OR'ed with the reply flag.
            this.MessageType = MessageId.VideoAuditInfoReply;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="simpleBinaryWriter">simpleBinaryWriter holding associated Stream.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // The code is sent as one raw byte, where 1 means accepted and 2 means rejected.
            simpleBinaryWriter.Write((byte)ErrorCode);

        }

        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="simpleBinaryReader">simpleBinaryReader simpleBinaryReader holding associated Stream of message.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {

            // The cast does not check the value, so a 0 or any value other than 1 or 2 is kept as
            // it is. A caller should check for the named values rather than treat anything that is
            // not rejected as accepted.
            ErrorCode = (errorCode)simpleBinaryReader.ReadByte();
        }

        /// <summary>
        /// Converts video audit information update reply to a string data.
        /// </summary>
        /// <returns>video audit information update reply as string.</returns>
        public override string ToString() // to debug
        {
            // Only the tag is shown, so ErrorCode has to be read from the property.
            return SafeFormat.Format(@"(MessageType={0} ", MessageType);
        }




    }
}
