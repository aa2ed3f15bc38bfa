using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    /// <summary>
    /// Error reply to any request, carrying a short message and a detail string.
    /// </summary>
    public class SessionErrorReply : SessionMessage
    {
        public string ShortMessage { get; set; }
        public string Detail { get; set; }

        public SessionErrorReply()
        {
            MessageType = MessageId.SessionErrorReply;
        }

        /// <summary>
        /// ShortMessage is written before Detail; Deserialize reads them in the same order.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ShortMessage);
            simpleBinaryWriter.Write(Detail);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ShortMessage = simpleBinaryReader.ReadString();
            Detail = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType={0}, ShortMessage='{1}', Detail='{2}')",
                MessageType, ShortMessage.NoneIfNullOrEmpty(), Detail.NoneIfNullOrEmpty());
        }
    }
}
