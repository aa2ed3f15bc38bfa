/*
 * The request has no body, so the base type byte is the whole message. Its id is 10, and setting
 * ReplyFlag on it gives 0x8A, the id of GetActiveDesktopNameReply.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class GetActiveDesktopNameRequest : SessionMessage
    {
        public GetActiveDesktopNameRequest()
        {
            MessageType = MessageId.GetActiveDesktopNameRequest;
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
