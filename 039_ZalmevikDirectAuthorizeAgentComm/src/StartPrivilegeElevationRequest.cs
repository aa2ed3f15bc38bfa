using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class StartPrivilegeElevationRequest : AgentMessage
    {
        public PrivilegeType Type {get; set;}
        public string Application {get; set;}
        public string Arguments {get; set;}
        public string DesktopName {get; set;}
        public AuthenticationPackage.EncryptedContent AlternateUser { get; set; }

        public StartPrivilegeElevationRequest()
        {
            MessageType = MessageID.StartPrivilegeElevationRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write((int)Type);
            simpleBinaryWriter.Write(Application);
            simpleBinaryWriter.Write(Arguments);
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(AlternateUser);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Type = (PrivilegeType)simpleBinaryReader.ReadInt32();
            Application = simpleBinaryReader.ReadString();
            Arguments = simpleBinaryReader.ReadString();
            DesktopName = simpleBinaryReader.ReadString();
            // Read last because Serialize writes it last; moving it would misalign the strings
            // before it.
            AlternateUser = simpleBinaryReader.Read<AuthenticationPackage.EncryptedContent>();
        }

        public override string ToString()
        {
            // Text fields go through NoneIfNullOrEmpty so that empty values are still visible in
            // the log line.
            return SafeFormat.Format
                ("(MessageType='{0}', RequestType='{1}', Application='{2}', Arguments='{3}', DesktopName='{4}', AlternateUser={5})",
                    MessageType.ToString(),
                    Type.ToString(), 
                    Utilities.NoneIfNullOrEmpty(Application),    
                    Utilities.NoneIfNullOrEmpty(Arguments),  
                    Utilities.NoneIfNullOrEmpty(DesktopName),
                    AlternateUser == null ? "<none>" : AlternateUser.ToString());
        }
    }
}
