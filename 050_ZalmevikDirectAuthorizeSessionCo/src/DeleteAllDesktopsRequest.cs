/*
 * The request to delete all desktops is nothing but the type byte written by the base Serialize.
 * Deserialize has nothing left to read, because DeserializeMessage already used that byte to
 * choose this class.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class DeleteAllDesktopsRequest : SessionMessage
    {
        public DeleteAllDesktopsRequest()
        {
            MessageType = MessageId.DeleteAllDesktopsRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // no fields yet in request message
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType={0})", MessageType);
        }
    }
}
