/*
 * Payload-free reply: Serialize writes only the base part and Deserialize reads nothing, so the
 * message type is the whole answer.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SaveRadiusSharedSecretReply : AgentMessage
    {
        public SaveRadiusSharedSecretReply()
        {
            MessageType = MessageID.SaveRadiusSharedSecretReply;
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
                ("(MessageType='{0}')", MessageType.ToString());
        }
    }
}
