/*
 * The request asks to switch to a named desktop. The name string follows the type byte and is the
 * only field Deserialize reads. ToString prints just the name, without the MessageType value that
 * most other messages include.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class SwitchToDesktopRequest : SessionMessage
    {
        public string DesktopName { get; set; }

        public SwitchToDesktopRequest()
        {
            MessageType = MessageId.SwitchToDesktopRequest;
        }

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
            return SafeFormat.Format("(DesktopName='{0}')", DesktopName);
        }
    }
}
