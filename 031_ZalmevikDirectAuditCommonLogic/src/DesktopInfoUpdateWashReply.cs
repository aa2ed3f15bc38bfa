using System.IO;

using Zalmevik.Garratia;


namespace Zalmevik.DirectAudit.Common.Logic
{
    // http://en.wikipedia.org/wiki/Marker_(computing)
    // http://en.wikipedia.org/wiki/Recommended_Stream_Separator
    // http://en.wikipedia.org/wiki/Tag-length-value

    /// <summary>
    /// Desktop information reply message.
    /// </summary>
    public class DesktopInfoUpdateWashReply : WashSessionMessage
    {

        /// <summary>
        /// Error codes of desktop information reply messages.
        /// </summary>
        public enum errorCode : byte
        {
            /// <summary>
            /// Desktop information updation is accepted.
            /// </summary>
            deskTopInfoAccepted = 0x01, 

            /// <summary>
            /// Desktop information updation is rejected.
            /// </summary>
            deskTopInfoRejected = 0x02

        }

        /// <summary>
        /// Error code for the desktop information updation
        /// </summary>
        public errorCode ErrorCode { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DesktopInfoUpdateWashReply()
        {
            // Tag 0x83 is DesktopInfoUpdate OR'ed with the reply flag.
            this.MessageType = MessageId.DesktopInfoUpdateReply;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="simpleBinaryWriter">simpleBinaryWriter holding associated Stream.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // The code takes exactly one byte on the wire, so any future values must fit in a
            // byte.
            simpleBinaryWriter.Write((byte)ErrorCode);

        }

        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="simpleBinaryReader">simpleBinaryReader simpleBinaryReader holding associated Stream of message.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {

            // The cast does not check the value, so a byte other than 1 or 2 still becomes an
            // errorCode that matches neither named member. Callers should not assume it is
            // accepted or rejected.
            ErrorCode = (errorCode)simpleBinaryReader.ReadByte();
        }

        /// <summary>
        /// Converts desktop information update reply to a string data.
        /// </summary>
        /// <returns>desktop information update reply as string.</returns>
        public override string ToString() // to debug
        {
            // Only the tag is shown; ErrorCode is left out of this text.
            return SafeFormat.Format(@"(MessageType={0} ", MessageType);
        }




    }
}
