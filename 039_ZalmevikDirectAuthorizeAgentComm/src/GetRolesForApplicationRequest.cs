/*
 * Asks which roles apply to running an application. It sends the application, its arguments and
 * the desktop name as three strings. Serialize writes them after the base message, and Deserialize
 * reads them back in the same order. Because all three are strings, an order mismatch between the
 * two methods would swap values without any error.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class GetRolesForApplicationRequest : AgentMessage
    {
        public GetRolesForApplicationRequest() { MessageType = MessageID.GetRolesForApplicationRequest; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Application);
            simpleBinaryWriter.Write(Arguments);
            simpleBinaryWriter.Write(DesktopName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Application = simpleBinaryReader.ReadString();
            Arguments = simpleBinaryReader.ReadString();
            DesktopName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // Each value goes through NoneIfNullOrEmpty, so a null string and an empty one look
            // the same in the text.
            return SafeFormat.Format("(Application='{0}', Arguments='{1}', DesktopName='{2}')",
                Utilities.NoneIfNullOrEmpty(Application),
                Utilities.NoneIfNullOrEmpty(Arguments),
                Utilities.NoneIfNullOrEmpty(DesktopName));
        }

        public string Application { get; set; }

        public string Arguments { get; set; }

        public string DesktopName { get; set; }
    }
}
