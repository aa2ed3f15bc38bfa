/*
 * Reply with no payload. It keeps the inherited Serialize and overrides only Deserialize, which
 * reads nothing.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class ScreenSaverActivationReply : AgentMessage
    {
        public ScreenSaverActivationReply()
        {
            MessageType = MessageID.ScreenSaverActivationReply;
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }
    }
}
