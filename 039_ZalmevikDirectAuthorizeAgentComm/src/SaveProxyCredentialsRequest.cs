/*
 * Sends a proxy URL, a user name and an already encrypted password as three strings. Serialize
 * writes them after the base part in that order, and Deserialize reads them back in the same
 * order.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SaveProxyCredentialsRequest : AgentMessage
    {
        private const int MAX_TO_STRING_ITEMS = 100;

        public string ProxyUrl { get; set; }
        public string UserName { get; set; }
        public string EncryptedPassword { get; set; }

        public SaveProxyCredentialsRequest()
		{
            MessageType = MessageID.SaveProxyCredentialsRequest;
		}

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ProxyUrl);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(EncryptedPassword);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ProxyUrl = simpleBinaryReader.ReadString();
            UserName = simpleBinaryReader.ReadString();
            // The password arrives as the string the sender produced; this class neither encrypts
            // nor decrypts it.
            EncryptedPassword = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // EncryptedPassword is replaced by the literal "(hidden)" so it never appears in logs,
            // while the URL and user name go through NoneIfNullOrEmpty.
            return SafeFormat.Format
                ("(ProxyURL={0}, UserName='{1}', EncryptedPassword={2})",
                    Utilities.NoneIfNullOrEmpty(ProxyUrl), 
                    Utilities.NoneIfNullOrEmpty(UserName),
                    "(hidden)");
        }
    }
}
