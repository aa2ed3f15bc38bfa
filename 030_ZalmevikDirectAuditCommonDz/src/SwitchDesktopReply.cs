/*
 * Empty acknowledgement for a SwitchDesktopRequest. It carries only the message ID written by the
 * base class, and Deserialize reads nothing because DeserializeMessage consumed that ID before
 * choosing this type.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Dz
{

    public class SwitchDesktopReply : WdadMessage
    {

        public SwitchDesktopReply()
        {
           MessageType = MessageID.SwitchDesktopReply;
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
			return "(Switch desktop reply)";
        }

    }

}
