/*
 * Empty acknowledgement for an UpdateAuditStateRequest. It serializes as the base message ID
 * alone, and its Deserialize reads no bytes because DeserializeMessage already consumed that ID.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Dz
{

    public class UpdateAuditStateReply : WdadMessage
    {

        public UpdateAuditStateReply()
        {
           MessageType = MessageID.UpdateAuditStateReply;
        }

        #region Serializable Member Functions

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        #endregion

        public override string ToString()
        {
			return "(Update audit state reply)";
        }

    }
}
