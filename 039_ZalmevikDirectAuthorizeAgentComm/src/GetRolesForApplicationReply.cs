/*
 * Carries the answer to an application-roles query. It holds the application roles, the network
 * roles, a flag for a local user, and a text for the case where no role was found. Serialize
 * writes the base message and then these four fields. Deserialize reads them back in the same
 * order and does not call base.Deserialize, so both methods must change together.
 */
using System.Collections.Generic;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class GetRolesForApplicationReply : AgentMessage
    {
        public GetRolesForApplicationReply() { MessageType = MessageID.GetRolesForApplicationReply; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // ApplicationRoles goes first and NetworkRoles second. Both are List<Role>, so if the
            // writer swaps them but the reader does not, the receiver silently gets the two lists
            // the wrong way round.
            simpleBinaryWriter.WriteList(ApplicationRoles);
            simpleBinaryWriter.WriteList(NetworkRoles);
            simpleBinaryWriter.Write(IsLocalUser);
            simpleBinaryWriter.Write(RoleNotFoundMessage);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ApplicationRoles = simpleBinaryReader.ReadList<Role>();
            NetworkRoles = simpleBinaryReader.ReadList<Role>();
            IsLocalUser = simpleBinaryReader.ReadBool();
            RoleNotFoundMessage = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsLocalUser={0}, ApplicationRoles={1}, NetworkRoles={2}, RoleNotFoundMessage='{3}')",
                IsLocalUser ? bool.TrueString : bool.FalseString,
                ApplicationRoles == null ? "<none>" : Extensions.ListToString(ApplicationRoles),
                NetworkRoles == null ? "<none>" : Extensions.ListToString(NetworkRoles),
                Utilities.NoneIfNullOrEmpty(RoleNotFoundMessage));
        }

        public List<Role> ApplicationRoles { get; set; }

        public List<Role> NetworkRoles { get; set; }

        public bool IsLocalUser { get; set; }

        public string RoleNotFoundMessage { get; set; }
    }
}
