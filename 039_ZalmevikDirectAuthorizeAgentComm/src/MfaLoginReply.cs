using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Communication method Auth_Query_Reply
    /// </summary>
    public class MfaLoginReply : AgentMessage
    {
        /// <summary>
        /// Specifies whether there exists some rule requires MFA
        /// </summary>
        public bool MfaRequired { get; set; }

        /// <summary>
        /// a GUID representing this MFA challenge session
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MfaLoginReply()
        {
            MessageType = MessageID.MfaLoginReply;
        }

        /// <summary>
        /// MfaRequired precedes SessionId on the wire, and Deserialize reads them in that same
        /// order.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(MfaRequired);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            MfaRequired = simpleBinaryReader.ReadBool();
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // A null or empty SessionId prints through NoneIfNullOrEmpty.
            return SafeFormat.Format("(MfaRequired='{0}', SessionId='{1}')",
                MfaRequired, Utilities.NoneIfNullOrEmpty(SessionId));
        }
    }
}
