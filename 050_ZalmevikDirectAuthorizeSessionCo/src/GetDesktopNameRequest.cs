/*
 * The request carries a thread id, held in a public field rather than a property. Serialize writes
 * that int after the type byte, and Deserialize reads it back with ReadInt32 as the only body
 * field.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class GetDesktopNameRequest : SessionMessage
    {
        public int ThreadId;

        public GetDesktopNameRequest()
        {
            MessageType = MessageId.GetDesktopNameRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ThreadId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ThreadId = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType={0}, ThreadId={1})", MessageType, ThreadId);
        }
    }
}
