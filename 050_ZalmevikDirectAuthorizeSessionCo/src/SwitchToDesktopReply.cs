/*
 * The reply to a switch-to-desktop request has no fields: only the base type byte goes on the wire
 * and Deserialize reads nothing. ToString returns a fixed text without the message type.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class SwitchToDesktopReply : SessionMessage
    {
        public SwitchToDesktopReply()
        {
            MessageType = MessageId.SwitchToDesktopReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // no fields in a success switch to desktop reply
        }

        public override string ToString()
        {
            return SafeFormat.Format("Switch to desktop reply");
        }
    }
}
