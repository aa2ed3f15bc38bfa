/*
 * Defines the request and reply pair for telling the agent about a zone change. Each constructor
 * stamps its own MessageID. Serialize writes the base AgentMessage fields first, then the
 * request's ChangeType integer or the reply's error text. Deserialize reads only the subclass
 * field.
 */
using Zalmevik.Garratia;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Service Messages - Notify zone change (New)
    /// </summary>
    public class NotifyZoneChangeRequest : AgentMessage
    {
        /// <summary>
        /// ChangeType is sent as its int value, so the enum numbering must agree on both ends.
        /// </summary>
        public ZoneChangeType ChangeType { get; set; }

        public NotifyZoneChangeRequest()
        {
            MessageType = MessageID.NotifyZoneChangeRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write((int)ChangeType);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ChangeType = (ZoneChangeType)simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(ChangeType='{0}')", ChangeType);
        }
    }

    /*
    Notify zone change reply
    */
    public class NotifyZoneChangeReply : AgentMessage
    {
        /// <summary>
        /// ErrorMessage is a public field rather than a property, and ToString quotes it as is.
        /// </summary>
        public string ErrorMessage;

        public NotifyZoneChangeReply()
        {
            MessageType = MessageID.NotifyZoneChangeReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ErrorMessage);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ErrorMessage = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(ErrorMessage='{0}')", ErrorMessage);
        }
    }
}
