/*
 * Identifies one proxy by its URL string. Serialize writes the URL after the base part, and
 * Deserialize reads it back as the only field.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class RemoveProxyCredentialsRequest : AgentMessage
    {
        public string ProxyUrl { get; set; }

        public RemoveProxyCredentialsRequest()
        {
            MessageType = MessageID.RemoveProxyCredentialsRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ProxyUrl);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads the single string written by Serialize, after the caller has consumed the base
            // part.
            ProxyUrl = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // A null or empty URL is passed through NoneIfNullOrEmpty instead of being printed
            // blank.
            return SafeFormat.Format
                ("(ProxyUrl={0}",
                    Utilities.NoneIfNullOrEmpty(ProxyUrl));
        }
    }
}
