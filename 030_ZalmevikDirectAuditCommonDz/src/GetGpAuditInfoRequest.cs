/*
 * Request asking the pipe server for a session's group-policy audit flags. On the wire it is the
 * base message ID followed by SessionId as a 32-bit integer, and WdadClient.GetGpAuditInfo sends
 * it and expects a GetGpAuditInfoReply back.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Dz
{
    public class GetGpAuditInfoRequest : WdadMessage
    {
        public int SessionId { get; set; }

        public GetGpAuditInfoRequest()
        {
           MessageType = MessageID.GetGpAuditInfoRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SessionId='{0}')", SessionId);
        }
    }
}
