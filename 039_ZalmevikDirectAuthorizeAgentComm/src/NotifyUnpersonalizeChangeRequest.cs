/*
 * Carries one Disconnected flag. Serialize writes it after the base part, and Deserialize reads
 * back that single bool, expecting the reader to be past the base part.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class NotifyUnpersonalizeChangeRequest : AgentMessage
    {
        public bool Disconnected {get; set;}

        public NotifyUnpersonalizeChangeRequest()
        {
            MessageType = MessageID.NotifyUnpersonalizeChangeRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Disconnected);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Disconnected = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format
                ("(MessageType='{0}', Disconnected='{1}')", 
                    MessageType.ToString(), Disconnected);
        }
    }
}
