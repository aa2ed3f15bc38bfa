/*
 * Carries one IsActivated flag. Serialize writes it after the base part, and Deserialize, declared
 * first here, reads that single bool.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class ScreenSaverActivationRequest : AgentMessage
    {
        public bool IsActivated { get; set; }
        public ScreenSaverActivationRequest()
        {
            MessageType = MessageID.ScreenSaverActivationRequest;
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads the only field, so the reader must already be past the base part.
            IsActivated = simpleBinaryReader.ReadBool();
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsActivated);
        }
    }
}
