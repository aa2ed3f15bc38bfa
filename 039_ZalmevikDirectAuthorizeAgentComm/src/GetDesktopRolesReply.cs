/*
 * Carries the answer to a desktop-roles query. It holds two lists of Role, a flag for a local
 * user, and a text for the case where no role was found. Serialize writes the base message first
 * and then these four fields. Deserialize reads the same four fields back in the same order, so
 * adding, removing or moving a field means changing both methods together.
 */
using System.Collections.Generic;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class GetDesktopRolesReply : AgentMessage
    {
        public GetDesktopRolesReply() { MessageType = MessageID.GetDesktopRolesReply; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(DesktopRoles);
            simpleBinaryWriter.WriteList(NetworkRoles);
            simpleBinaryWriter.Write(IsLocalUser);
            simpleBinaryWriter.Write(RoleNotFoundMessage);
        }

        /// <summary>
        /// Reads only this class's fields and does not call base.Deserialize. The order must match
        /// Serialize: DesktopRoles, NetworkRoles, IsLocalUser, RoleNotFoundMessage.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopRoles = simpleBinaryReader.ReadList<Role>();
            NetworkRoles = simpleBinaryReader.ReadList<Role>();
            IsLocalUser = simpleBinaryReader.ReadBool();
            RoleNotFoundMessage = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsLocalUser={0}, DesktopRoles={1}, NetworkRoles={2}, RoleNotFoundMessage='{3}')",
                IsLocalUser ? bool.TrueString : bool.FalseString,
                DesktopRoles == null ? "<none>" : Extensions.ListToString(DesktopRoles),
                NetworkRoles == null ? "<none>" : Extensions.ListToString(NetworkRoles),
                Utilities.NoneIfNullOrEmpty(RoleNotFoundMessage));
        }

        public List<Role> DesktopRoles { get; set; }

        public List<Role> NetworkRoles { get; set; }

        public bool IsLocalUser { get; set; }

        public string RoleNotFoundMessage { get; set; }
    }
}
