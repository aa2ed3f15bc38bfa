using Zalmevik.Garratia;


namespace Zalmevik.DirectAudit.Common.Logic
{
    // http://en.wikipedia.org/wiki/Marker_(computing)
    // http://en.wikipedia.org/wiki/Recommended_Stream_Separator
    // http://en.wikipedia.org/wiki/Tag-length-value

    /// <summary>Reply to error request.</summary>
    public class WashSessionErrorReply : WashSessionMessage
    {
        /// <summary>
        ///     Message Text explaining error
        /// </summary>
        public string ShortMessage { get; set; }

        /// <summary>
        ///     Detailed explanation of error.
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WashSessionErrorReply()
        {
            // 0x81 is the error reply tag, 1 OR'ed with the 0x80 reply flag.
            this.MessageType = MessageId.WashSessionErrorReply;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="simpleBinaryWriter">simpleBinaryWriter holding associated Stream.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The field order here, ShortMessage then Detail, must match the reads in Deserialize.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ShortMessage);
            simpleBinaryWriter.Write(Detail);
        }

        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="simpleBinaryReader">simpleBinaryReader simpleBinaryReader holding associated Stream of message.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Each string is read in the same order it was written; swapping them would silently
            // exchange the two texts.
            ShortMessage = simpleBinaryReader.ReadString();
            Detail = simpleBinaryReader.ReadString();
        }

        /// <summary>
        /// Converts error reply to a string data.
        /// </summary>
        /// <returns>error reply as string.</returns>
        public override string ToString() // to debug
        {
            return SafeFormat.Format(@"(MessageType={0}, ShortMessage='{1}', Detail='{2}')", MessageType, ShortMessage, Detail);
        }


    }
}
