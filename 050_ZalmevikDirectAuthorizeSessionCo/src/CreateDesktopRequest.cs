/*
 * The request carries a desktop name, an elevated user SID string, one local role reference and a
 * list of network role references. Serialize writes the base type byte and then these four fields
 * in a fixed order. Deserialize reads them back in that same order, so if only one of the two
 * orders changes, every field after the change is read wrongly.
 */
using System.Collections.Generic;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class CreateDesktopRequest : SessionMessage
    {
        public string DesktopName { get; set; }
        public string ElevatedUserSid { get; set; }
        public RoleReference LocalRoleReference { get; set; }
        public List<RoleReference> NetworkRoleReferences { get; set; }

        public CreateDesktopRequest()
        {
            MessageType = MessageId.CreateDesktopRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(ElevatedUserSid);
            simpleBinaryWriter.Write(LocalRoleReference);
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopName = simpleBinaryReader.ReadString();
            ElevatedUserSid = simpleBinaryReader.ReadString();
            LocalRoleReference = simpleBinaryReader.Read<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType={0}, DesktopName='{1}', ElevatedUserSid='{2}', RoleReference='{3}', NetworkRoleReferences='{4}')",
                MessageType, DesktopName.NoneIfNullOrEmpty(), ElevatedUserSid.NoneIfNullOrEmpty(), LocalRoleReference == null ? "<none>" : LocalRoleReference.ToString(),
                NetworkRoleReferences == null ? "<none>" : NetworkRoleReferences.ListToString());
        }
    }
}
