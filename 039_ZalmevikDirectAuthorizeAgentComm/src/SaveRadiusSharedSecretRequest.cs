/*
 * Sends a single encrypted secret string. Serialize writes it after the base part, and Deserialize
 * reads it back as the only field; the class does no encryption of its own.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SaveRadiusSharedSecretRequest : AgentMessage
    {
        public string EncryptedSecret { get; set; }

        public SaveRadiusSharedSecretRequest()
        {
            MessageType = MessageID.SaveRadiusSharedSecretRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(EncryptedSecret);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Expects the reader to be positioned right after the base part.
            EncryptedSecret = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // The secret is replaced by "(hidden)" so the encrypted value never reaches logged
            // text.
            return SafeFormat.Format
                ("(MessageType='{0}', Secret={1})", 
                    MessageType.ToString(), "(hidden)");
        }
    }
}
