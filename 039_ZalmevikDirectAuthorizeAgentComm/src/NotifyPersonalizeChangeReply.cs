/*
 * Carries one boolean result back over the agent channel. Serialize writes the base message part
 * and then the flag, while Deserialize reads only the flag, so the reader must already be
 * positioned past the base part.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class NotifyPersonalizeChangeReply : AgentMessage
    {
        public bool Result {get; set;}

        public NotifyPersonalizeChangeReply()
        {
            MessageType = MessageID.NotifyPersonalizeChangeReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Result);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Must stay in step with Serialize: exactly one bool follows the base part.
            Result = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format
                ("(MessageType='{0}', Result='{1}')", 
                    MessageType.ToString(), Result);
        }
    }
}
