/*
 * Asks for the desktop roles and carries no fields of its own. Serialize writes only the base
 * message and Deserialize reads nothing, so the message type set in the constructor makes up the
 * whole request.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class GetDesktopRolesRequest : AgentMessage
    {
        public GetDesktopRolesRequest() { MessageType = MessageID.GetDesktopRolesRequest; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return "(get desktop roles request)";
        }
    }
}
