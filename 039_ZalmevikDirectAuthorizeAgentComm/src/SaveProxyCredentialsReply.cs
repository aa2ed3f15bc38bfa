/*
 * Empty acknowledgement. Serialize writes only the base part, Deserialize reads nothing, and
 * ToString returns a fixed string.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SaveProxyCredentialsReply : AgentMessage
    {
        public SaveProxyCredentialsReply()
        {
            MessageType = MessageID.SaveProxyCredentialsReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        /// <summary>
        /// Nothing follows the base part, so there is nothing to read.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return "(reply svae proxy credentials)";
        }
    }
}
