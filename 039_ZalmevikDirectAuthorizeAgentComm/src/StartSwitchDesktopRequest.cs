/*
 * Names the desktop to switch to. Serialize writes DesktopName after the base part, and
 * Deserialize reads it back as the single field.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class StartSwitchDesktopRequest : AgentMessage
    {
        public string DesktopName {get; set;}

        public StartSwitchDesktopRequest()
        {
            MessageType = MessageID.StartSwitchDesktopRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DesktopName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Mirrors Serialize: one string follows the base part.
            DesktopName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // A null or empty name is passed through NoneIfNullOrEmpty rather than printed blank.
            return SafeFormat.Format
                ("(MessageType='{0}', DesktopName='{1}')",
                    MessageType.ToString(), 
                    Utilities.NoneIfNullOrEmpty(DesktopName));
        }
    }
}
