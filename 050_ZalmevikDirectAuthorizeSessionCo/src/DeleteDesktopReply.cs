/*
 * The reply to a single desktop deletion carries one bool, Succeeded, written after the type byte
 * and read back as the only body field. Unlike the empty replies, it reports the outcome in the
 * body rather than by its type alone.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class DeleteDesktopReply : SessionMessage
    {
        public bool Succeeded { get; set; }

        public DeleteDesktopReply()
        {
            MessageType = MessageId.DeleteDesktopReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Succeeded);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Succeeded = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType={0}, Succeeded='{1}')", MessageType, Succeeded);
        }
    }
}
