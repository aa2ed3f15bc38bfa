/*
 * Carries a session id and an encrypted content block. Serialize writes the base part, then
 * SessionId, then KerberosAuthentication, and SaveYubiKeyInfoRequest extends this exact layout by
 * calling these methods before handling its own fields.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SaveMfaRequest : AgentMessage
    {
        public string SessionId { get; set; }
        public AuthenticationPackage.EncryptedContent KerberosAuthentication { get; set; }

        public SaveMfaRequest()
        {
            MessageType = MessageID.SaveMfaRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);

            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(KerberosAuthentication);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadString();
            // Read second to match the write order; subclasses read their fields only after this
            // returns.
            KerberosAuthentication = simpleBinaryReader.Read<AuthenticationPackage.EncryptedContent>();
        }

        public override string ToString()
        {
            // Only SessionId is logged; the encrypted content is left out of the text.
            return SafeFormat.Format("(SessionId={0})",
                SessionId);
        }
    }
}
