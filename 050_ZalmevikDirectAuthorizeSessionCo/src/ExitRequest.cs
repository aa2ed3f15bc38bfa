/*
 * The exit request has no body. The base Serialize writes its type byte, and Deserialize reads
 * nothing further because DeserializeMessage has already used that byte to build this class.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class ExitRequest : SessionMessage
    {
        public ExitRequest()
        {
            MessageType = MessageId.ExitRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // no fields yet in exit request
        }

        public override string ToString()
        {
            return @"(exit request)";
        }
    }
}
