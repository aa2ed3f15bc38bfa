using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    /// <summary>
    /// Reply carrying the active desktop's name, sent under the GetActiveDesktopNameReply type
    /// byte.
    /// </summary>
    public class GetActiveDesktopNameReply : SessionMessage
    {
        public string DesktopName { get; set; }

        public GetActiveDesktopNameReply()
        {
            MessageType = MessageId.GetActiveDesktopNameReply;
        }

        /// <summary>
        /// Type byte, then DesktopName; Deserialize reads the string straight after the byte.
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
            return SafeFormat.Format("(MessageType={0}, DesktopName={1})", MessageType, DesktopName);
        }
    }
}
