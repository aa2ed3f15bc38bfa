using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Communication method Auth_Setup_Reply
    /// </summary>
    public class SaveMfaReply : AgentMessage
    {

        /// <summary>
        /// Specifies that the MFA challenge modal. This must be set to one of the values
        /// in the AuthenticationType enum
        /// </summary>
        public AuthenticationType RequireAuth { get; set; }

        /// <summary>
        /// The metadata for MFA
        /// </summary>
        public AuthenticationPackage.EncryptProperty EncryptProperty { get; set; }

        /// <summary>
        /// the last error code occurred during the operation
        /// </summary>
        public int LastErrorCode { get; set; }

        /// <summary>
        /// AD User's SAM name
        /// </summary>
        public SamName User { get; set; }

        /// <summary>
        /// the session id of the operation
        /// </summary>
        public string SessionId { get; set; }

        public SaveMfaReply()
        {
            MessageType = MessageID.SaveMfaReply;
        }

        /// <summary>
        /// Wire order is RequireAuth, LastErrorCode, User, SessionId, EncryptProperty, which
        /// differs from declaration order. Deserialize must mirror it exactly.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);

            // Written as 16 bits, so every AuthenticationType value must lie in 0..65535 to come
            // back unchanged from ReadUInt16.
            simpleBinaryWriter.Write((ushort)RequireAuth);
            simpleBinaryWriter.Write(LastErrorCode);
            simpleBinaryWriter.Write(User);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(EncryptProperty);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            RequireAuth = (AuthenticationType) simpleBinaryReader.ReadUInt16();
            LastErrorCode = simpleBinaryReader.ReadInt32();
            User = simpleBinaryReader.Read<SamName>();
            SessionId = simpleBinaryReader.ReadString();
            EncryptProperty = simpleBinaryReader.Read<AuthenticationPackage.EncryptProperty>();
        }

        public override string ToString()
        {
            // EncryptProperty is left out of the log text.
            return SafeFormat.Format("(User={0}, RequireAuth={1}, LastErrorCode={2}, SessionId={3})",
                User, RequireAuth, LastErrorCode, SessionId);
        }
    }
}
