/*
 * Returns an error message for a desktop switch. Serialize writes the string after the base part,
 * and Deserialize reads it back as the only field.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class StartSwitchDesktopReply : AgentMessage
    {
        public string ErrorMessage {get; set;}

        public StartSwitchDesktopReply()
        {
            MessageType = MessageID.StartSwitchDesktopReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ErrorMessage);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Mirrors Serialize: one string follows the base part.
            ErrorMessage = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // A null or empty message is passed through NoneIfNullOrEmpty rather than printed
            // blank.
            return SafeFormat.Format
                ("(MessageType='{0}', ErrorMessage='{1}')",
                    MessageType.ToString(), 
                    Utilities.NoneIfNullOrEmpty(ErrorMessage));
        }
    }
}
