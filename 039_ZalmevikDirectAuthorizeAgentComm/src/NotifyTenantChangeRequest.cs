/*
 * Has no fields of its own: Serialize writes only the base part and Deserialize reads nothing, so
 * the message type alone carries the request.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class NotifyTenantChangeRequest : AgentMessage
    {
		public NotifyTenantChangeRequest()
		{
            MessageType = MessageID.NotifyTenantChangeRequest;
		}

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        /// <summary>
        /// Left empty because nothing follows the base part on the wire.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return SafeFormat.Format
                ("(MessageType='{0}')", MessageType.ToString());
        }
    }
}
