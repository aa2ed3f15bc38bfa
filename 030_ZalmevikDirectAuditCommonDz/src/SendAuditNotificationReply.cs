/*
 * Empty acknowledgement for a SendAuditNotificationRequest. It serializes as just the message ID
 * written by the base class, and Deserialize reads nothing, since DeserializeMessage has already
 * consumed that ID.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Dz
{

    public class SendAuditNotificationReply : WdadMessage
    {

        public SendAuditNotificationReply()
        {
           MessageType = MessageID.SendAuditNotificationReply;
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
			return "(Send audit notification reply)";
        }

    }

}
