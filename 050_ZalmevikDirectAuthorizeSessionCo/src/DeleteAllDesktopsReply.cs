/*
 * The reply to a delete-all-desktops request has no fields, so it travels as the single type byte.
 * Deserialize reads nothing after DeserializeMessage has used that byte, and ToString prints only
 * the message type.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class DeleteAllDesktopsReply : SessionMessage
    {
        public DeleteAllDesktopsReply()
        {
            MessageType = MessageId.DeleteAllDesktopsReply;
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
            return SafeFormat.Format("(MessageType={0})", MessageType);
        }
    }
}
