using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    /// <summary>
    /// Reply to GetDesktopNameRequest with the desktop name for the requested thread.
    /// </summary>
    public class GetDesktopNameReply : SessionMessage
    {
        public string DesktopName { get; set; }

        public GetDesktopNameReply()
        {
            MessageType = MessageId.GetDesktopNameReply;
        }

        /// <summary>
        /// Type byte, then one string; the reader expects nothing more.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DesktopName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format(@"(MessageType={0}, DesktopName={1})", MessageType, DesktopName);
        }
    }
}
