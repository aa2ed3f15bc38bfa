using Zalmevik.Garratia;



namespace Zalmevik.DirectAudit.Common.Logic
{
    // http://en.wikipedia.org/wiki/Marker_(computing)
    // http://en.wikipedia.org/wiki/Recommended_Stream_Separator
    // http://en.wikipedia.org/wiki/Tag-length-value

    /// <summary>
    /// Desktop switch reply message.
    /// </summary>
    public class DesktopSwitchWashReply : WashSessionMessage
    {
        /// <summary>
        /// constructor.
        /// </summary>

        public DesktopSwitchWashReply()
        {
            // Tag 0x82 is DesktopSwitch OR'ed with the reply flag.
            this.MessageType = MessageId.DesktopSwitchReply;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="simpleBinaryWriter">simpleBinaryWriter simpleBinaryWriter holding associated Stream of message.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The reply has no body, so its whole wire form is the single tag byte.
            base.Serialize(simpleBinaryWriter);
        }

        /// <summary>Deserialize.</summary>
        /// <param name="simpleBinaryReader">simpleBinaryReader holding associated Stream of message.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {

        }

        /// <summary>
        /// Converts desktop switch reply to a string data.
        /// </summary>
        /// <returns>desktop switch reply as string.</returns>
        public override string ToString() // to debug
        {
            // The reply carries only its tag, so only the tag is shown.
            return SafeFormat.Format(@"(MessageType={0})", MessageType);
        }



    }
}
