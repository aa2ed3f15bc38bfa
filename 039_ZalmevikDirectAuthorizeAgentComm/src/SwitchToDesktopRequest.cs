/*
 * Asks to switch to a named desktop. It carries the desktop name, an encrypted password and
 * session key with an IV, and a session id. Serialize writes these after the base message, and
 * Deserialize reads them back in the same order.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SwitchToDesktopRequest : AgentMessage
    {
        public SwitchToDesktopRequest() { MessageType = MessageID.SwitchToDesktopRequest; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DesktopName);
            // The three byte arrays are told apart only by their position between DesktopName and
            // SessionId.
            simpleBinaryWriter.Write(EncryptedPassword);
            simpleBinaryWriter.Write(EncryptedSessionKey);
            simpleBinaryWriter.Write(IV);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopName = simpleBinaryReader.ReadString();
            EncryptedPassword = simpleBinaryReader.ReadByteArray();
            EncryptedSessionKey = simpleBinaryReader.ReadByteArray();
            IV = simpleBinaryReader.ReadByteArray();
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // Only the desktop name and session id appear in the text; the byte arrays are left
            // out.
            return SafeFormat.Format("(DesktopName='{0}, SessionId={1}')", Utilities.NoneIfNullOrEmpty(DesktopName), SessionId);
        }

        public string DesktopName { get; set; }

        public byte[] EncryptedPassword { get; set; }

        public byte[] EncryptedSessionKey { get; set; }

        public byte[] IV { get; set; }

        public string SessionId { get; set; }
    }
}
