/*
 * Reports whether a run-as session was removed. Serialize writes the base part and then the
 * Success flag, and Deserialize reads just that flag back.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class RemoveRunAsSessionReply: AgentMessage
    {
        public bool Success {get; set;}
        public RemoveRunAsSessionReply()
        {
            MessageType = MessageID.RemoveRunAsSessionReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Success);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Mirrors Serialize: one bool is the only field after the base part.
            Success = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format
                ("(MessageType='{0}', Success={1})", 
                    MessageType.ToString(), Success);
        }
    }
}
