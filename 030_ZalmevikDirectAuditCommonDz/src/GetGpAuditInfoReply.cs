/*
 * Reply carrying two group-policy audit flags for a session. Serialize writes the message ID
 * through the base class, then IsGpOverrideAudit and IsGpAudited in that order, and Deserialize
 * reads them back in the same order.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Dz
{
    public class GetGpAuditInfoReply : WdadMessage
    {
        public bool IsGpOverrideAudit { get; set; }
        public bool IsGpAudited { get; set; }

        public GetGpAuditInfoReply()
        {
           MessageType = MessageID.GetGpAuditInfoReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsGpOverrideAudit);
            simpleBinaryWriter.Write(IsGpAudited);
        }

        /// <summary>
        /// Reads only the two flags, because WdadMessage.DeserializeMessage has already consumed
        /// the message ID and used it to choose this type.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsGpOverrideAudit = simpleBinaryReader.ReadBool();
            IsGpAudited = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsGpOverrideAudit='{0}', IsGpAudited='{1}')", IsGpOverrideAudit, IsGpAudited);
        }
    }
}
