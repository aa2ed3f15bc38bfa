/*
 * The request for the list of desktops has no body: the base type byte is the whole message. Its
 * id is 5, and setting ReplyFlag on it gives 0x85, the id of GetDesktopsReply.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class GetDesktopsRequest : SessionMessage
    {
        public GetDesktopsRequest()
        {
            MessageType = MessageId.GetDesktopsRequest;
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
