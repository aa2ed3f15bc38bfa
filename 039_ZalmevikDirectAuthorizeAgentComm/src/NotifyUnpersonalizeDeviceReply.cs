/*
 * Returns one boolean result for a device unpersonalize. Serialize writes the base part and then
 * the flag, and Deserialize reads only that flag.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class NotifyUnpersonalizeDeviceReply : AgentMessage
    {
        public bool Result {get; set;}

        public NotifyUnpersonalizeDeviceReply()
        {
            MessageType = MessageID.NotifyUnpersonalizeDeviceReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Result);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Field order must match Serialize; here it is just one bool.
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
