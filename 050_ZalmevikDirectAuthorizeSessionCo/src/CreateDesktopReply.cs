/*
 * The reply to a desktop creation that has no fields. It goes on the wire as only the type byte
 * written by the base Serialize. Deserialize therefore reads nothing, because DeserializeMessage
 * has already used that byte to pick this class.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class CreateDesktopReply : SessionMessage
    {
        public CreateDesktopReply()
        {
            MessageType = MessageId.CreateDesktopReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // no fields in a success reply
        }

        public override string ToString()
        {
            return @"(create desktop success reply)";
        }
    }
}
