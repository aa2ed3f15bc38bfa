/*
 * Asks the agent to set up a desktop. It gives the desktop name, the role and network roles to
 * use, and whether to use a restricted token. It also gives an encrypted password and session key
 * with an IV, whether to map network drives, and a session id. Serialize writes the base message
 * and then nine fields. Deserialize reads the same nine in the same order, so both methods must
 * change together.
 */
using System.Collections.Generic;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SetDesktopInfoRequest : AgentMessage
    {
        public SetDesktopInfoRequest() { MessageType = MessageID.SetDesktopInfoRequest; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DesktopName);
            // The single RoleReference is written as one object and read with Read<RoleReference>.
            // The network roles use the WriteList and ReadList pair.
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
            // UseRestrictedToken and MapNetworkDrives are both bools with the three byte arrays
            // between them. Moving either one on only one side would shift every field read after
            // it.
            simpleBinaryWriter.Write((bool)UseRestrictedToken);
            simpleBinaryWriter.Write(EncryptedPassword);
            simpleBinaryWriter.Write(EncryptedSessionKey);
            simpleBinaryWriter.Write(IV);
            simpleBinaryWriter.Write((bool)MapNetworkDrives);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopName = simpleBinaryReader.ReadString();
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            UseRestrictedToken = simpleBinaryReader.ReadBool();
            EncryptedPassword = simpleBinaryReader.ReadByteArray();
            EncryptedSessionKey = simpleBinaryReader.ReadByteArray();
            IV = simpleBinaryReader.ReadByteArray();
            MapNetworkDrives = simpleBinaryReader.ReadBool();
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format(
                "(DesktopName='{0}', RoleReference='{1}', NetworkRoleReferences={2}, " +
                "UseRestrictedToken={3}, MapNetworkDrives={4}, SessionId={5})",

                Utilities.NoneIfNullOrEmpty(DesktopName),
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                NetworkRoleReferences == null ? "<none>" : Extensions.ListToString(NetworkRoleReferences),
                UseRestrictedToken,
                MapNetworkDrives,
                SessionId);
        }

        public string DesktopName { get; set; }

        public RoleReference RoleReference { get; set; }

        public List<RoleReference> NetworkRoleReferences { get; set; }

        public bool UseRestrictedToken { get; set; }

        public byte[] EncryptedPassword { get; set; }

        public byte[] EncryptedSessionKey { get; set; }

        public byte[] IV { get; set; }

        public bool MapNetworkDrives { get; set; }

        public string SessionId { get; set; }
    }
}
