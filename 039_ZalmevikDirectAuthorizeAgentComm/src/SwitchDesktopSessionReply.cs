/*
 * Payload-free reply: Serialize writes only the base part and Deserialize reads nothing, so the
 * message type alone signals completion.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SwitchDesktopSessionReply : AgentMessage
    {
        public SwitchDesktopSessionReply()
        {
            MessageType = MessageID.SwitchDesktopSessionReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        /// <summary>
        /// Empty because no fields follow the base part.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return SafeFormat.Format
                ("(MessageType={0})", MessageType);
        }
    }
}
