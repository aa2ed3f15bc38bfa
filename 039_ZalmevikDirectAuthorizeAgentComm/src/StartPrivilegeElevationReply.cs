using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class StartPrivilegeElevationReply: AgentMessage
    {
        /// <summary>
        /// Values are None 0, GeneralFails 1, RoleNotFound 2, AuthenticateFails 3; LogonFailed
        /// shares 3 and WindowsAuthFailed shares 1, so each alias and its partner send the same int
        /// and a reader cannot tell them apart.
        /// </summary>
        public enum ErrorTypeEnum { None, GeneralFails, RoleNotFound, AuthenticateFails, LogonFailed = AuthenticateFails, WindowsAuthFailed = GeneralFails }

        public List<Role> LocalRoles { get; set; } 
        public List<Role> NetworkRoles { get; set; }
        public bool IsLocalUser { get; set; }
        public ErrorTypeEnum ErrorType { get; set; }
        public string ErrorMessage { get; set; }

        public StartPrivilegeElevationReply()
        {
            MessageType = MessageID.StartPrivilegeElevationReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);

            simpleBinaryWriter.WriteList(LocalRoles);
            simpleBinaryWriter.WriteList(NetworkRoles);
            simpleBinaryWriter.Write(IsLocalUser);
            // Written as a 32-bit int; for example LogonFailed goes out as 3 and comes back equal
            // to AuthenticateFails.
            simpleBinaryWriter.Write((int)ErrorType);
            simpleBinaryWriter.Write(ErrorMessage);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            LocalRoles = simpleBinaryReader.ReadList<Role>();
            NetworkRoles = simpleBinaryReader.ReadList<Role>();
            IsLocalUser = simpleBinaryReader.ReadBool();
            // The cast accepts any int read, including one that matches no named member.
            ErrorType = (ErrorTypeEnum)simpleBinaryReader.ReadInt32();
            ErrorMessage = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // The role lists are formatted with ListToString; an empty ErrorMessage passes through
            // NoneIfNullOrEmpty.
            return SafeFormat.Format
                ("(MessageType='{0}', LocalRoles={1}, NetworkRoles={2}, IsLocalUser={3}, ErrorType={4}, ErrorMessage='{5}')",
                    MessageType.ToString(),
                    LocalRoles == null ? "<none>" : LocalRoles.ListToString(),
                    NetworkRoles == null ? "<none>" : NetworkRoles.ListToString(),
                    IsLocalUser ? true.ToString() : false.ToString(),
                    ErrorType.ToString(),
                    Utilities.NoneIfNullOrEmpty(ErrorMessage));
        }
    }
}
