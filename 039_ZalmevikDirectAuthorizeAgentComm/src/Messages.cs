using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

/*
 * Sections:
 *
 * -  Misc messages
 * -  Logon logging messages
 */

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    // Misc Messages

    /// <summary>
    /// AddLogonFailureAuditTrailRequest message from Agent to Service
    /// </summary>
    public class AddLogonFailureAuditTrailRequest : AgentMessage
    {
        /// <summary>
        /// Username
        /// </summary>
        public string UserName;

        /// <summary>
        /// Logon type
        /// </summary>
        public LogonType LogonType;

        /// <summary>
        /// Reason for event
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AddLogonFailureAuditTrailRequest()
        {
            // Each constructor fixes MessageType to its own MessageID, so callers need not set it.
            MessageType = MessageID.AddLogonFailureAuditTrailRequest;
        }

        ///<inheritdoc />
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The fields below must be written in the same order Deserialize reads them. This
            // message carries no version number, so any layout change has to reach agent and
            // service together.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(UserName);
            // LogonType travels as one byte, so only values 0 to 255 survive the round trip.
            simpleBinaryWriter.Write((byte)LogonType);
            simpleBinaryWriter.Write(Reason);
        }

        ///<inheritdoc />
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            UserName = simpleBinaryReader.ReadString();
            // The cast does not check the byte, so an unknown value becomes an undefined LogonType
            // rather than an error.
            LogonType = (LogonType)simpleBinaryReader.ReadByte();
            Reason = simpleBinaryReader.ReadString();
        }

        ///<inheritdoc />
        public override string ToString()
        {
            return SafeFormat.Format(@"(UserName='{0}', LogonType={1}, Reason='{2}')", UserName.NoneIfNullOrEmpty(), LogonType, Reason.NoneIfNullOrEmpty());
        }
    }

    /// <summary>
    /// AddLogonFailureAuditTrailReply message from Service to Agent
    /// </summary>
    public class AddLogonFailureAuditTrailReply : AgentMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AddLogonFailureAuditTrailReply()
        {
            MessageType = MessageID.AddLogonFailureAuditTrailReply;
        }

        ///<inheritdoc />
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // This reply has no payload beyond the base part, and its Deserialize reads nothing.
            base.Serialize(simpleBinaryWriter);
        }

        ///<inheritdoc />
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        ///<inheritdoc />
        public override string ToString()
        {
            return @"(add logon failure audit trail acknowledgment)";
        }
    }

    // Logon Logging Messages

    /// <summary>
    /// Logon message from Agent to Service
    /// </summary>
    public class LogonAuditTrailRequest : AgentMessage
    {
        /// <summary>
        /// Username
        /// </summary>
        public string UserName;

        /// <summary>
        /// Logon type
        /// </summary>
        public LogonType LogonType;

        /// <summary>
        /// Success or not
        /// </summary>
        public bool IsSuccess;

        /// <summary>
        /// Resolved role for the user if it's a success event
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// Reason for failure if not a success event
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Logon Audit Trail Request Constructor
        /// </summary>
        public LogonAuditTrailRequest() {
            MessageType = MessageID.LogonAuditTrailRequest;
        }

        ///<inheritdoc/>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The field order here must match Deserialize exactly. There is no version number, so
            // agent and service have to change together.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write((byte)LogonType);
            // Role is meant for success events and Reason for failures. Both are always written
            // whatever IsSuccess is, so the layout never varies.
            simpleBinaryWriter.Write(IsSuccess);
            simpleBinaryWriter.Write(Role);
            simpleBinaryWriter.Write(Reason);
        }

        ///<inheritdoc />
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            UserName = simpleBinaryReader.ReadString();
            LogonType = (LogonType)simpleBinaryReader.ReadByte();
            // IsSuccess sits between LogonType and Role. Reading it at any other point shifts
            // every later field.
            IsSuccess = simpleBinaryReader.ReadBool();
            Role = simpleBinaryReader.ReadString();
            Reason = simpleBinaryReader.ReadString();
        }

        ///<inheritdoc />
        public override string ToString()
        {
            return SafeFormat.Format(@"(UserName='{0}', LogonType={1}, IsSuccess={2}, Role='{3}', Reason='{4}')",
                UserName.NoneIfNullOrEmpty(),
                LogonType,
                IsSuccess,
                Role.NoneIfNullOrEmpty(),
                Reason.NoneIfNullOrEmpty());
        }
    }

    /// <summary>
    /// Logon Audit Trail message from Service to Agent
    /// </summary>
    public class LogonAuditTrailReply : AgentMessage
    {
        /// <summary>
        /// Logon Audit Trail Reply Constructor
        /// </summary>
        public LogonAuditTrailReply()
        {
            MessageType = MessageID.LogonAuditTrailReply;
        }

        ///<inheritdoc />
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // This reply carries only the base part, and its Deserialize reads nothing.
            base.Serialize(simpleBinaryWriter);
        }

        ///<inheritdoc />
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        ///<inheritdoc />
        public override string ToString()
        {
            return @"(logon audit trail acknowledgment)";
        }
    }

    /// <summary>
    /// Error message reply
    /// </summary>
    public class AgentErrorReply : AgentMessage
    {
        /// <summary>
        /// Text message
        /// </summary>
        public string ShortMessage { get; set; }

        /// <summary>
        /// Detailed text
        /// </summary>
        public string Detail { get; set; }

        ///<inheritdoc />
        public AgentErrorReply()
        {
            MessageType = MessageID.AgentErrorReply;
        }

        ///<inheritdoc />
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // ShortMessage must come before Detail, matching the read order in Deserialize.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ShortMessage);
            simpleBinaryWriter.Write(Detail);
        }

        ///<inheritdoc />
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ShortMessage = simpleBinaryReader.ReadString();
            Detail = simpleBinaryReader.ReadString();
        }

        ///<inheritdoc />
        public override string ToString()
        {
            return SafeFormat.Format(@"(MessageType={0}, ShortMessage='{1}', Detail='{2}')", MessageType, ShortMessage.NoneIfNullOrEmpty(), Detail.NoneIfNullOrEmpty());
        }
    }
}
