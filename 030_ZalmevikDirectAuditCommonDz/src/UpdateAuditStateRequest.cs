/*
 * Request carrying a list of SessionAuditInfo entries. The list is written after the base message
 * ID with WriteList and rebuilt with ReadList, and WdadClient.UpdateAuditState sends it expecting
 * an UpdateAuditStateReply.
 */
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAudit.Common.Dz
{
    public class UpdateAuditStateRequest : WdadMessage
    {
        public List<SessionAuditInfo> AuditState { get; set; }

        public UpdateAuditStateRequest()
        {
            MessageType = MessageID.UpdateAuditStateRequest;
        }

        #region Serializable Member Functions

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(AuditState);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            AuditState = simpleBinaryReader.ReadList<SessionAuditInfo>();
        }
        #endregion

        public override string ToString()
        {
            return SafeFormat.Format("(AuditState={0})", AuditState == null ? "<none>" : AuditState.ListToString());
        }

    }
}
