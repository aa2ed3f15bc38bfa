/*
 * The reply to an exit request has no body: only the base type byte goes on the wire. Deserialize
 * reads nothing, and ToString returns a fixed text rather than formatting MessageType.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class ExitReply : SessionMessage
    {
        public ExitReply()
        {
            MessageType = MessageId.ExitReply;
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
            return @"(exit success reply)";
        }
    }
}
