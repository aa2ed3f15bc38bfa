/*
 * The request names one desktop to delete and adds a Force flag and a client process id. Serialize
 * writes the type byte and then the string, the bool and the int in that order. Deserialize reads
 * string, bool and Int32 in the same order.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class DeleteDesktopRequest : SessionMessage
    {
        public string DesktopName { get; set; }
        public bool Force { get; set; }
        public int ClientProcessId { get; set; }

        public DeleteDesktopRequest()
        {
            MessageType = MessageId.DeleteDesktopRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(Force);
            simpleBinaryWriter.Write(ClientProcessId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopName = simpleBinaryReader.ReadString();
            Force = simpleBinaryReader.ReadBool();
            // This must stay a 32-bit read to match the int written by Serialize. A read of a
            // different width would take the wrong number of bytes and leave the reader out of
            // step with the stream.
            ClientProcessId = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType={0}, DesktopName='{1}', Force='{2}', ClientProcessId='{3}')",
                MessageType, DesktopName.NoneIfNullOrEmpty(), Force, ClientProcessId);
        }
    }
}
