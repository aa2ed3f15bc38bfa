/*
 * Carries a passcode and a shared token for an MFA save operation, built on the SaveMfaRequest
 * base. Serialize and Deserialize both run the base first and then handle the two strings, which
 * keeps the base fields ahead of them in the stream.
 */
using Zalmevik.Garratia;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /*
    Passcode tokens
    */
    public class SaveMfaPasscodeRequest : SaveMfaRequest
    {
        public string SharedToken { get; set; }
        public string Passcode { get; set; }

        public SaveMfaPasscodeRequest()
        {
            MessageType = MessageID.SaveMfaPasscodeRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SharedToken);
            simpleBinaryWriter.Write(Passcode);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            base.Deserialize(simpleBinaryReader);
            SharedToken = simpleBinaryReader.ReadString();
            Passcode = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // ToString prints only the inherited SessionId plus literal placeholders, so neither
            // SharedToken nor Passcode appears in log text.
            return Cfw.SafeFormat.Format("(SessionId={0}, SharedToken=<hidden>, Passcode=<hidden>)", SessionId);
        }
    }
}
