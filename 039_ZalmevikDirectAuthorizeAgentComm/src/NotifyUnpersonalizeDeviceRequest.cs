/*
 * Has no payload: Serialize writes only the base part and Deserialize reads nothing, so the
 * message type alone identifies the request.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class NotifyUnpersonalizeDeviceRequest : AgentMessage
    {
		public NotifyUnpersonalizeDeviceRequest()
		{
            MessageType = MessageID.NotifyUnpersonalizeDeviceRequest;
		}

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        /// <summary>
        /// Empty because no fields follow the base part.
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
