/*
 * Sends a host name and a raw certificate byte array. Serialize writes the base part, then
 * Hostname, then IssuerCert, and Deserialize reads the two fields back in that same order without
 * touching the base part.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class NotifyPersonalizeChangeRequest : AgentMessage
    {
        public string Hostname {get; set;}
        public byte[] IssuerCert {get; set;}

        public NotifyPersonalizeChangeRequest() 
        {
            MessageType = MessageID.NotifyPersonalizeChangeRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Hostname);
            simpleBinaryWriter.Write(IssuerCert);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Hostname = simpleBinaryReader.ReadString();
            // Read as a byte array to match the byte[] Write overload used in Serialize;
            // reordering either side would shift every later field.
            IssuerCert = simpleBinaryReader.ReadByteArray();
        }

        public override string ToString()
        {
            // Only the certificate length is logged, 0 when it is null, so the certificate bytes
            // never reach the text.
            return SafeFormat.Format
                ("(MessageType='{0}', Hostname='{1}', IssuerCert='{2}' byte length)",
                    MessageType.ToString(),
                    Utilities.NoneIfNullOrEmpty(Hostname),
                    IssuerCert == null ? 0 : IssuerCert.Length);
        }
    }
}
